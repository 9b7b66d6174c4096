/*
 * Builds, with one grouped server query, a tree of group nodes for a server-mode grid. Each node
 * holds its first flat row index, its row count, its group value and its summary values, and the
 * tree then answers row counts, group lookups and row-index-by-key searches. The constructor calls
 * CreateGroups, which selects the grouping columns, a row count and the needed aggregates for
 * every leaf group. Fill then walks the sorted result recursively, adding counts upward and
 * evaluating each node's summaries in memory over the result rows beneath it. Derived classes
 * supply keys and rows through GetRowKey and GetRow, and can use GetGroupsForRow,
 * BuildGroupCriteria and GetGroupSorting to query inside a group.
 */
namespace DevExpress.Xpo.Helpers {
	using System;
	using System.Collections;
	using System.Collections.Generic;

	using DevExpress.Xpo.DB;
	using DevExpress.Xpo.Metadata;
	using DevExpress.Data.Filtering;
	using DevExpress.Data.Filtering.Helpers;
	using DevExpress.Data;

	public abstract class XpoServerModeGridCacheBase {
		protected readonly XpoListSourceGroupInfo TopGroup;
		protected readonly OperandProperty KeyExpression;
		protected readonly Session Session;
		protected readonly XPClassInfo ClassInfo;
		protected readonly CriteriaOperator Filter;
		protected readonly List<XpoServerModeGridSortInfo> SortInfo;
		protected readonly int GroupCount;
		/// <summary>
		/// Hard-reset callback; once HaraKiri clears it, IsDead reports true.
		/// </summary>
		protected HardResetDelegate HaraKiriPull;
		/// <summary>
		/// Subscribed once by the constructor and raised only from NeedRethrowException, so
		/// handlers decide whether server errors propagate.
		/// </summary>
		event ServerExceptionThrownEventHandler ServerExceptionThrown;

		/// <summary>
		/// Returns cached rows keys only.
		/// </summary>
		/// <param name="index">Required row index.</param>
		/// <returns>Row Key.</returns>
		public abstract object GetRowKey(int index);
		/// <summary>
		/// Used in edit row processing
		/// </summary>
		/// <param name="index">Required row index.</param>
		/// <returns>Deferred persistent object.</returns>
		public abstract object GetRow(int index);
		
		/// <summary>
		/// Fields must be assigned before CreateGroups runs, because it reads Session, ClassInfo,
		/// Filter, SortInfo and GroupCount; building the instance therefore runs the grouping
		/// query.
		/// </summary>
		private XpoServerModeGridCacheBase(Session session, XPClassInfo ci, CriteriaOperator filter, List<XpoServerModeGridSortInfo> sortInfo, int groupCount, List<XpoServerModeGridAggregateItem> groupsSummaryInfo, List<XpoServerModeGridAggregateItem> totalSummaryInfo, HardResetDelegate haraKiriPull, ServerExceptionThrownEventHandler serverExceptionThrownEventHandler) {
			ci.CheckAbstractReference();
			this.Session = session;
			this.ClassInfo = ci;
			this.Filter = filter;
			this.SortInfo = sortInfo;
			this.GroupCount = groupCount;
			this.KeyExpression = new OperandProperty(this.ClassInfo.KeyProperty.Name);
			this.HaraKiriPull = haraKiriPull;
			ServerExceptionThrown += serverExceptionThrownEventHandler;
			this.TopGroup = CreateGroups(groupsSummaryInfo, totalSummaryInfo);
		}

		protected XpoServerModeGridCacheBase(XpoServerModeGridDataSourceBase src, ServerExceptionThrownEventHandler serverExceptionThrownEventHandler)
			: this(src.Session, src.ClassInfo, src.FullCriteria, src.SortInfo, src.GroupCount, src.SummaryInfo, src.TotalSummaryInfo, new HardResetDelegate(src.HaraKiriInvoker), serverExceptionThrownEventHandler) {
		}
		/// <summary>
		/// Null-expression items are accepted only for Count, which is later answered from row
		/// counts and needs no column. Avg is split into Count and Sum of the same expression so
		/// leaf results can be recombined: leaves with Sum 10, Count 2 and Sum 20, Count 3 give
		/// 30/5 = 6 rather than an average of averages. Duplicates stay in the list; CreateGroups
		/// removes them.
		/// </summary>
		static IEnumerable<AggregateFieldDescriptor> PrepareAggregateDescriptors(List<XpoServerModeGridAggregateItem> groupsSummaryInfo, List<XpoServerModeGridAggregateItem> totalSummaryInfo) {
			List<XpoServerModeGridAggregateItem> aggregates = new List<XpoServerModeGridAggregateItem>();
			aggregates.AddRange(groupsSummaryInfo);
			aggregates.AddRange(totalSummaryInfo);
			List < AggregateFieldDescriptor > descr = new List<AggregateFieldDescriptor>();
			foreach(XpoServerModeGridAggregateItem summary in aggregates) {
				if(ReferenceEquals(summary.Expression, null)) {
					if(summary.AggregateType != Aggregate.Count)
						throw new ArgumentException(summary.AggregateType.ToString() + "(*) is invalid");
				}
				else {
					switch (summary.AggregateType) {
						default:
							throw new ArgumentException(summary.AggregateType.ToString() + "(" + CriteriaOperator.ToString(summary.Expression) + ") is invalid (unexpected)");
						case Aggregate.Avg:
							descr.Add(new AggregateFieldDescriptor(summary.Expression, Aggregate.Count));
							descr.Add(new AggregateFieldDescriptor(summary.Expression, Aggregate.Sum));
							break;
						case Aggregate.Count:
						case Aggregate.Max:
						case Aggregate.Min:
						case Aggregate.Sum:
							descr.Add(new AggregateFieldDescriptor(summary.Expression, summary.AggregateType));
							break;
					}
				}
			}
			return descr;
		}
		/// <summary>
		/// Column layout: the first GroupCount sort expressions, then Count(*) at countIndex, then
		/// each distinct aggregate. With two grouping columns and Sum(Price), columns 0 and 1 hold
		/// group values, 2 the count and 3 Sum(Price). Each result row is one leaf group, in sort
		/// order, which Fill depends on.
		/// </summary>
		XpoListSourceGroupInfo CreateGroups(List<XpoServerModeGridAggregateItem> groupsSummaryInfo, List<XpoServerModeGridAggregateItem> totalSummaryInfo) {
			CriteriaOperatorCollection properties = new CriteriaOperatorCollection();
			CriteriaOperatorCollection groupProperties = new CriteriaOperatorCollection();
			SortingCollection sorting = new SortingCollection();
			// Expects SortInfo to hold at least GroupCount entries.
			for (int i = 0; i < GroupCount; i++) {
				XpoServerModeGridSortInfo inf = SortInfo[i];
				properties.Add(inf.Expression);
				groupProperties.Add(inf.Expression);
				sorting.Add(new SortProperty(CriteriaOperator.ToString(inf.Expression), inf.Direction));
			}
			int countIndex = properties.Count;
			properties.Add(new AggregateOperand((string)null, (string)null, Aggregate.Count, (CriteriaOperator)null));
			Dictionary<AggregateFieldDescriptor, int> aggregateIndexes = new Dictionary<AggregateFieldDescriptor, int>();
			foreach(AggregateFieldDescriptor summary in PrepareAggregateDescriptors(groupsSummaryInfo, totalSummaryInfo)) {
				// Relies on AggregateFieldDescriptor equality, so Avg(Price) and Sum(Price) share
				// one Sum column.
				if(!aggregateIndexes.ContainsKey(summary)) {
					aggregateIndexes.Add(summary, properties.Count);
					properties.Add(new AggregateOperand((OperandProperty)null, summary.Expression, summary.AggregateType, (CriteriaOperator)null));
				}
			}
			IList data;
			try {
				data = Session.SelectData(ClassInfo, properties, Filter, groupProperties, (CriteriaOperator)null, false, 0, sorting);
			} catch (Exception e) {
				if(NeedRethrowException(e))
					throw;
				// Without a rethrow, the tree is built from no rows and reports zero rows.
				data = new object[0];
			}
			XpoListSourceGroupInfo result = new XpoListSourceGroupInfo();
			// index is the next unread result row; currentTopRecord is the running flat row
			// offset; depth -1 marks the root.
			int index = 0, currentTopRecord = 0;
			Fill(result, -1, GroupCount, ref index, ref currentTopRecord, data, countIndex, aggregateIndexes, groupsSummaryInfo, totalSummaryInfo);
			return result;
		}
		/// <summary>
		/// Each call consumes a contiguous run of result rows starting at currentGroupIndex and
		/// advances it past them, so that run, [windowStart, currentGroupIndex), belongs to this
		/// group. At the leaf level exactly one row is consumed and its count is added to the flat
		/// offset. With GroupCount 0 the root itself is the leaf and takes the single total-count
		/// row.
		/// </summary>
		void Fill(XpoListSourceGroupInfo currentGroup, int currentDepth, int groupsCount, ref int currentGroupIndex, ref int currentTopRecord, IList data, int countIndex, Dictionary<AggregateFieldDescriptor, int> aggregateIndexes, List<XpoServerModeGridAggregateItem> groupSummaryInfo, List<XpoServerModeGridAggregateItem> totalSummaryInfo) {
			currentGroup.StartIndex = currentTopRecord;
			currentGroup.Level = currentDepth;
			currentGroup.StartIndex = currentTopRecord;
			if (currentDepth < 0) {
				currentGroup.GroupValue = null;
			}
			else {
				// Group value is read from the column matching this depth; when the sort info
				// names a class, the value is treated as a key and replaced by the object Session
				// loads for it.
				object value = ((object[])data[currentGroupIndex])[currentDepth];
				if(SortInfo[currentDepth].SubstituteKeyWithObjectClassInfo != null) {
					value = Session.GetObjectByKey(SortInfo[currentDepth].SubstituteKeyWithObjectClassInfo, value);
				}
				currentGroup.GroupValue = value;
			}
			int nextDepth = currentDepth + 1;
			currentGroup.ChildrenGroups = new List<ListSourceGroupInfo>();
			int windowStart = currentGroupIndex;

			// Runs when no rows remain, for example after a failed query.
			if(currentGroupIndex >= data.Count) {
				currentGroup.ChildDataRowCount = 0;
			}
			else if(nextDepth >= groupsCount) {
				currentGroup.ChildDataRowCount = (int)((object[])data[currentGroupIndex])[countIndex];
				currentTopRecord += currentGroup.ChildDataRowCount;
				currentGroupIndex++;
			}
			else {
				// Keeps adding children while rows remain and the next row matches the window's
				// first row on columns 0..currentDepth; the root accepts every row. With rows
				// (A,x), (A,y), (B,x) and two levels, the child for A consumes rows 0 and 1 and
				// stops at B.
				while(currentGroupIndex < data.Count && (currentGroup.ChildrenGroups.Count == 0 || (currentDepth < 0 || IsSameGroup((IList)data[windowStart], (IList)data[currentGroupIndex], currentDepth)))) {
					XpoListSourceGroupInfo nextGroup = new XpoListSourceGroupInfo();
					Fill(nextGroup, nextDepth, groupsCount, ref currentGroupIndex, ref currentTopRecord, data, countIndex, aggregateIndexes, groupSummaryInfo, totalSummaryInfo);
					currentGroup.ChildDataRowCount += nextGroup.ChildDataRowCount;
					currentGroup.ChildrenGroups.Add(nextGroup);
				}
			}
			// Group summaries are computed for every node; total summaries only for the root.
			FillAggregates(currentGroup.Summary, currentGroup, data, windowStart, currentGroupIndex, aggregateIndexes, groupSummaryInfo);
			if (currentDepth < 0) {
				FillAggregates(currentGroup.TotalSummary, currentGroup, data, windowStart, currentGroupIndex, aggregateIndexes, totalSummaryInfo);
			}
		}
		/// <summary>
		/// Compares from the current depth back to column 0, so a match requires equal values at
		/// every outer level too.
		/// </summary>
		static bool IsSameGroup(IList row1, IList row2, int currentDepth) {
			for(int i = currentDepth; i >= 0; i--) {
				if(!IsValuesEqual(row1[i], row2[i]))
					return false;
			}
			return true;
		}

		/// <summary>
		/// Count with a null expression takes the group's row count directly. The leaf-row window
		/// is copied once, on first need. An evaluation error stores the exception text as the
		/// summary value. Adding a second item with an existing Key throws.
		/// </summary>
		private static void FillAggregates(Dictionary<object, object> destination, XpoListSourceGroupInfo currentGroup, IList data, int windowStart, int nextWindowStart, Dictionary<AggregateFieldDescriptor, int> aggregateIndexes, List<XpoServerModeGridAggregateItem> summaryInfo) {
			if(summaryInfo.Count == 0)
				return;
			ArrayList window = null;
			foreach(XpoServerModeGridAggregateItem si in summaryInfo) {
				if(ReferenceEquals(si.Expression, null))
					destination.Add(si.Key, currentGroup.ChildDataRowCount);
				else {
					if(window == null) {
						window = new ArrayList();
						for(int i = windowStart; i < nextWindowStart; i++) {
							window.Add(data[i]);
						}
					}
					ExpressionEvaluatorCore helper = new ExpressionEvaluatorCore(true);
					CriteriaOperator expression = BuildAggregateEvaluationExpression(si, aggregateIndexes);
					object v;
					try {
						v = helper.Evaluate(new EvaluatorContext(new AggregateEvaluatorContextDescriptor(), window), expression);
					} catch (Exception e) {
						v = e.ToString();
					}
					destination.Add(si.Key, v);
				}
			}
		}
		/// <summary>
		/// Recombines leaf columns: Count becomes the sum of leaf counts, Min, Max and Sum apply
		/// the same aggregate to leaf values, and Avg divides the summed Sums by the summed Counts.
		/// "VirtualRoot" resolves to the window through AggregateEvaluatorContextDescriptor.
		/// </summary>
		private static CriteriaOperator BuildAggregateEvaluationExpression(XpoServerModeGridAggregateItem si, Dictionary<AggregateFieldDescriptor, int> aggregateIndexes) {
			switch (si.AggregateType) {
				case Aggregate.Avg:
					return new OperandProperty("VirtualRoot")[null].Sum(BuildPropertyForAggregate(aggregateIndexes, Aggregate.Sum, si.Expression))
						/ new OperandProperty("VirtualRoot")[null].Sum(BuildPropertyForAggregate(aggregateIndexes, Aggregate.Count, si.Expression));
				case Aggregate.Count:
					return new AggregateOperand(new OperandProperty("VirtualRoot"), BuildPropertyForAggregate(aggregateIndexes, si.AggregateType, si.Expression), Aggregate.Sum, null);
				case Aggregate.Max:
				case Aggregate.Min:
				case Aggregate.Sum:
					return new AggregateOperand(new OperandProperty("VirtualRoot"), BuildPropertyForAggregate(aggregateIndexes, si.AggregateType, si.Expression), si.AggregateType, null);
				default:
					throw new InvalidOperationException();
			}
		}
		/// <summary>
		/// The property name is the column index as text, for example "3", which GetPropertyValue
		/// parses back.
		/// </summary>
		private static OperandProperty BuildPropertyForAggregate(Dictionary<AggregateFieldDescriptor, int> aggregateIndexes, Aggregate agg, CriteriaOperator expression) {
			return new OperandProperty(aggregateIndexes[new AggregateFieldDescriptor(expression, agg)].ToString());
		}

		public Dictionary<object, object> GetTotalSummary() {
			return TopGroup.TotalSummary;
		}
		public List<ListSourceGroupInfo> GetGroupInfo(ListSourceGroupInfo parentGroup) {
			if(parentGroup == null)
				return TopGroup.ChildrenGroups;
			return ((XpoListSourceGroupInfo)parentGroup).ChildrenGroups;
		}
		public int Count {
			get { return TopGroup.ChildDataRowCount; }
		}

		public static bool IsValuesEqual(object a, object b) {
			return object.Equals(a, b);
		}

		public XpoListSourceGroupInfo GetGroupByGroupValues(params object[] values) {
			return GetGroupByGroupValues(values, 0, TopGroup);
		}

		/// <summary>
		/// Descends one level per value and returns null as soon as a level has no child with an
		/// equal value; an empty array returns TopGroup.
		/// </summary>
		static XpoListSourceGroupInfo GetGroupByGroupValues(object[] values, int currentPosInValues, XpoListSourceGroupInfo currentGi) {
			if(values.Length <= currentPosInValues)
				return currentGi;
			object value = values[currentPosInValues];
			foreach(XpoListSourceGroupInfo gi in currentGi.ChildrenGroups) {
				if(XpoServerModeGridCacheBase.IsValuesEqual(value, gi.GroupValue)) {
					return GetGroupByGroupValues(values, currentPosInValues + 1, gi);
				}
			}
			return null;
		}

		/// <summary>
		/// Finds a row by scanning GetRowKey over one group's flat range. Without grouping and
		/// under 100000 rows it scans every row without a query. Otherwise it asks the server for
		/// the grouping values of the row with that key (within Filter, top 1) to narrow the scan.
		/// A row the server finds but the cache cannot place means the cache is out of date, so it
		/// hard-resets.
		/// </summary>
		public virtual int GetRowIndexByKey(object key) {
			XpoListSourceGroupInfo group;
			bool hardReset = false;
			if(GroupCount == 0 && TopGroup.ChildDataRowCount < 100000) { // HACK: fast, but hard memory consumption
				group = TopGroup;
			}
			else {
				CriteriaOperatorCollection properties = new CriteriaOperatorCollection();
				for(int i = 0; i < GroupCount; i++) {
					properties.Add(SortInfo[i].Expression);
				}
				// Without grouping the query still needs one column, so it selects the key.
				if(GroupCount == 0)
					properties.Add(KeyExpression);
				CriteriaOperator filter = KeyExpression;
				if(key == null) {
					filter = filter.IsNull();
				}
				else {
					filter = filter == new OperandValue(key);
				}
				filter &= Filter;
				IList data;
				try {
					data = Session.SelectData(ClassInfo, properties, filter, false, 1, (SortingCollection)null);
				}
				catch (Exception e) {
					if(NeedRethrowException(e))
						throw;
					// A server error that is not rethrown is reported as not found.
					return -1;
				}
				if(data.Count == 0)
					return -1;
				// From here on, a miss means the server has the row but the cached tree does not.
				hardReset = true;
				if(GroupCount == 0)
					group = TopGroup;
				else {
					group = GetGroupByGroupValues((object[])data[0]);
					if(group == null) {
						HaraKiri();
						return -1;
					}
				}
			}
			for(int i = group.StartIndex; i < group.StartIndex + group.ChildDataRowCount; i++) {
				if(IsValuesEqual(key, GetRowKey(i)))
					return i;
			}
			if(hardReset)
				HaraKiri();
			return -1;
		}
		/// <summary>
		/// Dictionary key pairing an expression with an aggregate, compared by value. GetHashCode
		/// needs a non-null Expression; the shown code creates descriptors only for non-null
		/// expressions.
		/// </summary>
		sealed class AggregateFieldDescriptor {
			public readonly CriteriaOperator Expression;
			public readonly Aggregate AggregateType;
			public AggregateFieldDescriptor(CriteriaOperator expression, Aggregate aggregateType) {
				this.Expression = expression;
				this.AggregateType = aggregateType;
			}
			public override bool Equals(object obj) {
				AggregateFieldDescriptor that = obj as AggregateFieldDescriptor;
				if(object.ReferenceEquals(that, null)) return false;
				return object.Equals(Expression, that.Expression) && AggregateType == that.AggregateType;
			}
			public override int GetHashCode() {
				return Expression.GetHashCode() ^ AggregateType.GetHashCode();
			}
		}
		/// <summary>
		/// Treats each source as an object[] result row and each property name as a column index.
		/// Collection and nested contexts pass the source through unchanged, so an aggregate over
		/// "VirtualRoot" iterates the window list itself.
		/// </summary>
		sealed class AggregateEvaluatorContextDescriptor : EvaluatorContextDescriptor {
			public override System.Collections.IEnumerable GetCollectionContexts(object source, string collectionName) {
				return new CollectionContexts(this, (System.Collections.IEnumerable)source);
			}
			public override EvaluatorContext GetNestedContext(object source, string propertyPath) {
				return new EvaluatorContext(this, source);
			}
			public override object GetPropertyValue(object source, EvaluatorProperty propertyPath) {
				return ((object[])source)[Int32.Parse(propertyPath.PropertyPath)];
			}
		}


		public bool IsDead { get { return HaraKiriPull == null; } }
		/// <summary>
		/// Clears the stored delegate before calling it, so the cache reads as dead even if the
		/// callback throws.
		/// </summary>
		public void HaraKiri() {
			HardResetDelegate hr = HaraKiriPull;
			HaraKiriPull = null;
			if(hr != null)
				hr();
		}		
		protected List<XpoListSourceGroupInfo> GetGroupsForRow(int index) {
			List<XpoListSourceGroupInfo> groups = new List<XpoListSourceGroupInfo>();
			FillGroupsForRow(index, groups, TopGroup);
			return groups;
		}
		/// <summary>
		/// Collects the path from the root to the innermost group whose [StartIndex, StartIndex +
		/// ChildDataRowCount) range holds the row; throws when no child covers it.
		/// </summary>
		static void FillGroupsForRow(int targetIndex, List<XpoListSourceGroupInfo> result, XpoListSourceGroupInfo currentGroup) {
			result.Add(currentGroup);
			if(currentGroup.ChildrenGroups == null || currentGroup.ChildrenGroups.Count == 0)
				return;
			foreach(XpoListSourceGroupInfo group in currentGroup.ChildrenGroups) {
				if(group.StartIndex <= targetIndex && group.ChildDataRowCount + group.StartIndex > targetIndex) {
					FillGroupsForRow(targetIndex, result, group);
					return;
				}
			}
			throw new InvalidOperationException("internal error: can't find group for row");
		}
		/// <summary>
		/// Entry 0 is the root and is skipped; groups[i] pairs with SortInfo[i - 1]. For the path
		/// root, A, x it yields Expr0 = A And Expr1 = x, with IsNull for null values. A root-only
		/// list gives null.
		/// </summary>
		protected CriteriaOperator BuildGroupCriteria(List<XpoListSourceGroupInfo> groups) {
			CriteriaOperator result = null;
			for(int i = 1; i < groups.Count; i++) {
				object val = groups[i].GroupValue;
				CriteriaOperator op = SortInfo[i - 1].Expression;
				if(val == null) {
					op = op.IsNull();
				}
				else {
					op = op == new OperandValue(val);
				}
				result &= op;
			}
			return result;
		}
		/// <summary>
		/// Built on first use by GetGroupSorting and reused afterwards.
		/// </summary>
		SortingCollection inGroupSorting;
		protected SortingCollection GetGroupSorting() {
			if(inGroupSorting == null)
				inGroupSorting = BuildInGroupSorting();
			return inGroupSorting;
		}
		/// <summary>
		/// Uses the sort columns after the grouping ones, then appends the key ascending unless it
		/// is already there, so rows inside a group get a fixed order.
		/// </summary>
		SortingCollection BuildInGroupSorting() {
			bool containsKey = false;
			SortingCollection result = new SortingCollection();
			for(int i = GroupCount; i < SortInfo.Count; i++) {
				XpoServerModeGridSortInfo fi = SortInfo[i];
				if(Object.Equals(KeyExpression, fi.Expression))
					containsKey = true;
				result.Add(new SortProperty(CriteriaOperator.ToString(fi.Expression), fi.Direction));
			}
			if(!containsKey) {
				result.Add(new SortProperty(CriteriaOperator.ToString(KeyExpression), DevExpress.Xpo.DB.SortingDirection.Ascending));
			}
			return result;
		}
		/// <summary>
		/// Callers rethrow when the event arguments end with the Rethrow action; otherwise they
		/// fall back to empty data or -1.
		/// </summary>
		protected bool NeedRethrowException(Exception e) {
			ServerExceptionThrownEventArgs args = new ServerExceptionThrownEventArgs(e);
			if(ServerExceptionThrown != null)
				ServerExceptionThrown(this, args);
			return args.Action == ServerExceptionThrownAction.Rethrow;
		}
	}
}
