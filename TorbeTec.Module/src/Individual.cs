/*
 * Persistent XPO record for a person: name parts, current and previous address, birth date, SSN,
 * email and numeric phone fields. It is the owning end of associations to consumer statements,
 * creditors, scores, notes, tasks, events, documents and disputes. FullName, DisplayName,
 * DisplayAddress and PreAddress are worked out in their getters from the stored parts each time
 * they are read. The Tasks getter also creates dispute-letter Tasks objects in the same session
 * the first time it runs while its backing field is null.
 */
using System;
using System.ComponentModel;
using DevExpress.ExpressApp;
using DevExpress.Data.Filtering;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.BaseImpl;
using DevExpress.Persistent.Validation;
using DevExpress.ExpressApp.Editors;
using DevExpress.Xpo;

namespace TorbeTec.Module {
    [DefaultClassOptions]
    public class Individual : BaseObject {
        public Individual(Session session)
            : base(session) {
        }

        private string lastName;
        public string LastName {
            get { return lastName; }
            set {
                lastName = value;
                OnChanged("LastName");
            }
        }
        private string firstName;
        public string FirstName {
            get { return firstName; }
            set {
                firstName = value;
                OnChanged("FirstName");
            }
        }
        private string middleName;
        public string MiddleName {
            get { return middleName; }
            set {
                middleName = value;
                OnChanged("MiddleName");
            }
        }
        /// <summary>
        /// The getter builds the value from the parts and ignores the fullName field. For last
        /// "Doe", first "Jan", middle "Q" it gives "Doe , Jan,Q". A null part concatenates as
        /// empty, so with no middle name it gives "Doe , Jan,".
        /// </summary>
        private string fullName;
        public string FullName {
            get { return lastName + " , " + firstName + "," + middleName; }
            set {
                fullName = lastName + " , " + firstName + "," + middleName;
                OnChanged("FullName");
            }
        }
        /// <summary>
        /// Read as first, middle and last joined by single spaces. For "Jan", "Q", "Doe" it gives
        /// "Jan Q Doe". With a null middle name two spaces remain: "Jan  Doe".
        /// </summary>
        private string displayName;
        public string DisplayName {
            get { return firstName + " " + middleName + " " + lastName; }
            set {
                displayName = firstName + " " + middleName + " " + lastName;
                OnChanged("DisplayName");
            }
        }
        private string address;
        public string Address {
            get { return address; }
            set {
                address = value;
                OnChanged("Address");
            }
        }
        private string city;
        public string City {
            get { return city; }
            set {
                city = value;
                OnChanged("City");
            }
        }
        private string state;
        public string State {
            get { return state; }
            set {
                state = value;
                OnChanged("State");
            }
        }
        private string zip;
        public string Zip {
            get { return zip; }
            set {
                zip = value;
                OnChanged("Zip");
            }
        }
        /// <summary>
        /// Built on each read from city, state and zip. City "C", state "S", zip "Z" gives "C,S Z".
        /// The street Address is not part of it.
        /// </summary>
        private string displayAddress;
        public string DisplayAddress {
            get { return city + "," + state + " " + zip; }
            set {
                displayAddress = city + "," + state + " " + zip;
                OnChanged("DisplayAddress");
            }
        }
        private string previousAddress;
        public string PreviousAddress {
            get { return previousAddress; }
            set {
                previousAddress = value;
                OnChanged("PreviousAddress");
            }
        }
        private string previousCity;
        public string PreviousCity {
            get { return previousCity; }
            set {
                previousCity = value;
                OnChanged("PreviousCity");
            }
        }
        private string previousState;
        public string PreviousState {
            get { return previousState; }
            set {
                previousState = value;
                OnChanged("PreviousState");
            }
        }
        private string previousZip;
        public string PreviousZip {
            get { return previousZip; }
            set {
                previousZip = value;
                OnChanged("PreviousZip");
            }
        }
        /// <summary>
        /// Same layout as DisplayAddress, but taken from the previous city, state and zip fields.
        /// </summary>
        private string preAddress;
        public string PreAddress {
            get { return previousCity + "," + previousState + " " + previousZip; }
            set {
                preAddress = previousCity + "," + previousState + " " + previousZip;
                OnChanged("PreAddress");
            }
        }
        private DateTime dateOfBirth;
        public DateTime DateOfBirth {
            get { return dateOfBirth; }
            set {
                dateOfBirth = value;
                OnChanged("DateOfBirth");
            }
        }
        private string ssn;
        public string SSN {
            get { return ssn; }
            set {
                ssn = value;
                OnChanged("SSN");
            }
        }
        private string emailAddress;
        public string EmailAddress {
            get { return emailAddress; }
            set {
                emailAddress = value;
                OnChanged("EmailAddress");
            }
        }
        /// <summary>
        /// Phone numbers are held as doubles, so they keep only digits and no leading zeros or
        /// formatting.
        /// </summary>
        private double office;
        public double Office {
            get { return office; }
            set {
                office = value;
                OnChanged("Office");
            }
        }
        private double cell;
        public double Cell {
            get { return cell; }
            set {
                cell = value;
                OnChanged("Cell");
            }
        }
        private double homePhone;
        public double HomePhone {
            get { return homePhone; }
            set {
                homePhone = value;
                OnChanged("HomePhone");
            }
        }
        /// <summary>
        /// Aggregated makes each ConsumerStatement part of this individual, so XPO deletes the
        /// statements along with the owner. The other collections here are not marked this way.
        /// </summary>
        [Association("Individual-ConsumerStatement"), Aggregated]
        public XPCollection<ConsumerStatement> ConsumerStatement
        {
            get
            {
                return GetCollection<ConsumerStatement>("ConsumerStatement");
            }
        }
        /// <summary>
        /// One-to-many ends. Each association string must match the reference attribute on the
        /// child class.
        /// </summary>
        [Association("Individual-Creditors")]
        public XPCollection<Creditors> Creditors
        {
            get
            {
                return GetCollection<Creditors>("Creditors");
            }
        }
        [Association("Individual-CreditScores")]
        public XPCollection<CreditScores> CreditScores
        {
            get
            {
                return GetCollection<CreditScores>("CreditScores");
            }
        }
        [Association("Individual-Notes")]
        public XPCollection<Notes> Notes
        {
            get
            {
                return GetCollection<Notes>("Notes");
            }
        }
        /// <summary>
        /// Stored under the column name "Tasks". It is checked for null in the Tasks getter below
        /// to decide whether to create the starter tasks.
        /// </summary>
        [Persistent("Tasks")]
        protected internal Tasks tasks;
        /// <summary>
        /// Reading this collection has side effects: while the tasks field is null it creates new
        /// Tasks objects in this Session before it returns the associated collection.
        /// </summary>
        [Association("Individual-Tasks")]
        public XPCollection<Tasks> Tasks
        {
            // Each Tasks object gets this individual as its owner, the current time as its start,
            // and a due date a fixed number of days later. For example, a start of day 0 gives a
            // due date of day 5 here.
            get { if (tasks == null) {
                tasks = new Tasks(Session);
                tasks.Individual = this;
                tasks.Subject = "An Initial Dispute Letter";
                tasks.StartDate = DateTime.Now;
                tasks.DueDate = (tasks.StartDate + TimeSpan.FromDays(5d));
                // The second task reuses the same field and gets a 35-day due date. After this the
                // field holds the second object, so later reads skip this block.
                tasks = new Tasks(Session);
                tasks.Individual = this;
                tasks.Subject = "Dispute Letters Follow Up";
                tasks.StartDate = DateTime.Now;
                tasks.DueDate = (tasks.StartDate + TimeSpan.FromDays(35d));
                // Raises a change notification for Tasks, so bound views refresh after the objects
                // are created.
                OnChanged("Tasks");
                } return GetCollection<Tasks>("Tasks");
            }
        }
        [Association("Individual-Events")]
        public XPCollection<Events> Events
        {
            get
            {
                return GetCollection<Events>("Events");
            }
        }
        [Association("Individual-Docs")]
        public XPCollection<Documents> Docs
        {
            get
            {
                return GetCollection<Documents>("Docs");
            }
        }
        [Association("Individual-CreditDispute")]
        public XPCollection<CreditDispute> CreditDispute
        {
            get
            {
                return GetCollection<CreditDispute>("CreditDispute");
            }
        }
        /// <summary>
        /// Single-object fields stored under the given column names. Nothing in this class reads or
        /// sets them apart from the Tasks getter's use of tasks.
        /// </summary>
        [Persistent("Events")]
        protected internal Events events;
        [Persistent("CreditDispute")]
        protected internal CreditDispute creditDispute;
        [Persistent("Creditors")]
        protected internal Creditors creditors;
        [Persistent("CreditScores")]
        protected internal CreditScores creditorScores;
    }
}
