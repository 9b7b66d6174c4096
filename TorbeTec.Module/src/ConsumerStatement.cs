/*
 * Persistent XPO record of a consumer statement attached to one Individual, with one active flag
 * for each of three credit bureaus and free-text notes. Each setter stores the value and then
 * calls OnChanged, so the session sees the edit and saves it.
 */
using System.Drawing;
using DevExpress.ExpressApp;
using DevExpress.Data.Filtering;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.BaseImpl;
using DevExpress.Persistent.Validation;
using DevExpress.Xpo;

namespace TorbeTec.Module {
    [DefaultClassOptions]
    public class ConsumerStatement : BaseObject {
        public ConsumerStatement(Session session)
            : base(session) {
        }
        /// <summary>
        /// The association name must equal the one on Individual.ConsumerStatement. That collection
        /// is marked Aggregated, so these statements belong to their individual.
        /// </summary>
        [Association("Individual-ConsumerStatement")]
        public Individual Individual;
        /// <summary>
        /// A separate flag for each bureau, so any mix of the three can be on at once.
        /// </summary>
        private bool activeEquifax;
        public bool ActiveEquifax {
            get { return activeEquifax; }
            set { activeEquifax = value; OnChanged("ActiveEquifax"); }
        }
        private bool activeExperian;
        public bool ActiveExperian {
            get { return activeExperian; }
            set { activeExperian = value; OnChanged("ActiveExperian"); }
        }
        private bool activeTransUnion;
        public bool ActiveTransUnion {
            get { return activeTransUnion; }
            set { activeTransUnion = value; OnChanged("ActiveTransUnion"); }
        }
        private string notes;
        /// <summary>
        /// Size(4096) widens the column past XPO's default string length, so long notes are not cut
        /// off.
        /// </summary>
        [Size(4096)]
        public string Notes {
            get { return notes; }
            set {
                notes = value;
                OnChanged("Notes");
            }
        }
    }
}
