/*
 * Prints the Balance of Creditors summed per CreditType, read from the data file named by the
 * first argument or from TorbeTec.xml. It does this twice. An XPView grouped on CreditType gives
 * one dictionary row per type. A server-mode grid source is then grouped on the same column, and
 * Apply sets the filter, grouping and summaries that Count, GetGroupInfo and GetTotalSummary
 * report afterwards.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DevExpress.Data;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using DevExpress.Xpo.Helpers;
using TorbeTec.Module;

namespace CreditorBalances {
    /// <summary>
    /// Creditors' balances summed by credit type in the program's data file, once through an
    /// XPView and once through a server-mode source. Usage: CreditorBalances.exe [data file].
    /// </summary>
    static class Program {
        static void Main(string[] args) {
            string file = args.Length > 0 ? args[0] : "TorbeTec.xml";
            Session session = new Session(XpoDefault.GetDataLayer("Data Source=" + file));

            XPView view = new XPView(session, typeof(Creditors));
            // The first true groups by CreditType and the second fetches it, so each row is one
            // credit type, in ascending order.
            view.Properties.Add(new ViewProperty("Type", SortDirection.Ascending, "[CreditType]", true, true));
            view.Properties.Add(new ViewProperty("Balance", SortDirection.None, "Sum([Balance])", false, true));
            Console.WriteLine("By XPView:");
            foreach(IDictionary row in view) {
                // Convert.ToInt32 accepts whatever numeric type the store returns; a balance of
                // 1234.5 prints as 1,234.50, right-aligned in 12 characters.
                Console.WriteLine("  {0,-14} {1,12:N2}", (CreditType)Convert.ToInt32(row["Type"]), row["Balance"]);
            }

            XpoServerModeGridObjectDataSource source = new XpoServerModeGridObjectDataSource(session, session.GetClassInfo(typeof(Creditors)), null, "CreditorName;Balance");
            CriteriaOperator type = source.GetColumnExpression("CreditType");
            CriteriaOperator balance = source.GetColumnExpression("Balance");
            List<XpoServerModeGridSortInfo> sorting = new List<XpoServerModeGridSortInfo>();
            sorting.Add(new XpoServerModeGridSortInfo(type, SortingDirection.Ascending, null));
            List<XpoServerModeGridAggregateItem> sums = new List<XpoServerModeGridAggregateItem>();
            sums.Add(new XpoServerModeGridAggregateItem(balance, Aggregate.Sum, "sum"));
            // No filter; a group count of 1 makes the first sort item the grouping, and one sum
            // list serves as both group and total summary, each keyed by its name "sum".
            source.Apply(null, sorting, 1, sums, sums);
            Console.WriteLine("By server-mode source ({0} creditors):", source.Count);
            // Null asks for the top-level groups.
            foreach(XpoListSourceGroupInfo group in source.GetGroupInfo(null)) {
                Console.WriteLine("  {0,-14} {1,12:N2} ({2} creditors)", (CreditType)Convert.ToInt32(group.GroupValue), group.Summary["sum"], group.ChildDataRowCount);
            }
            Console.WriteLine("  {0,-14} {1,12:N2}", "Total", source.GetTotalSummary()["sum"]);
        }
    }
}
