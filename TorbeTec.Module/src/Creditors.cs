/*
 * Persistent XPO record of one credit account held by an Individual: the date added, the credit
 * type, the creditor name, the account number and the numeric balance, limit and rate, plus notes.
 * It is the one side of a link to CreditDispute records. Each setter stores the value and then
 * calls OnChanged, so the session sees the edit. Nothing here computes with these values or links
 * balance to limit; they are stored as entered.
 */
using System;
using System.Drawing;
using DevExpress.ExpressApp;
using DevExpress.Data.Filtering;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.BaseImpl;
using DevExpress.Persistent.Validation;
using DevExpress.Xpo;

namespace TorbeTec.Module {
    [DefaultClassOptions]
    public class Creditors : BaseObject {
        public Creditors(Session session)
            : base(session) {
        }
        /// <summary>
        /// Reference end of the "Individual-Creditors" association. The string must match the
        /// attribute on Individual.Creditors, or XPO cannot pair the two ends.
        /// </summary>
        [Association("Individual-Creditors")]
        public Individual Individual;
        private DateTime dateAdded;
        public DateTime DateAdded {
            get { return dateAdded; }
            set {
                dateAdded = value;
                OnChanged("DateAdded");
            }
        }
        private CreditType creditType;
        public CreditType CreditType {
            get { return creditType; }
            set {
                creditType = value;
                OnChanged("CreditType");
            }
        }
        private string creditorName;
        public string CreditorName {
            get { return creditorName; }
            set {
                creditorName = value;
                OnChanged("CreditorName");
            }
        }
        private string accountNumber;
        public string AccountNumber {
            get { return accountNumber; }
            set {
                accountNumber = value;
                OnChanged("AccountNumber");
            }
        }
        /// <summary>
        /// Balance, Limit and Rate are plain doubles with no range check, so negative or zero
        /// values are stored as given.
        /// </summary>
        private double balance;
        public double Balance {
            get { return balance; }
            set {
                balance = value;
                OnChanged("Balance");
            }
        }
        private double limit;
        public double Limit {
            get { return limit; }
            set {
                limit = value;
                OnChanged("Limit");
            }
        }
        private double rate;
        public double Rate {
            get { return rate; }
            set {
                rate = value;
                OnChanged("Rate");
            }
        }
        private string notes;
        /// <summary>
        /// Size(4096) lifts the column past XPO's default string length, so long notes fit.
        /// </summary>
        [Size(4096)]
        public string Notes {
            get { return notes; }
            set {
                notes = value;
                OnChanged("Notes");
            }
        }
        /// <summary>
        /// Collection end of "Creditors-CreditDispute". The name passed to GetCollection must equal
        /// the property name, and the association string must match the reference in CreditDispute.
        /// </summary>
        [Association("Creditors-CreditDispute")]
        public XPCollection<CreditDispute> CreditDispute
        {
            get
            {
                return GetCollection<CreditDispute>("CreditDispute");
            }
        }
    }
}
