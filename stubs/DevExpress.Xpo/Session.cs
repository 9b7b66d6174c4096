// Stand-in for the session and unit of work of the persistence layer (DevExpress.Xpo). It keeps
// the new, changed and deleted objects, saves them through ProcessingSave, and loads objects from the
// data layer's rows through SessionCache, one object per key.
using System;
using System.Collections;
using System.ComponentModel;
using DevExpress.Data.Filtering;
using DevExpress.Data.Filtering.Helpers;
using DevExpress.Xpo.DB;
using DevExpress.Xpo.Generators;
using DevExpress.Xpo.Helpers;
using DevExpress.Xpo.Metadata;
using DevExpress.Xpo.Metadata.Helpers;

namespace DevExpress.Xpo {
    public enum LockingOption { None, Optimistic }
    public enum CacheBehavior { Weak, Strong }

    public class ObjectsQuery {
        XPClassInfo classInfo;
        CriteriaOperator criteria;
        SortingCollection sorting;
        int topSelectedRecords;
        CollectionCriteriaPatcher patcher;
        /// <summary>
        /// The force argument is ignored, so every query here reads the same way; in XPO, force
        /// makes the query reload objects from the data store instead of reusing loaded ones.
        /// </summary>
        public ObjectsQuery(XPClassInfo classInfo, CriteriaOperator criteria, SortingCollection sorting, int topSelectedRecords, CollectionCriteriaPatcher patcher, bool force) {
            this.classInfo = classInfo;
            this.criteria = criteria;
            this.sorting = sorting;
            this.topSelectedRecords = topSelectedRecords;
            this.patcher = patcher;
        }
        public XPClassInfo ClassInfo { get { return classInfo; } }
        public CriteriaOperator Criteria { get { return criteria; } }
        public SortingCollection Sorting { get { return sorting; } }
        public int TopSelectedRecords { get { return topSelectedRecords; } }
        public bool SelectDeleted { get { return patcher != null && patcher.SelectDeleted; } }
    }

    public class Session : Component {
        static Session defaultSession;
        internal XPDictionary dict;
        IDataLayer dataLayer;
        SessionCache cache;
        ArrayList objectsToSave = new ArrayList();
        SillyObjectDictionary newObjects = new SillyObjectDictionary();
        ArrayList objectsToDelete = new ArrayList();
        int loading;
        int changeStamp;

        public Session() { }
        public Session(IDataLayer dataLayer) {
            this.dataLayer = dataLayer;
        }
        public static Session DefaultSession {
            get {
                if(defaultSession == null) defaultSession = new DefaultSession(null);
                return defaultSession;
            }
        }
        public static XPDictionary CreateDesignTimeDictionary(ISite site) {
            return new ReflectionDictionary();
        }
        public virtual XPDictionary Dictionary {
            get {
                if(dict == null) dict = DataLayer.Dictionary;
                return dict;
            }
        }
        public IDataLayer DataLayer {
            get {
                // With no data layer given, this stub builds one over no file, while XPO's
                // parameterless Session falls back to XpoDefault.DataLayer or to a data store made
                // from XpoDefault.ConnectionString.
                if(dataLayer == null) dataLayer = new SimpleDataLayer(dict != null ? dict : new ReflectionDictionary(), null);
                return dataLayer;
            }
        }
        internal SessionCache Cache {
            get {
                if(cache == null) cache = new SessionCache(Dictionary, GetCacheBehavior());
                return cache;
            }
        }
        /// <summary>
        /// The locking option is fixed at Optimistic and has no setter, unlike XPO's Session, where
        /// LockingOption can be set, for example to None.
        /// </summary>
        public LockingOption LockingOption { get { return LockingOption.Optimistic; } }
        public object TypesManager { get { return Dictionary; } }
        public CacheBehavior GetCacheBehavior() {
            return CacheBehavior.Strong;
        }
        /// <summary>Rises whenever the set of objects or their stored state may have changed.</summary>
        public int ChangeStamp { get { return changeStamp; } }
        public bool IsObjectsLoading { get { return loading > 0; } }
        public XPClassInfo GetClassInfo(object theObject) {
            return Dictionary.GetClassInfo(theObject);
        }
        public XPClassInfo GetClassInfo(Type classType) {
            return Dictionary.GetClassInfo(classType);
        }
        public object GetObjectType(IXPSimpleObject theObject) {
            return new XPObjectType(theObject.ClassInfo.FullName, theObject.ClassInfo.AssemblyName);
        }

        #region tracking
        /// <summary>Objects are tracked by reference, whatever their own Equals says.</summary>
        static bool ContainsObject(IList list, object theObject) {
            foreach(object item in list) {
                if(ReferenceEquals(item, theObject)) return true;
            }
            return false;
        }
        static void RemoveObject(IList list, object theObject) {
            for(int i = list.Count - 1; i >= 0; i--) {
                if(ReferenceEquals(list[i], theObject)) list.RemoveAt(i);
            }
        }
        internal void RegisterNewObject(object theObject) {
            newObjects[theObject] = theObject;
            objectsToSave.Add(theObject);
            changeStamp++;
        }
        internal void MarkObjectChanged(object theObject) {
            changeStamp++;
            if(IsObjectsLoading || ContainsObject(objectsToSave, theObject) || !TracksChanges) return;
            objectsToSave.Add(theObject);
        }
        protected virtual bool TracksChanges { get { return false; } }
        public bool IsNewObject(object theObject) {
            return newObjects.ContainsKey(theObject);
        }
        public bool IsObjectToDelete(object theObject) {
            return ContainsObject(objectsToDelete, theObject);
        }
        public bool IsObjectToSave(object theObject) {
            return ContainsObject(objectsToSave, theObject);
        }
        public IEnumerable GetObjectsToSave() {
            return new ArrayList(objectsToSave);
        }
        public ICollection GetObjectsToDelete() {
            return new ArrayList(objectsToDelete);
        }
        public void CheckDuplicateObjectInCache(object theObject) {
            XPClassInfo ci = GetClassInfo(theObject);
            object cached = Cache.GetLoadedObjectByKey(ci, ci.GetId(theObject));
            if(cached != null && !ReferenceEquals(cached, theObject))
                throw new InvalidOperationException("Another object with the key " + ci.GetId(theObject) + " is already loaded in the session.");
        }
        public void RegisterInsertedObject(object theObject) {
            newObjects.Remove(theObject);
            ((ObjectCache)Cache.loadedObjects).Add(GetClassInfo(theObject), theObject);
        }
        public void SetKeyValue(object theObject, object key) {
            GetClassInfo(theObject).KeyProperty.SetValue(theObject, key);
        }
        public void UpdateSchema(XPClassInfo[] classes) {
            DataLayer.UpdateSchema(classes);
        }
        public MemberInfoCollection GetPropertiesListForUpdateInsert(object theObject, bool isUpdate) {
            XPClassInfo ci = GetClassInfo(theObject);
            MemberInfoCollection result = new MemberInfoCollection(ci);
            foreach(XPMemberInfo member in ci.PersistentProperties) {
                if(isUpdate && member.IsKey) continue;
                result.Add(member);
            }
            return result;
        }
        #endregion

        #region saving
        public virtual void Save(object theObject) {
            if(!ContainsObject(objectsToSave, theObject)) objectsToSave.Add(theObject);
            if(!TracksChanges) Flush();
        }
        public virtual void Delete(object theObject) {
            XPClassInfo ci = GetClassInfo(theObject);
            changeStamp++;
            if(IsNewObject(theObject)) {
                newObjects.Remove(theObject);
                RemoveObject(objectsToSave, theObject);
            } else if(ci.IsGCRecordObject) {
                ci.GetMember(GCRecordField.StaticName).SetValue(theObject, new Random().Next(1, int.MaxValue));
                if(!ContainsObject(objectsToSave, theObject)) objectsToSave.Add(theObject);
            } else if(!ContainsObject(objectsToDelete, theObject)) {
                objectsToDelete.Add(theObject);
            }
            if(!TracksChanges) Flush();
        }
        /// <summary>
        /// Writes every pending object: OnSaving, then ProcessingSave (inserts ordered by
        /// SaveOrderer, updates with the lock check), the deletes, and ProcessResults.
        /// </summary>
        protected void Flush() {
            foreach(object theObject in new ArrayList(objectsToSave)) {
                XPBaseObject baseObject = theObject as XPBaseObject;
                if(baseObject != null && !IsObjectToDelete(theObject)) baseObject.RaiseSaving();
            }
            BatchWideDataHolder batchWideData = new BatchWideDataHolder();
            ProcessingSave processing = new ProcessingSave(this, batchWideData);
            ArrayList statements = processing.Process();
            foreach(object theObject in objectsToDelete) {
                XPClassInfo ci = GetClassInfo(theObject);
                statements.Add(new DeleteStatement(ci, ci.GetId(theObject)));
                batchWideData.RegisterDeletedObject(theObject);
            }
            ModificationResult result = DataLayer.ModifyData((ModificationStatement[])statements.ToArray(typeof(ModificationStatement)));
            processing.ProcessResults(result);
            objectsToSave.Clear();
            objectsToDelete.Clear();
            changeStamp++;
        }
        public virtual void DropChanges() {
            foreach(object theObject in newObjects.Keys) {
                Cache.loadedObjects.Remove(theObject);
            }
            newObjects.Clear();
            objectsToSave.Clear();
            objectsToDelete.Clear();
            Cache.Clear();
            changeStamp++;
        }
        #endregion

        #region loading
        sealed class ObjectDescriptor : EvaluatorContextDescriptorDefault {
            Session session;
            public ObjectDescriptor(Session session) {
                this.session = session;
            }
            public override object GetPropertyValue(object source, EvaluatorProperty propertyPath) {
                object current = source;
                foreach(string part in propertyPath.PropertyPath.Split('.')) {
                    if(current == null) return null;
                    if(part == "This") continue;
                    XPClassInfo ci = session.Dictionary.QueryClassInfo(current.GetType());
                    if(current is IXPSimpleObject) ci = ((IXPSimpleObject)current).ClassInfo;
                    XPMemberInfo member = ci == null ? null : ci.FindMember(part);
                    current = member != null ? member.GetValue(current) : GetMemberValue(current, part);
                }
                return current;
            }
        }
        public bool Fit(object theObject, CriteriaOperator criteria) {
            return new ExpressionEvaluatorCore(false).Fit(new EvaluatorContext(new ObjectDescriptor(this), theObject), criteria);
        }
        public object Evaluate(object theObject, CriteriaOperator expression) {
            return new ExpressionEvaluatorCore(false).Evaluate(new EvaluatorContext(new ObjectDescriptor(this), theObject), expression);
        }
        /// <summary>The class infos of the data layer's tables whose objects are of the given class.</summary>
        ArrayList GetStoredClasses(XPClassInfo classInfo) {
            ArrayList result = new ArrayList();
            foreach(string[] entry in DataLayer.GetStoredClasses()) {
                XPClassInfo stored = Dictionary.QueryClassInfo(entry[2], entry[1]);
                if(stored != null && stored.IsAssignableTo(classInfo) && stored.TableName == entry[0]) result.Add(stored);
            }
            return result;
        }
        object Load(XPClassInfo ci, IDictionary row) {
            XPMemberInfo key = ci.KeyProperty;
            object keyValue = row[key.MappingField];
            object theObject = Cache.GetLoadedObjectByKey(ci, keyValue);
            if(theObject != null) return theObject;
            loading++;
            try {
                theObject = ci.CreateObjectInstance(this, ci);
                key.SetValue(theObject, keyValue);
                ((ObjectCache)Cache.loadedObjects).Add(ci, theObject);
                foreach(XPMemberInfo member in ci.PersistentProperties) {
                    if(member.IsKey || !row.Contains(member.MappingField)) continue;
                    object value = row[member.MappingField];
                    if(member.ReferenceType != null) {
                        value = value == null ? null : GetObjectByKey(member.ReferenceType, value);
                    } else if(value != null && member.MemberType.IsEnum) {
                        value = Enum.ToObject(member.MemberType, value);
                    }
                    member.SetValue(theObject, value);
                }
            } finally {
                loading--;
            }
            return theObject;
        }
        public object GetObjectByKey(XPClassInfo classInfo, object id) {
            object cached = Cache.GetLoadedObjectByKey(classInfo, id);
            if(cached != null) return cached;
            foreach(XPClassInfo stored in GetStoredClasses(classInfo)) {
                IDictionary row = DataLayer.SelectRow(stored.TableName, stored.KeyProperty.MappingField, id);
                if(row != null) return Load(stored, row);
            }
            return null;
        }
        public object GetObjectByKey(Type classType, object id) {
            return GetObjectByKey(GetClassInfo(classType), id);
        }
        public T GetObjectByKey<T>(object id) {
            return (T)GetObjectByKey(typeof(T), id);
        }
        /// <summary>
        /// Stored objects and this session's new and changed ones, minus deleted ones, that fit the
        /// criteria; sorted with XPCollectionCompare and cut to the top count.
        /// </summary>
        public ICollection GetObjects(XPClassInfo classInfo, CriteriaOperator criteria, SortingCollection sorting, int topSelectedRecords, bool selectDeleted) {
            ArrayList candidates = new ArrayList();
            Hashtable seen = new SillyObjectDictionary();
            foreach(XPClassInfo stored in GetStoredClasses(classInfo)) {
                foreach(IDictionary row in DataLayer.SelectRows(stored.TableName)) {
                    object theObject = Load(stored, row);
                    if(!seen.ContainsKey(theObject)) {
                        seen[theObject] = theObject;
                        candidates.Add(theObject);
                    }
                }
            }
            foreach(object theObject in objectsToSave) {
                if(!seen.ContainsKey(theObject) && GetClassInfo(theObject).IsAssignableTo(classInfo)) {
                    seen[theObject] = theObject;
                    candidates.Add(theObject);
                }
            }
            ArrayList result = new ArrayList();
            foreach(object theObject in candidates) {
                if(IsObjectToDelete(theObject)) continue;
                GCRecordField gcRecord = GetClassInfo(theObject).GetMember(GCRecordField.StaticName) as GCRecordField;
                if(!selectDeleted && gcRecord != null && gcRecord.GetValue(theObject) != null) continue;
                if(Fit(theObject, criteria)) result.Add(theObject);
            }
            Sort(result, classInfo, sorting);
            if(topSelectedRecords > 0 && result.Count > topSelectedRecords) result.RemoveRange(topSelectedRecords, result.Count - topSelectedRecords);
            return result;
        }
        public ICollection GetObjects(ObjectsQuery query) {
            return GetObjects(query.ClassInfo, query.Criteria, query.Sorting, query.TopSelectedRecords, query.SelectDeleted);
        }
        public void Sort(ArrayList objects, XPClassInfo classInfo, SortingCollection sorting) {
            if(sorting == null || sorting.Count == 0) return;
            PropertyDescriptorCollection properties = new PropertyDescriptorCollection(null);
            foreach(SortProperty property in sorting) {
                if(properties.Find(property.PropertyName, false) == null && classInfo.GetMember(property.PropertyName) != null)
                    properties.Add(new XPMemberDescriptor(this, classInfo, property.PropertyName));
            }
            objects.Sort(XPCollectionCompare.CreateComparer(sorting, false, properties));
        }
        public IList SelectData(XPClassInfo classInfo, CriteriaOperatorCollection properties, CriteriaOperator criteria, bool selectDeleted, int topSelectedRecords, SortingCollection sorting) {
            return SelectData(classInfo, properties, criteria, null, null, selectDeleted, topSelectedRecords, sorting);
        }
        sealed class GroupDescriptor : EvaluatorContextDescriptor {
            ObjectDescriptor objects;
            public GroupDescriptor(Session session) {
                objects = new ObjectDescriptor(session);
            }
            public override object GetPropertyValue(object source, EvaluatorProperty propertyPath) {
                IList group = (IList)source;
                return group.Count == 0 ? null : objects.GetPropertyValue(group[0], propertyPath);
            }
            public override EvaluatorContext GetNestedContext(object source, string propertyPath) {
                IList group = (IList)source;
                return group.Count == 0 ? null : objects.GetNestedContext(group[0], propertyPath);
            }
            public override IEnumerable GetCollectionContexts(object source, string collectionName) {
                IList group = (IList)source;
                if(collectionName == null || collectionName.Length == 0) return new CollectionContexts(objects, group);
                return group.Count == 0 ? null : objects.GetCollectionContexts(group[0], collectionName);
            }
        }
        /// <summary>A persistent object as its key, as the data layer stores a reference; other values as they are.</summary>
        object ToKey(object value) {
            XPClassInfo ci = value == null ? null : Dictionary.QueryClassInfo(value.GetType());
            return ci == null ? value : ci.GetId(value);
        }
        static bool HasTopLevelAggregate(CriteriaOperatorCollection properties) {
            foreach(CriteriaOperator property in properties) {
                AggregateOperand aggregate = property as AggregateOperand;
                if(!ReferenceEquals(aggregate, null) && aggregate.IsTopLevel) return true;
            }
            return false;
        }
        /// <summary>
        /// One row of values per object, or per group of objects with equal group values, in which
        /// top-level aggregates run over the group. Sort names are criteria text such as "[Name]".
        /// References group, sort and come back as their keys.
        /// </summary>
        public IList SelectData(XPClassInfo classInfo, CriteriaOperatorCollection properties, CriteriaOperator criteria, CriteriaOperatorCollection groupProperties, CriteriaOperator groupCriteria, bool selectDeleted, int topSelectedRecords, SortingCollection sorting) {
            ICollection objects = GetObjects(classInfo, criteria, null, 0, selectDeleted);
            ArrayList groups = new ArrayList();
            bool grouped = groupProperties != null && groupProperties.Count > 0;
            if(grouped) {
                Hashtable byValues = new Hashtable();
                foreach(object theObject in objects) {
                    System.Text.StringBuilder key = new System.Text.StringBuilder();
                    foreach(CriteriaOperator property in groupProperties) key.Append(Convert.ToString(ToKey(Evaluate(theObject, property)), System.Globalization.CultureInfo.InvariantCulture)).Append('\u0001');
                    ArrayList group = (ArrayList)byValues[key.ToString()];
                    if(group == null) {
                        group = new ArrayList();
                        byValues[key.ToString()] = group;
                        groups.Add(group);
                    }
                    group.Add(theObject);
                }
            } else if(HasTopLevelAggregate(properties)) {
                groups.Add(new ArrayList(objects));
            } else {
                foreach(object theObject in objects) groups.Add(new ArrayList(new object[] { theObject }));
            }
            ExpressionEvaluatorCore evaluator = new ExpressionEvaluatorCore(false);
            GroupDescriptor descriptor = new GroupDescriptor(this);
            ArrayList kept = new ArrayList();
            foreach(ArrayList group in groups) {
                if(evaluator.Fit(new EvaluatorContext(descriptor, group), groupCriteria)) kept.Add(group);
            }
            if(sorting != null && sorting.Count > 0) kept.Sort(new GroupComparer(this, evaluator, descriptor, sorting));
            ArrayList result = new ArrayList();
            foreach(ArrayList group in kept) {
                object[] row = new object[properties.Count];
                for(int i = 0; i < properties.Count; i++) row[i] = ToKey(evaluator.Evaluate(new EvaluatorContext(descriptor, group), properties[i]));
                result.Add(row);
                if(topSelectedRecords > 0 && result.Count == topSelectedRecords) break;
            }
            return result;
        }
        sealed class GroupComparer : IComparer {
            Session session;
            ExpressionEvaluatorCore evaluator;
            EvaluatorContextDescriptor descriptor;
            ArrayList expressions = new ArrayList();
            ArrayList descending = new ArrayList();
            public GroupComparer(Session session, ExpressionEvaluatorCore evaluator, EvaluatorContextDescriptor descriptor, SortingCollection sorting) {
                this.session = session;
                this.evaluator = evaluator;
                this.descriptor = descriptor;
                foreach(SortProperty property in sorting) {
                    string name = property.PropertyName;
                    expressions.Add(name.IndexOfAny(new char[] { '[', '(', ' ' }) >= 0 ? CriteriaOperator.Parse(name) : new OperandProperty(name));
                    descending.Add(property.Direction == SortingDirection.Descending);
                }
            }
            public int Compare(object x, object y) {
                for(int i = 0; i < expressions.Count; i++) {
                    object a = session.ToKey(evaluator.Evaluate(new EvaluatorContext(descriptor, x), (CriteriaOperator)expressions[i]));
                    object b = session.ToKey(evaluator.Evaluate(new EvaluatorContext(descriptor, y), (CriteriaOperator)expressions[i]));
                    int result = a == null ? (b == null ? 0 : -1) : (b == null ? 1 : ExpressionEvaluatorCore.Compare(a, b, false));
                    if(result != 0) return (bool)descending[i] ? -result : result;
                }
                return 0;
            }
        }
        /// <summary>
        /// This search also looks at this session's unsaved new and changed objects, because
        /// GetObjects adds them. XPO's FindObject by default searches only the stored data, and it
        /// sees uncommitted changes only when asked to evaluate in the transaction.
        /// </summary>
        public T FindObject<T>(CriteriaOperator criteria) {
            foreach(object theObject in GetObjects(GetClassInfo(typeof(T)), criteria, null, 1, false)) {
                return (T)theObject;
            }
            return default(T);
        }
        #endregion
    }

    public class UnitOfWork : Session {
        public UnitOfWork() { }
        public UnitOfWork(IDataLayer dataLayer) : base(dataLayer) { }
        protected override bool TracksChanges { get { return true; } }
        public void CommitChanges() {
            Flush();
        }
        public void RollbackTransaction() {
            DropChanges();
        }
    }

    /// <summary>A member path of a class as a property, for sorting and binding.</summary>
    public class XPMemberDescriptor : PropertyDescriptor {
        Session session;
        XPClassInfo classInfo;
        XPMemberInfo member;
        public XPMemberDescriptor(Session session, XPClassInfo classInfo, string path) : base(path, null) {
            this.session = session;
            this.classInfo = classInfo;
            this.member = classInfo.GetMember(path);
        }
        public XPMemberInfo Member { get { return member; } }
        public override Type ComponentType { get { return classInfo.ClassType; } }
        public override bool IsReadOnly { get { return member.IsReadOnly || Name.IndexOf('.') >= 0; } }
        public override Type PropertyType { get { return member.MemberType; } }
        public override bool CanResetValue(object component) { return false; }
        public override void ResetValue(object component) { }
        public override bool ShouldSerializeValue(object component) { return false; }
        public override object GetValue(object component) {
            return session.Evaluate(component, new OperandProperty(Name));
        }
        public override void SetValue(object component, object value) {
            member.SetValue(component, value);
            XPBaseObject baseObject = component as XPBaseObject;
            if(baseObject != null) baseObject.OnChangedInternal(Name);
        }
    }

    public class XPObjectType {
        string typeName;
        string assemblyName;
        public XPObjectType(string typeName, string assemblyName) {
            this.typeName = typeName;
            this.assemblyName = assemblyName;
        }
        public string TypeName { get { return typeName; } }
        public string AssemblyName { get { return assemblyName; } }
    }

    public static class XpoDefault {
        static bool useFastAccessors = false;
        public static bool UseFastAccessors { get { return useFastAccessors; } set { useFastAccessors = value; } }
        public static Guid NewGuid() {
            return Guid.NewGuid();
        }
        /// <summary>A data layer over the XML file named by "Data Source=..." in the connection string.</summary>
        public static IDataLayer GetDataLayer(string connectionString) {
            string fileName = null;
            foreach(string part in connectionString.Split(';')) {
                int equals = part.IndexOf('=');
                if(equals > 0 && part.Substring(0, equals).Trim().ToLowerInvariant() == "data source") fileName = part.Substring(equals + 1).Trim();
            }
            return new SimpleDataLayer(new ReflectionDictionary(), fileName == null || fileName.Length == 0 ? null : fileName);
        }
    }

    internal static class Res {
        public static string GetString(string name, params object[] args) {
            string format;
            switch(name) {
                case "PersistentAliasExpander_NonPersistentCriteria": format = "Can't evaluate the '{0}' criteria on the server: '{1}' is not persistent."; break;
                case "MetaData_IncorrectPath": format = "Incorrect path '{1}' for '{0}'."; break;
                case "Generator_OneOfBinaryOperatorsOperandsIsNull": format = "One of the binary operator's operands is null."; break;
                case "MetaData_PropertyMissingReferenceType": format = "The associated member referring to {0} is missing."; break;
                case "Metadata_CantPersistGenericType": format = "The generic type {0} can't be persistent."; break;
                default: format = name; break;
            }
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, format, args);
        }
    }
}

namespace DevExpress.Xpo.Exceptions {
    using DevExpress.Xpo.Metadata;

    public class RequiredAttributeMissingException : Exception {
        public RequiredAttributeMissingException(string memberName, string attributeName) : base("The required attribute " + attributeName + " is missing on " + memberName + ".") { }
    }
    public class PropertyTypeMismatchException : Exception {
        public PropertyTypeMismatchException(string associationName, XPMemberInfo member, XPMemberInfo partner, XPClassInfo partnerType)
            : base("The association '" + associationName + "': " + partner.Name + " refers to " + partnerType + ", not to the owner of " + member.Name + ".") { }
    }
    public class PropertyMissingException : Exception {
        public PropertyMissingException(string className, string message) : base(className + ": " + message) { }
    }
    public class AssociationElementTypeMissingException : Exception {
        public AssociationElementTypeMissingException(string memberName) : base("The element type of the association collection " + memberName + " is unknown.") { }
    }
    public class SessionCtorAbsentException : Exception {
        public SessionCtorAbsentException(XPClassInfo classInfo) : base("The class " + classInfo + " has no constructor that takes a session.") { }
    }
    public class SessionMixingException : Exception {
        public SessionMixingException(Session session, IXPSimpleObject theObject) : base("The object " + theObject + " belongs to another session.") { }
    }
    public class KeysAutogenerationNonSupportedTypeException : Exception {
        public KeysAutogenerationNonSupportedTypeException(string className) : base("Keys of " + className + " can't be generated.") { }
    }
    public class LockingException : Exception {
        public LockingException() : base("The object was changed by another user since it was read.") { }
    }
}
