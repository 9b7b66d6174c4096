/*
 * Registers a sealed module whose one customization is the fixed display name it reports to the
 * application.
 */
using DevExpress.Xpo;
using DevExpress.ExpressApp;

namespace DevExpress.ExpressApp.Validation.Win {
    public sealed class Module : DevExpress.ExpressApp.ModuleBase {
        public override string Name {
            get {
                return "Validation Module for Win";
            }
        }
        public Module() {
        }
    }
}
