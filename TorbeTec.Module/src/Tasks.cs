/*
 * Persistent task built on the library Task class, adding links to one Individual and one TaskType
 * through the Individual-Tasks and TaskType-Tasks associations; the Session passed in goes
 * straight to the base.
 */
using DevExpress.ExpressApp;
using DevExpress.Data.Filtering;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.BaseImpl;
using DevExpress.Persistent.Validation;
using DevExpress.Xpo;

namespace TorbeTec.Module
{
    [DefaultClassOptions]
    public class Tasks : DevExpress.Persistent.BaseImpl.Task
    {

        public Tasks(Session session)
            : base(session)
        {
        }
        
        [Association("Individual-Tasks")]
        public Individual Individual;

        protected internal Individual individual;
        
        [Association("TaskType-Tasks")]
        public TaskType TaskTypes;

        protected internal TaskType taskTypes;
    }
}
