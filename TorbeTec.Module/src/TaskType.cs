/*
 * Persistent lookup of task types: each record holds a Type name and the Tasks that point to it
 * through the TaskType-Tasks association.
 */
using System;
using DevExpress.Xpo;
using DevExpress.ExpressApp.Utils;

using DevExpress.ExpressApp;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.BaseImpl;
using DevExpress.Persistent.Validation;

namespace TorbeTec.Module
{
    [DefaultClassOptions]
    public class TaskType : BaseObject
    {
        public TaskType(Session session): base(session) {}       
            
        /// <summary>
        /// Persistent("Tasks") stores this field in a column named Tasks.
        /// </summary>
        [Persistent("Tasks")] protected internal Tasks tasks;

        private string type;

        public string Type
        {
            get { return type; }
            set { type = value; OnChanged("Type"); }
        }

        /// <summary>
        /// The collection is fetched by the name "Task", matching the property name rather than the
        /// class name.
        /// </summary>
        [Association("TaskType-Tasks")]
        public XPCollection<Tasks> Task
        {
            get { return GetCollection<Tasks>("Task"); }
        }

    }
}
