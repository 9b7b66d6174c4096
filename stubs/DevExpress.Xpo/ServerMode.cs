// Stand-in for the server-mode grid source base and the view of the persistence layer
// (DevExpress.Xpo): a bindable list whose rows, groups and summaries come from Session.SelectData
// through XpoServerModeGridCacheBase, and XPView, whose rows are ViewProperty columns.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using DevExpress.Data;
using DevExpress.Data.Filtering;
using DevExpress.Xpo.DB;
using DevExpress.Xpo.Metadata;

namespace DevExpress.Xpo.Helpers {
    /// <summary>
    /// Serves a grid in server mode. Apply stores the filter, sort columns, group count and
    /// summaries and drops the cache. The cache is rebuilt through CreateCache on the next access,
    /// and every list read goes through it. The objects cache selects the key column once, ordered
    /// by the grouping sort columns and then GetGroupSorting. It turns each key into an object with
    /// Session.GetObjectByKey. XPView selects one column per ViewProperty and keeps its rows until
    /// Criteria is set again.
    /// </summary>
    public class XpoListSourceGroupInfo : ListSourceGroupInfo {
        int startIndex;
        Dictionary<object, object> summary = new Dictionary<object, object>();
        Dictionary<object, object> totalSummary = new Dictionary<object, object>();
        List<ListSourceGroupInfo> childrenGroups = new List<ListSourceGroupInfo>();
        public XpoListSourceGroupInfo() { }
        public int StartIndex { get { return startIndex; } set { startIndex = value; } }
        public Dictionary<object, object> Summary { get { return summary; } }
        public Dictionary<object, object> TotalSummary { get { return totalSummary; } }
        public List<ListSourceGroupInfo> ChildrenGroups { get { return childrenGroups; } set { childrenGroups = value; } }
    }

    public class XpoServerModeGridSortInfo {
        CriteriaOperator expression;
        SortingDirection direction;
        XPClassInfo substituteKeyWithObjectClassInfo;
        public XpoServerModeGridSortInfo(CriteriaOperator expression, SortingDirection direction, XPClassInfo substituteKeyWithObjectClassInfo) {
            this.expression = expression;
            this.direction = direction;
            this.substituteKeyWithObjectClassInfo = substituteKeyWithObjectClassInfo;
        }
        public CriteriaOperator Expression { get { return expression; } }
        public SortingDirection Direction { get { return direction; } }
        public XPClassInfo SubstituteKeyWithObjectClassInfo { get { return substituteKeyWithObjectClassInfo; } }
    }

    public class XpoServerModeGridAggregateItem {
        CriteriaOperator expression;
        Aggregate aggregateType;
        object key;
        public XpoServerModeGridAggregateItem(CriteriaOperator expression, Aggregate aggregateType, object key) {
            this.expression = expression;
            this.aggregateType = aggregateType;
            this.key = key;
        }
        public CriteriaOperator Expression { get { return expression; } }
        public Aggregate AggregateType { get { return aggregateType; } }
        public object Key { get { return key; } }
    }

    public abstract class XpoServerModeGridDataSourceBase : IList, ITypedList {
        Session session;
        XPClassInfo classInfo;
        CriteriaOperator fixedCriteria;
        CriteriaOperator filter;
        List<XpoServerModeGridSortInfo> sortInfo = new List<XpoServerModeGridSortInfo>();
        int groupCount;
        List<XpoServerModeGridAggregateItem> summaryInfo = new List<XpoServerModeGridAggregateItem>();
        List<XpoServerModeGridAggregateItem> totalSummaryInfo = new List<XpoServerModeGridAggregateItem>();
        XpoServerModeGridCacheBase cache;
        public event ServerExceptionThrownEventHandler ServerExceptionThrown;

        protected XpoServerModeGridDataSourceBase(Session initialSession, XPClassInfo initialClassInfo, CriteriaOperator initialFixedCriteria) {
            this.session = initialSession;
            this.classInfo = initialClassInfo;
            this.fixedCriteria = initialFixedCriteria;
        }
        public Session Session { get { return session; } }
        public XPClassInfo ClassInfo { get { return classInfo; } }
        public CriteriaOperator FullCriteria { get { return GroupOperator.Combine(GroupOperatorType.And, fixedCriteria, filter); } }
        public List<XpoServerModeGridSortInfo> SortInfo { get { return sortInfo; } }
        public int GroupCount { get { return groupCount; } }
        public List<XpoServerModeGridAggregateItem> SummaryInfo { get { return summaryInfo; } }
        public List<XpoServerModeGridAggregateItem> TotalSummaryInfo { get { return totalSummaryInfo; } }
        protected abstract XpoServerModeGridCacheBase CreateCache(ServerExceptionThrownEventHandler serverExceptionThrownEventHandler);
        protected abstract CriteriaOperator ExtractExpression(PropertyDescriptor propertyDescriptor);
        protected abstract PropertyDescriptorCollection GetItemProperties(PropertyDescriptor[] listAccessors);
        protected abstract string GetListName(PropertyDescriptor[] listAccessors);
        void OnServerException(object sender, ServerExceptionThrownEventArgs e) {
            if(ServerExceptionThrown != null) ServerExceptionThrown(this, e);
        }
        XpoServerModeGridCacheBase Cache {
            get {
                if(cache == null) cache = CreateCache(new ServerExceptionThrownEventHandler(OnServerException));
                return cache;
            }
        }
        public void HaraKiriInvoker() {
            cache = null;
        }
        /// <summary>The expression of a column, by the name of its property.</summary>
        public CriteriaOperator GetColumnExpression(string propertyName) {
            PropertyDescriptor descriptor = GetItemProperties(null).Find(propertyName, false);
            return ExtractExpression(descriptor != null ? descriptor : new NamedDescriptor(propertyName));
        }
        /// <summary>Sets the filter, the sort columns (the first groupCount of them group) and the summaries.</summary>
        public void Apply(CriteriaOperator filter, List<XpoServerModeGridSortInfo> sortInfo, int groupCount, List<XpoServerModeGridAggregateItem> summaryInfo, List<XpoServerModeGridAggregateItem> totalSummaryInfo) {
            this.filter = filter;
            this.sortInfo = sortInfo != null ? sortInfo : new List<XpoServerModeGridSortInfo>();
            this.groupCount = groupCount;
            this.summaryInfo = summaryInfo != null ? summaryInfo : new List<XpoServerModeGridAggregateItem>();
            this.totalSummaryInfo = totalSummaryInfo != null ? totalSummaryInfo : new List<XpoServerModeGridAggregateItem>();
            cache = null;
        }
        public Dictionary<object, object> GetTotalSummary() { return Cache.GetTotalSummary(); }
        public List<ListSourceGroupInfo> GetGroupInfo(ListSourceGroupInfo parentGroup) { return Cache.GetGroupInfo(parentGroup); }
        public int GetRowIndexByKey(object key) { return Cache.GetRowIndexByKey(key); }
        public object GetRowKey(int index) { return Cache.GetRowKey(index); }

        public int Count { get { return Cache.Count; } }
        public object this[int index] { get { return Cache.GetRow(index); } set { throw new NotSupportedException(); } }
        public bool IsReadOnly { get { return true; } }
        public bool IsFixedSize { get { return true; } }
        public bool IsSynchronized { get { return false; } }
        public object SyncRoot { get { return this; } }
        public int Add(object value) { throw new NotSupportedException(); }
        public void Clear() { throw new NotSupportedException(); }
        public void Insert(int index, object value) { throw new NotSupportedException(); }
        public void Remove(object value) { throw new NotSupportedException(); }
        public void RemoveAt(int index) { throw new NotSupportedException(); }
        public bool Contains(object value) { return IndexOf(value) >= 0; }
        public int IndexOf(object value) { return value == null ? -1 : GetRowIndexByKey(classInfo.GetId(value)); }
        public void CopyTo(Array array, int index) {
            for(int i = 0; i < Count; i++) array.SetValue(this[i], index + i);
        }
        public IEnumerator GetEnumerator() {
            ArrayList rows = new ArrayList();
            for(int i = 0; i < Count; i++) rows.Add(this[i]);
            return rows.GetEnumerator();
        }
        PropertyDescriptorCollection ITypedList.GetItemProperties(PropertyDescriptor[] listAccessors) { return GetItemProperties(listAccessors); }
        string ITypedList.GetListName(PropertyDescriptor[] listAccessors) { return GetListName(listAccessors); }

        sealed class NamedDescriptor : PropertyDescriptor {
            public NamedDescriptor(string name) : base(name, null) { }
            public override Type ComponentType { get { return typeof(object); } }
            public override bool IsReadOnly { get { return true; } }
            public override Type PropertyType { get { return typeof(object); } }
            public override bool CanResetValue(object component) { return false; }
            public override object GetValue(object component) { throw new NotSupportedException(); }
            public override void ResetValue(object component) { }
            public override void SetValue(object component, object value) { throw new NotSupportedException(); }
            public override bool ShouldSerializeValue(object component) { return false; }
        }
    }

    /// <summary>Row keys in the source's order, and the rows as objects of the session.</summary>
    public class XpoServerModeGridObjectsCache : XpoServerModeGridCacheBase {
        IList keys;
        public XpoServerModeGridObjectsCache(XpoServerModeGridDataSourceBase source, ServerExceptionThrownEventHandler handler) : base(source, handler) { }
        IList Keys {
            get {
                if(keys == null) {
                    CriteriaOperatorCollection properties = new CriteriaOperatorCollection();
                    properties.Add(KeyExpression);
                    SortingCollection sorting = new SortingCollection();
                    for(int i = 0; i < GroupCount; i++) sorting.Add(new SortProperty(CriteriaOperator.ToString(SortInfo[i].Expression), SortInfo[i].Direction));
                    foreach(SortProperty property in GetGroupSorting()) sorting.Add(property);
                    try {
                        keys = Session.SelectData(ClassInfo, properties, Filter, false, 0, sorting);
                    } catch(Exception e) {
                        if(NeedRethrowException(e)) throw;
                        keys = new object[0];
                    }
                }
                return keys;
            }
        }
        public override object GetRowKey(int index) {
            return ((object[])Keys[index])[0];
        }
        public override object GetRow(int index) {
            return Session.GetObjectByKey(ClassInfo, GetRowKey(index));
        }
    }
}

namespace DevExpress.Xpo {
    /// <summary>Rows of values, one column per ViewProperty, read through Session.SelectData.</summary>
    public class XPView : IEnumerable {
        Session session;
        XPClassInfo classInfo;
        CriteriaOperator criteria;
        ViewPropertiesCollection properties;
        IList rows;
        public XPView(Session session, Type objType) {
            this.session = session;
            this.classInfo = session.GetClassInfo(objType);
            this.properties = new ViewPropertiesCollection(this);
        }
        public Session Session { get { return session; } }
        public XPClassInfo ObjectClassInfo { get { return classInfo; } }
        public ViewPropertiesCollection Properties { get { return properties; } }
        public CriteriaOperator Criteria {
            get { return criteria; }
            set { criteria = value; ClearProps(); }
        }
        public bool IsLoaded { get { return rows != null; } }
        internal void ClearProps() {
            rows = null;
        }
        /// <summary>
        /// Fetched columns give values, grouped columns group, and sorted columns sort. A reference
        /// column gives the object that its key names.
        /// </summary>
        public IList Rows {
            get {
                // In this stub each row is a Hashtable keyed by the property's Name and holds only
                // fetched columns, unlike XPO, where the rows of an XPView are ViewRecord objects.
                if(rows == null) {
                    CriteriaOperatorCollection columns = new CriteriaOperatorCollection();
                    CriteriaOperatorCollection groups = new CriteriaOperatorCollection();
                    SortingCollection sorting = new SortingCollection();
                    foreach(ViewProperty property in properties) {
                        columns.Add(property.Property);
                        if(property.Group) groups.Add(property.Property);
                        if(property.Sorting != SortDirection.None)
                            sorting.Add(new SortProperty(CriteriaOperator.ToString(property.Property), property.Sorting == SortDirection.Descending ? SortingDirection.Descending : SortingDirection.Ascending));
                    }
                    IList data = session.SelectData(classInfo, columns, criteria, groups, null, false, 0, sorting);
                    XPClassInfo[] references = new XPClassInfo[properties.Count];
                    for(int i = 0; i < properties.Count; i++) {
                        OperandProperty column = properties[i].Property as OperandProperty;
                        XPMemberInfo member = ReferenceEquals(column, null) ? null : classInfo.GetMember(column.PropertyName);
                        if(member != null) references[i] = member.ReferenceType;
                    }
                    ArrayList result = new ArrayList();
                    foreach(object[] row in data) {
                        Hashtable values = new Hashtable();
                        for(int i = 0; i < properties.Count; i++) {
                            if(!properties[i].Fetch) continue;
                            values[properties[i].Name] = references[i] != null && row[i] != null ? session.GetObjectByKey(references[i], row[i]) : row[i];
                        }
                        result.Add(values);
                    }
                    rows = result;
                }
                return rows;
            }
        }
        public int Count { get { return Rows.Count; } }
        public IEnumerator GetEnumerator() { return Rows.GetEnumerator(); }
    }
}
