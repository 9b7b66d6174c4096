using DevExpress.Xpo;
using DevExpress.ExpressApp.Utils;

using DevExpress.ExpressApp;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.BaseImpl;
using DevExpress.Persistent.Validation;

namespace TorbeTec.Module
{
    [DefaultClassOptions]
    public class Events : Event
    {
        public Events(Session session) : base(session) { }

        protected internal Individual individual;

        [Association("Individual-Events")]
        public Individual Individual;

        /// <summary>
        /// Before every save, Subject is replaced with the client's full name, if it has a client.
        /// </summary>
        protected override void OnSaving()

        {
            // An event with no client keeps its own Subject.
            if (Individual != null) base.Subject = Individual.FullName;
            base.OnSaving();
        }

    }
}
