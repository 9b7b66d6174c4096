/*
 * Persistent lookup of dispute type texts. Each type owns the CreditDispute records linked to it
 * through a named XPO association, and the Updater seeds nine of them.
 */
using System;
using DevExpress.Data.Filtering;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.BaseImpl;
using DevExpress.Xpo;

namespace TorbeTec.Module {
    [DefaultClassOptions]
    public class CreditDisputeType : BaseObject {
        public CreditDisputeType(Session session) : base(session) { }
        
        /// <summary>
        /// The private field is stored under the column name CreditDispute, not under its own field
        /// name.
        /// </summary>
        [Persistent("CreditDispute")]
        private string type;
        public string Type {
            get {
                return type;
            }
            set {
                type = value;
                OnChanged("Type");
            }
        }

        /// <summary>
        /// The association name must be the same on the CreditDispute side for XPO to pair the two
        /// ends.
        /// </summary>
        [Association("CreditDisputeType-CreditDispute")]
        public XPCollection<CreditDispute> CreditDispute
        {
            get { return GetCollection<CreditDispute>("CreditDispute"); }
        }
    }
}
