/*
 * File attachment tied to a client, adding a date, a document category and notes to the file data
 * inherited from FileAttachmentBase; setters call OnChanged so XPO tracks each edit.
 */
using System;
using System.Drawing;
using DevExpress.Xpo;
using DevExpress.ExpressApp.Utils;

using DevExpress.ExpressApp;
using System.ComponentModel;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.BaseImpl;
using DevExpress.Persistent.Validation;
using TorbeTec.Module;

namespace TorbeTec.Module {
    /// <summary>
    /// DefaultProperty("File") makes the attached file the caption shown for a record in lists and
    /// lookups.
    /// </summary>
    [DefaultProperty("File")]
    public class Documents : FileAttachmentBase
    {
        [Association("Individual-Docs")]
        public Individual Individual;
        private DateTime date;
        private DocumentType documentType;
        private string notes;

        public Documents(Session session) : base(session) { }
        public DateTime Date
        {
            get { return date; }
            set { date = value; OnChanged("Date"); }
        }

        /// <summary>
        /// A new record's field is 0, which matches no DocumentType member because the enum starts
        /// at 1.
        /// </summary>
        public DocumentType DocumentType
        {
            get { return documentType; }
            set { documentType = value; OnChanged("DocumentType"); }
        }

        [Size(4096)]
        public string Notes
        {
            get { return notes; }
            set { notes = value; OnChanged("Notes"); }
        }
    }
}
