/*
 * Exercises XPO helper code against the module's Creditors and Individual classes: hint criteria
 * for changed classes, resolving a criterion's result type, the server-mode grid data source,
 * XPView rows and the ViewProperty type converter. Most tests build a UnitOfWork over
 * TestData.Open, seed and commit rows through the Creditors helper, and then query that committed
 * data. Hint and Source hold the setup their tests share. Each test opens its own sessions, so no
 * state passes from one test to another.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;
using DevExpress.Data;
using DevExpress.Data.Filtering;
using DevExpress.Persistent.BaseImpl;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using DevExpress.Xpo.Helpers;
using DevExpress.Xpo.Metadata;
using TorbeTec.Module;
using Xunit;

namespace TorbeTec.Tests {
    public class LibraryTests {
        /// <summary>
        /// Builds a committed session whose Creditors rows come from alternating type and balance
        /// pairs: index i holds a CreditType and i + 1 a double, so (Taxes, 10.0, Mortgages, 100.0)
        /// yields two rows. Each value is unboxed with a direct cast, so a balance passed as an int
        /// literal such as 10 throws InvalidCastException. An odd-length array reads past its end
        /// on the last balance and throws IndexOutOfRangeException.
        /// </summary>
        static UnitOfWork Creditors(params object[] typeAndBalance) {
            UnitOfWork session = new UnitOfWork(TestData.Open(null));
            for(int i = 0; i < typeAndBalance.Length; i += 2) {
                Creditors creditor = new Creditors(session);
                creditor.CreditType = (CreditType)typeAndBalance[i];
                creditor.Balance = (double)typeAndBalance[i + 1];
            }
            session.CommitChanges();
            return session;
        }

        /// <summary>
        /// Asks the generator for the part of a Creditors criterion that can still be decided when
        /// Individual objects count as changed in the transaction; the session exists only to
        /// supply the two class infos.
        /// </summary>
        static CriteriaOperator Hint(string criteria) {
            UnitOfWork session = new UnitOfWork(TestData.Open(null));
            // Listing Individual as the changed class is what makes every [Individual.…] path in
            // the criterion unknown to the generator.
            XPClassInfo[] changed = new XPClassInfo[] { session.GetClassInfo(typeof(Individual)) };
            return PersistentCriteriaInTransactionHintCriteriaGenerator.GetHintCriteria(session.GetClassInfo(typeof(Creditors)), changed, CriteriaOperator.Parse(criteria));
        }

        /// <summary>
        /// As the assertions show, an unknown operand is dropped from an And but turns an Or, a Not
        /// or a whole In on an unknown property into null. Inside an In list only the unknown item
        /// is removed, and a list left with no items gives null.
        /// </summary>
        [Fact]
        public void HintCriteriaDropWhatChangedObjectsMakeUnknown() {
            Assert.Equal(CriteriaOperator.Parse("[Balance] > 1.0"), Hint("[Individual.LastName] = 'x' And [Balance] > 1.0"));
            Assert.Null(Hint("[Individual.LastName] = 'x' Or [Balance] > 1.0"));
            Assert.Null(Hint("Not [Individual.LastName] = 'x'"));
            Assert.Null(Hint("[Individual.LastName] In ('x', 'y')"));
            Assert.Equal(CriteriaOperator.Parse("Not [Balance] In (1.0, 2.0)"), Hint("Not [Balance] In (1.0, 2.0)"));
            // Trace: the list (1.0, [Individual.Cell]) loses its Individual path and keeps 1.0.
            // The result is checked through ToString, which renders the shrunk list in its own
            // parenthesised form.
            CriteriaOperator unknownOperand = Hint("Not [Balance] In (1.0, [Individual.Cell])");
            Assert.Equal("Not ([Balance] In (1.0))", unknownOperand.ToString());
            Assert.Null(Hint("Not [Balance] In ([Individual.Cell])"));
        }

        /// <summary>
        /// The resolved type depends on the operand. A plain property gives its own type. A
        /// reference property gives the referenced key type, which is Guid for Individual. Sum over
        /// Balance gives double, Count gives int and Exists gives bool.
        /// </summary>
        [Fact]
        public void ResultTypesResolveForPropertiesReferencesAndAggregates() {
            XPClassInfo client = new UnitOfWork(TestData.Open(null)).GetClassInfo(typeof(Individual));
            Assert.Equal(typeof(string), CriteriaTypeResolver.ResolveType(client, new OperandProperty("LastName")));
            Assert.Equal(typeof(Guid), CriteriaTypeResolver.ResolveType(client.Dictionary.GetClassInfo(typeof(Creditors)), new OperandProperty("Individual")));
            Assert.Equal(typeof(double), CriteriaTypeResolver.ResolveType(client, new AggregateOperand(new OperandProperty("Creditors"), new OperandProperty("Balance"), Aggregate.Sum, null)));
            Assert.Equal(typeof(int), CriteriaTypeResolver.ResolveType(client, new AggregateOperand(new OperandProperty("Creditors"), null, Aggregate.Count, null)));
            Assert.Equal(typeof(bool), CriteriaTypeResolver.ResolveType(client, new AggregateOperand(new OperandProperty("Creditors"), null, Aggregate.Exists, null)));
            // An unknown member path throws ArgumentException, and its message names both the path
            // and the full class name.
            ArgumentException wrongPath = Assert.Throws<ArgumentException>(delegate { CriteriaTypeResolver.ResolveType(client, new OperandProperty("Nope")); });
            Assert.Equal("Incorrect path 'Nope' for 'TorbeTec.Module.Individual'.", wrongPath.Message);
        }

        /// <summary>
        /// Wraps the Creditors class info in a server-mode grid source over the given session. The
        /// last argument lists CreditorName and Balance, separated by a semicolon.
        /// </summary>
        static XpoServerModeGridObjectDataSource Source(UnitOfWork session) {
            return new XpoServerModeGridObjectDataSource(session, session.GetClassInfo(typeof(Creditors)), null, "CreditorName;Balance");
        }

        /// <summary>
        /// Seeds three rows: Taxes 10, Mortgages 100 and Taxes 30. It sorts them by CreditType
        /// ascending, then by Balance descending. The group and total summaries are checked against
        /// these numbers.
        /// </summary>
        [Fact]
        public void ServerModeSourceGivesCountsGroupsSummariesAndRowIndexes() {
            UnitOfWork session = Creditors(CreditType.Taxes, 10.0, CreditType.Mortgages, 100.0, CreditType.Taxes, 30.0);
            XpoServerModeGridObjectDataSource source = Source(session);
            CriteriaOperator type = source.GetColumnExpression("CreditType");
            CriteriaOperator balance = source.GetColumnExpression("Balance");
            List<XpoServerModeGridSortInfo> sorting = new List<XpoServerModeGridSortInfo>();
            sorting.Add(new XpoServerModeGridSortInfo(type, SortingDirection.Ascending, null));
            sorting.Add(new XpoServerModeGridSortInfo(balance, SortingDirection.Descending, null));
            List<XpoServerModeGridAggregateItem> groupSummary = new List<XpoServerModeGridAggregateItem>();
            groupSummary.Add(new XpoServerModeGridAggregateItem(balance, Aggregate.Sum, "sum"));
            groupSummary.Add(new XpoServerModeGridAggregateItem(balance, Aggregate.Max, "max"));
            List<XpoServerModeGridAggregateItem> totals = new List<XpoServerModeGridAggregateItem>();
            totals.Add(new XpoServerModeGridAggregateItem(null, Aggregate.Count, "count"));
            totals.Add(new XpoServerModeGridAggregateItem(balance, Aggregate.Avg, "avg"));
            totals.Add(new XpoServerModeGridAggregateItem(balance, Aggregate.Min, "min"));
            // With 1 after the sorting list, the assertions below find groups by CreditType alone
            // (two of them), while Balance only orders rows inside each group.
            source.Apply(null, sorting, 1, groupSummary, totals);
            Assert.Equal(3, source.Count);
            List<ListSourceGroupInfo> groups = source.GetGroupInfo(null);
            Assert.Equal(2, groups.Count);
            // Ascending order puts Mortgages first, so groups[1] is Taxes. Its two rows, 10 and
            // 30, give a sum of 40 and a max of 30.
            XpoListSourceGroupInfo taxes = (XpoListSourceGroupInfo)groups[1];
            Assert.Equal((int)CreditType.Taxes, Convert.ToInt32(taxes.GroupValue));
            Assert.Equal(2, taxes.ChildDataRowCount);
            Assert.Equal(40.0, Convert.ToDouble(taxes.Summary["sum"]));
            Assert.Equal(30.0, Convert.ToDouble(taxes.Summary["max"]));
            // Totals cover all three rows whatever the grouping: count 3, average (10 + 100 + 30)
            // / 3 ≈ 46.67 compared to six decimal places, and minimum 10.
            Assert.Equal(3, source.GetTotalSummary()["count"]);
            Assert.Equal(140.0 / 3, Convert.ToDouble(source.GetTotalSummary()["avg"]), 6);
            Assert.Equal(10.0, Convert.ToDouble(source.GetTotalSummary()["min"]));
            // Row order is Mortgages 100, then Taxes 30, then Taxes 10, so index 2 holds the 10.0
            // row. Looking its key back up returns the same index, 2.
            Creditors last = (Creditors)source[2];
            Assert.Equal(10.0, last.Balance);
            Assert.Equal(2, source.GetRowIndexByKey(last.Oid));
            // The source refuses a column expression for ClassInfo and throws ArgumentException
            // with the column name in the message.
            ArgumentException refused = Assert.Throws<ArgumentException>(delegate { source.GetColumnExpression("ClassInfo"); });
            Assert.Contains("ClassInfo", refused.Message);
        }

        /// <summary>
        /// The ServerExceptionThrown handler chooses what happens on each failure. With Skip, a
        /// criterion naming a missing member leaves the source empty. With Rethrow, Apply itself
        /// does not throw, and the ArgumentException appears when Count is read.
        /// </summary>
        [Fact]
        public void ServerExceptionsAreSkippedOrRethrown() {
            XpoServerModeGridObjectDataSource source = Source(Creditors(CreditType.Taxes, 10.0));
            ServerExceptionThrownAction action = ServerExceptionThrownAction.Skip;
            int raised = 0;
            // The handler reads the captured local action, so reassigning action changes what the
            // next failure does; raised counts the calls.
            source.ServerExceptionThrown += delegate(object sender, ServerExceptionThrownEventArgs e) { raised++; e.Action = action; };
            source.Apply(CriteriaOperator.Parse("[NoSuchMember] = 1"), null, 0, null, null);
            Assert.Empty(source);
            // Enumerating the empty source after Skip raises no further event, so the counter
            // stays at 1.
            Assert.Equal(1, raised);
            action = ServerExceptionThrownAction.Rethrow;
            source.Apply(CriteriaOperator.Parse("[NoSuchMember] = 1"), null, 0, null, null);
            Assert.Throws<ArgumentException>(delegate { int count = source.Count; });
        }

        /// <summary>
        /// The view has one row per type. A column whose fetch flag is false is left out of each
        /// row dictionary, and renaming a column unloads the view so that rows are read again under
        /// the new name.
        /// </summary>
        [Fact]
        public void ViewColumnsGiveRowsAndAChangedColumnResetsTheView() {
            UnitOfWork session = Creditors(CreditType.Taxes, 10.0, CreditType.Mortgages, 100.0, CreditType.Taxes, 30.0);
            XPView view = new XPView(session, typeof(Creditors));
            // The two booleans are Group then Fetch, as the converter test below confirms for the
            // same constructor.
            view.Properties.Add(new ViewProperty("Type", SortDirection.Descending, "[CreditType]", true, true));
            view.Properties.Add(new ViewProperty("Total", SortDirection.None, "Sum([Balance])", false, true));
            view.Properties.Add(new ViewProperty("Hidden", SortDirection.None, "Count()", false, false));
            Assert.Equal(2, view.Count);
            // Descending CreditType puts Taxes first, so row 0 is Taxes with 10 + 30 = 40, and row
            // 1 is Mortgages with 100.
            IDictionary first = (IDictionary)view.Rows[0];
            Assert.Equal((int)CreditType.Taxes, Convert.ToInt32(first["Type"]));
            Assert.Equal(40.0, Convert.ToDouble(first["Total"]));
            Assert.False(first.Contains("Hidden"));
            // Renaming marks the view not loaded. The next Rows access reloads it, and the
            // Mortgages total then sits under the key Sum.
            view.Properties[1].Name = "Sum";
            Assert.False(view.IsLoaded);
            Assert.Equal(100.0, Convert.ToDouble(((IDictionary)view.Rows[1])["Sum"]));
        }

        /// <summary>
        /// A balance of 1.0 goes to clients[0], and 2.0 and 4.0 go to clients[1]. Grouping by the
        /// reference therefore gives totals of 1 and 6, and each row's value is an Individual
        /// instance.
        /// </summary>
        [Fact]
        public void ViewsGroupAndSortByAReferencesKey() {
            UnitOfWork session = new UnitOfWork(TestData.Open(null));
            Individual[] clients = new Individual[] { new Individual(session), new Individual(session) };
            double[] balances = { 1.0, 2.0, 4.0 };
            foreach(double balance in balances) {
                Creditors creditor = new Creditors(session);
                creditor.Balance = balance;
                creditor.Individual = clients[balance > 1.0 ? 1 : 0];
            }
            session.CommitChanges();
            XPView grouped = new XPView(session, typeof(Creditors));
            grouped.Properties.Add(new ViewProperty("Client", SortDirection.None, "[Individual]", true, true));
            grouped.Properties.Add(new ViewProperty("Total", SortDirection.None, "Sum([Balance])", false, true));
            Assert.Equal(2, grouped.Count);
            foreach(IDictionary row in grouped.Rows) {
                // Here == compares references, so the check only works if the view returns the
                // session's own Individual objects.
                Assert.Equal(row["Client"] == clients[0] ? 1.0 : 6.0, Convert.ToDouble(row["Total"]));
            }
            XPView sorted = new XPView(session, typeof(Creditors));
            sorted.Properties.Add(new ViewProperty("Client", SortDirection.Descending, "[Individual]", false, true));
            Guid first = ((Individual)((IDictionary)sorted.Rows[0])["Client"]).Oid;
            Guid last = ((Individual)((IDictionary)sorted.Rows[2])["Client"]).Oid;
            // A descending sort on the reference orders rows by the referenced Oid, so the first
            // row's Guid compares greater than the last row's through Guid.CompareTo.
            Assert.True(first.CompareTo(last) > 0);
        }

        /// <summary>
        /// The ViewProperty TypeConverter produces an InstanceDescriptor, and invoking it builds a
        /// new ViewProperty. Its expression, name and Group and Fetch flags must match the
        /// original.
        /// </summary>
        [Fact]
        public void ViewPropertyConverterWritesTheStringConstructorAndParseReadsItBack() {
            ViewProperty property = new ViewProperty("Total", SortDirection.Ascending, "Sum([Balance]) / Count()", true, false);
            InstanceDescriptor descriptor = (InstanceDescriptor)TypeDescriptor.GetConverter(property).ConvertTo(property, typeof(InstanceDescriptor));
            ViewProperty copy = (ViewProperty)descriptor.Invoke();
            Assert.Equal(property.Property, copy.Property);
            Assert.Equal("Total", copy.Name);
            Assert.True(copy.Group);
            Assert.False(copy.Fetch);
        }
    }
}
