// Stand-in for DevExpress.Persistent.BaseImpl of the application host: the base business classes
// (a Guid-keyed base object with optimistic locking and deferred deletion, people, notes, tasks,
// events and file attachments), with the members that TorbeTec.Module and the jobs use.
using System;
using DevExpress.Xpo;

namespace DevExpress.Persistent.BaseImpl {
    [NonPersistent, OptimisticLocking, DeferredDeletion]
    public abstract class BaseObject : XPBaseObject {
        Guid oid;
        protected BaseObject(Session session) : base(session) { }
        [Key(true)]
        public Guid Oid {
            get { return oid; }
            set { oid = value; }
        }
        protected override void OnChanged(string propertyName) {
            base.OnChanged(propertyName);
        }
        /// <summary>
        /// OnSaving here only calls the base method, unlike the library's BaseObject, which also
        /// puts a fresh Guid into Oid when a new object is saved outside a nested unit of work;
        /// here Oid keeps whatever value it was given.
        /// </summary>
        protected override void OnSaving() {
            base.OnSaving();
        }
        public new XPCollection<T> GetCollection<T>(string propertyName) where T : class {
            return base.GetCollection<T>(propertyName);
        }
    }

    public class Person : BaseObject {
        string firstName;
        string lastName;
        public Person(Session session) : base(session) { }
        public string FirstName {
            get { return firstName; }
            set { firstName = value; OnChanged("FirstName"); }
        }
        public string LastName {
            get { return lastName; }
            set { lastName = value; OnChanged("LastName"); }
        }
    }

    public class Note : BaseObject {
        string text;
        public Note(Session session) : base(session) { }
        [Size(4096)]
        public string Text {
            get { return text; }
            set { text = value; OnChanged("Text"); }
        }
    }

    public class Task : BaseObject {
        string subject;
        DateTime startDate;
        DateTime dueDate;
        public Task(Session session) : base(session) { }
        public string Subject {
            get { return subject; }
            set { subject = value; OnChanged("Subject"); }
        }
        public DateTime StartDate {
            get { return startDate; }
            set { startDate = value; OnChanged("StartDate"); }
        }
        public DateTime DueDate {
            get { return dueDate; }
            set { dueDate = value; OnChanged("DueDate"); }
        }
    }

    public class Event : BaseObject {
        string subject;
        public Event(Session session) : base(session) { }
        public string Subject {
            get { return subject; }
            set { subject = value; OnChanged("Subject"); }
        }
    }

    public class FileData : BaseObject {
        string fileName;
        byte[] content;
        public FileData(Session session) : base(session) { }
        public string FileName {
            get { return fileName; }
            set { fileName = value; OnChanged("FileName"); }
        }
        public byte[] Content {
            get { return content; }
            set { content = value; OnChanged("Content"); }
        }
        public override string ToString() {
            return fileName == null ? string.Empty : fileName;
        }
    }

    public abstract class FileAttachmentBase : BaseObject {
        FileData file;
        protected FileAttachmentBase(Session session) : base(session) { }
        [Aggregated]
        public FileData File {
            get { return file; }
            set { file = value; OnChanged("File"); }
        }
    }
}
