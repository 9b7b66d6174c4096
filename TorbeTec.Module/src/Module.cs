/*
 * XAF module descriptor that names this module and tells the framework which other modules and
 * persistent-class assemblies to load with it.
 */
using System.Collections.Generic;
namespace TorbeTec.Module {
    public sealed class Module : DevExpress.ExpressApp.ModuleBase {
        /// <summary>
        /// Lists the Reports module assembly as required.
        /// </summary>
        [System.Obsolete]
        public override System.Reflection.Assembly[] GetRequiredModules()
        {
          return new System.Reflection.Assembly[] {typeof(DevExpress.ExpressApp.Reports.Module).Assembly};
        }
        public Module() {
        }
        public override System.Collections.Generic.IList<System.Reflection.Assembly> GetPersistentObjectAssemblies() {
            // Adds the Validation.Win and BaseImpl assemblies so their persistent classes, such as
            // Person, are mapped alongside this module's own.
            return new System.Reflection.Assembly[] {
                typeof(DevExpress.ExpressApp.Validation.Win.Module).Assembly,
                typeof(DevExpress.Persistent.BaseImpl.Person).Assembly };
        }
        public override DevExpress.ExpressApp.ModuleTypeList GetAdditionalModuleTypes() {
			// Registers the Validation.Win module type so it loads with this module.
			return new DevExpress.ExpressApp.ModuleTypeList(typeof(DevExpress.ExpressApp.Validation.Win.Module));
        }
        public override string Name
        {
            get { return "TorbeTec.Module"; }
        }
        public override string Description { get { return ""; } }
    }
}
