/*
 * Persistent XPO record of one credit dispute, linked to a client, an agency, a dispute type and a
 * set of creditors, with the dispute date, report number, reason text and three status flags. Each
 * scalar property writes its backing field and then calls OnChanged with its own name, so XPO and
 * bound views learn of the change. The association fields and the Creditors collection join the
 * other classes through the shared association names.
 */
using System;
using System.Drawing;
using DevExpress.Xpo;
using DevExpress.ExpressApp.Utils;

using DevExpress.ExpressApp;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.BaseImpl;
using DevExpress.Persistent.Validation;

namespace TorbeTec.Module
{
    [DefaultClassOptions]
    public class CreditDispute : BaseObject
    {
        public CreditDispute(Session session) : base(session) { }

        protected internal CreditDisputeType creditDisputeType;
        protected internal Individual individual;

        private DateTime dateOfDispute;
        private string reportNumber;
        private string disputeReason;
        private bool initialDispute;
        private bool followUp;
        private bool creditorVerification;

        /// <summary>
        /// Public fields with an Association attribute are persisted by XPO as references; the
        /// attribute string must equal the one used on the other class's end.
        /// </summary>
        [Association("Individual-CreditDispute")]
        public Individual Individual;

        [Association("Agency-CreditDispute")]
        public Agency Agency;

        [Association("CreditDisputeType-CreditDispute")] 
        public CreditDisputeType CreditDisputeType;

        /// <summary>
        /// The string passed to GetCollection must equal the property name for XPO to resolve the
        /// association.
        /// </summary>
        [Association("Creditors-CreditDispute")]
        public XPCollection<Creditors> Creditors { get { return GetCollection<Creditors>("Creditors"); } }

        public DateTime DateOfDispute
        {
            get { return dateOfDispute; }
            set { dateOfDispute = value; OnChanged("DateOfDispute"); }
        }

        public string ReportNumber
        {
            get { return reportNumber; }
            set { reportNumber = value; OnChanged("ReportNumber"); }
        }

        /// <summary>
        /// Size(4096) widens the stored column to 4096 characters for the free-text reason.
        /// </summary>
        [Size(4096)]
        public string DisputeReason
        {
            get { return disputeReason; }
            set { disputeReason = value; OnChanged("DisputeReason"); }
        }

        public bool InitialDispute
        {
            get { return initialDispute; }
            set { initialDispute = value; OnChanged("InitialDispute"); }
        }

        public bool FollowUp
        {
            get { return followUp; }
            set { followUp = value; OnChanged("FollowUp"); }
        }

        public bool CreditorVerification
        {
            get { return creditorVerification; }
            set { creditorVerification = value; OnChanged("CreditorVerification"); }
        }
    }
}
