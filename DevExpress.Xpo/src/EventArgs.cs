/*
 * Event argument types passed to handlers, each carrying a single value, except the schema one,
 * which carries a class and a database command. Most are fixed at construction.
 * ResolveSessionEventArgs alone has a setter, so a handler can hand a session provider back to
 * whoever raised the event.
 */
using System;
using System.Data;
using DevExpress.Xpo.Metadata;

namespace DevExpress.Xpo {
    using DevExpress.Xpo.Helpers;

    /// <summary>
    /// Session stays null until a handler assigns a provider to it.
    /// </summary>
    public class ResolveSessionEventArgs : EventArgs {
        ISessionProvider provider;
        public ISessionProvider Session {
            get { return provider; }
            set { provider = value; }
        }
    }
    public class ObjectManipulationEventArgs : System.EventArgs {
        object theObject;
        public object Object { get { return theObject; } }
        public ObjectManipulationEventArgs(object theObject) {
            this.theObject = theObject;
        }
    }
    public class SchemaInitEventArgs : System.EventArgs {
        XPClassInfo table;
        IDbCommand command;
        public XPClassInfo Table { get { return table; } }
        public IDbCommand Command { get { return command; } }
        /// <summary>
        /// Pairs the class being initialised with its command; both are stored exactly as given,
        /// null included.
        /// </summary>
        public SchemaInitEventArgs(XPClassInfo table, IDbCommand command) {
            this.table = table;
            this.command = command;
        }
    }
    public class SessionManipulationEventArgs : System.EventArgs {
        Session session;
        public Session Session { get { return session; } }
        public SessionManipulationEventArgs(Session session) {
            this.session = session;
        }
    }
}
