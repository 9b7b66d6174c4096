/*
 * Persistent XPO record of one credit score snapshot for a client from an agency: the date, the
 * score, three item counts, a report number and notes. Each setter stores the value and calls
 * OnChanged with the property name, so change tracking and bound views update. The Individual and
 * Agency fields join this record to those classes through the named associations.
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
    public class CreditScores : BaseObject
    {
        public CreditScores(Session session) : base(session) { }

        private DateTime dateOfScore;
        private int score;
        private int totalItems;
        private int totalNegativeItems;
        private int totalPublicItems;
        private string reportNumber;
        private string notes;

        [Association("Individual-CreditScores")]
        public Individual Individual;

        [Association("Agency-CreditScores")]
        public Agency Agency;

        public DateTime DateOfScore
        {
            get { return dateOfScore; }
            set { dateOfScore = value; OnChanged("DateOfScore"); }
        }

        /// <summary>
        /// Score and the counts are stored as given; nothing here bounds Score or checks that
        /// TotalNegativeItems or TotalPublicItems stay within TotalItems.
        /// </summary>
        public int Score
        {
            get { return score; }
            set { score = value; OnChanged("Score"); }
        }

        public int TotalItems
        {
            get { return totalItems; }
            set { totalItems = value; OnChanged("TotalItems"); }
        }

        public int TotalNegativeItems
        {
            get { return totalNegativeItems; }
            set { totalNegativeItems = value; OnChanged("TotalNegativeItems"); }
        }

        public int TotalPublicItems
        {
            get { return totalPublicItems; }
            set { totalPublicItems = value; OnChanged("TotalPublicItems"); }
        }

        public string ReportNumber
        {
            get { return reportNumber; }
            set { reportNumber = value; OnChanged("ReportNumber"); }
        }

        /// <summary>
        /// Notes holds up to 4096 characters in its column.
        /// </summary>
        [Size(4096)]
        public string Notes
        {
            get { return notes; }
            set { notes = value; OnChanged("Notes"); }
        }
    }
}
