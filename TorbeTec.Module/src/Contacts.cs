/*
 * Defines a persistent contact record stored through XPO: a name, postal address fields, website,
 * email, phone, cell, fax and long notes. Each setter first writes its private field and then
 * calls OnChanged with the property name, so the session records the change.
 */
using System.Drawing;
using DevExpress.Xpo;
using DevExpress.Data.Filtering;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.BaseImpl;

namespace TorbeTec.Module
{
    /// <summary>
    /// DefaultClassOptions exposes the type in the application's default navigation, lists and
    /// reports.
    /// </summary>
    [DefaultClassOptions]
    public class Contacts : BaseObject
    {
        /// <summary>
        /// XPO needs this Session constructor to load and create instances; the Updater uses it to
        /// seed one contact record.
        /// </summary>
        public Contacts(Session session) : base(session) { }

        private string name;
        public string Name
        {
            get { return name; }
            // The string passed to OnChanged must equal the property name. A mismatch reports the
            // change on the wrong member.
            set { name = value; OnChanged("Name"); }
        }

        private string address;
        public string Address
        {
            get { return address; }
            set { address = value; OnChanged("Address"); }
        }

        private string city;
        public string City
        {
            get { return city; }
            set { city = value; OnChanged("City"); }
        }

        private string state;
        public string State
        {
            get { return state; }
            set { state = value; OnChanged("State"); }
        }

        private string zip;
        public string Zip
        {
            get { return zip; }
            set { zip = value; OnChanged("Zip"); }
        }

        private string website;
        public string Website
        {
            get { return website; }
            set { website = value; OnChanged("Website"); }
        }

        private string email;
        public string Email
        {
            get { return email; }
            set { email = value; OnChanged("Email"); }
        }

        private string phone;
        public string Phone
        {
            get { return phone; }
            set { phone = value; OnChanged("Phone"); }
        }

        private string cell;
        public string Cell
        {
            get { return cell; }
            set { cell = value; OnChanged("Cell"); }
        }

        private string fax;
        public string Fax
        {
            get { return fax; }
            set { fax = value; OnChanged("Fax"); }
        }

        private string notes;
        /// <summary>
        /// Size(4096) makes the Notes column hold up to 4096 characters, far more than the default
        /// size the other string properties here get.
        /// </summary>
        [Size(4096)]
        public string Notes
        {
            get { return notes; }
            set { notes = value; OnChanged("Notes"); }
        }
    }
}
