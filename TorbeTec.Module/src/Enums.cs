/*
 * Enumerations used as choice lists by the persistent classes.
 */
using DevExpress.Xpo;
using DevExpress.ExpressApp.Utils;

using DevExpress.ExpressApp;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.BaseImpl;
using DevExpress.Persistent.Validation;

namespace TorbeTec.Module { 
    /// <summary>
    /// Numbering starts at 1: CreditScores = 1 up to Other = 6.
    /// </summary>
    public enum DocumentType { CreditScores = 1, CreditorLetters, Documentation, FollowUp, Email, Other } 
    /// <summary>
    /// Default numbering: Automobiles = 0 up to Other = 6.
    /// </summary>
    public enum CreditType { Automobiles, CreditCards, StudentLoans, Mortgages, Taxes, Unsecured, Other }
}
