/*
 * Stores an agency's contact details as a persistent XPO object and links it to the credit score
 * and credit dispute records that point back to it. [DefaultClassOptions] lets the XAF application
 * show agencies in its navigation and list views. Each writable property keeps its value in a
 * private field and then calls OnChanged with its own name, so the session and any bound views
 * learn of the edit. DisplayAddress is not stored text of its own but is rebuilt on every read
 * from City, State and Zip.
 */
using DevExpress.Xpo;
using DevExpress.ExpressApp.Utils;

using DevExpress.ExpressApp;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.BaseImpl;
using DevExpress.Persistent.Validation;

namespace TorbeTec.Module
{
    [DefaultClassOptions]
    public class Agency : BaseObject
    {
        /// <summary>
        /// The session passed in owns this object; loading, saving and change tracking all go
        /// through it.
        /// </summary>
        public Agency(Session session) : base(session) { }

        private string name;
        private string select;
        private string address;
        private string city;
        private string state;
        private string zip;
        private string displayAddress;
        private string website;
        private string email;
        private string phone;
        private string fax;

        /// <summary>
        /// Agency is the one side of both associations; CreditScores and CreditDispute each declare
        /// the matching name.
        /// </summary>
        [Association("Agency-CreditScores")]
        public XPCollection<CreditScores> CreditScores { get { return GetCollection<CreditScores>("CreditScores"); } }

        [Association("Agency-CreditDispute")]
        public XPCollection<CreditDispute> CreditDispute { get { return GetCollection<CreditDispute>("CreditDispute"); } }

        public string Name
        {
            get { return name; }
            // The name given to OnChanged must match the property name exactly, or views bound to
            // Name may not refresh.
            set { name = value; OnChanged("Name"); }
        }

        public string Select
        {
            get { return select; }
            set { select = value; OnChanged("Select"); }
        }

        public string Address
        {
            get { return address; }
            set { address = value; OnChanged("Address"); }
        }

        public string City
        {
            get { return city; }
            set { city = value; OnChanged("City"); }
        }

        public string State
        {
            get { return state; }
            set { state = value; OnChanged("State"); }
        }

        public string Zip
        {
            get { return zip; }
            set { zip = value; OnChanged("Zip"); }
        }

        /// <summary>
        /// Null parts join as empty text, so an agency with only State set to TX shows ", TX " with
        /// both separators still present.
        /// </summary>
        public string DisplayAddress
        {
            // Any assigned value is ignored. The text is built from the current city, state and
            // zip: Austin, TX, 78701 gives "Austin, TX 78701", so edits to City, State or Zip show.
            get { return city + ", " + state + " " + zip; }
            set { this.displayAddress = city + ", " + state + " " + zip; OnChanged("DisplayAddress");}
        }

        public string Website
        {
            get { return website; }
            set { website = value; OnChanged("Website"); }
        }

        public string Email
        {
            get { return email; }
            set { email = value; OnChanged("Email"); }
        }

        public string Phone
        {
            get { return phone; }
            set { phone = value; OnChanged("Phone"); }
        }

        public string Fax
        {
            get { return fax; }
            set { fax = value; OnChanged("Fax"); }
        }

    }
}
