/*
 * Persistent note built on the library Note class, adding a link to one Individual through the
 * Individual-Notes association.
 */
using DevExpress.ExpressApp;
using DevExpress.Data.Filtering;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.BaseImpl;
using DevExpress.Persistent.Validation;
using DevExpress.Xpo;

namespace TorbeTec.Module {
    [DefaultClassOptions]
    public class Notes : DevExpress.Persistent.BaseImpl.Note {
        public Notes(Session session)
            : base(session) {
        }
        [Association("Individual-Notes")]
        public Individual Individual;
    }
}
