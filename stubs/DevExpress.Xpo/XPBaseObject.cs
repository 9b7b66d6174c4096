// Stand-in for the persistent object base and its collections in the persistence layer
// (DevExpress.Xpo): new objects register with their session, changes are tracked, and an
// association collection loads through XPCollectionHelper.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using DevExpress.Data.Filtering;
using DevExpress.Xpo.DB;
using DevExpress.Xpo.Generators;
using DevExpress.Xpo.Helpers;
using DevExpress.Xpo.Metadata;
using DevExpress.Xpo.Metadata.Helpers;

namespace DevExpress.Xpo {
    public interface IXPSimpleObject {
        Session Session { get; }
        XPClassInfo ClassInfo { get; }
    }

    public class ObjectChangeEventArgs : EventArgs {
        string propertyName;
        public ObjectChangeEventArgs(string propertyName) {
            this.propertyName = propertyName;
        }
        public string PropertyName { get { return propertyName; } }
    }
    public delegate void ObjectChangeEventHandler(object sender, ObjectChangeEventArgs e);

    /// <summary>Values of service members, which have no field in the object.</summary>
    public class CustomPropertyStore {
        Hashtable values = new Hashtable();
        public object GetCustomPropertyValue(XPMemberInfo member) {
            return values[member.Name];
        }
        public void SetCustomPropertyValue(XPMemberInfo member, object value) {
            values[member.Name] = value;
        }
    }

    [NonPersistent]
    public class XPBaseObject : IXPSimpleObject {
        static ConditionalWeakTable<object, CustomPropertyStore> stores = new ConditionalWeakTable<object, CustomPropertyStore>();
        static ConditionalWeakTable<object, ChangedHandlers> handlers = new ConditionalWeakTable<object, ChangedHandlers>();
        class ChangedHandlers {
            public ObjectChangeEventHandler Handler;
        }
        Session session;
        XPClassInfo classInfo;
        Hashtable collections = new Hashtable();

        public XPBaseObject(Session session) : this(session, null) { }
        public XPBaseObject(Session session, XPClassInfo classInfo) {
            this.session = session == null ? Session.DefaultSession : session;
            this.classInfo = classInfo == null ? this.session.Dictionary.GetClassInfo(GetType()) : classInfo;
            if(!this.session.IsObjectsLoading) this.session.RegisterNewObject(this);
        }
        [NonPersistent]
        public Session Session { get { return session; } }
        [NonPersistent]
        public XPClassInfo ClassInfo { get { return classInfo; } }
        public static CustomPropertyStore GetCustomPropertyStore(object theObject) {
            return stores.GetOrCreateValue(theObject);
        }
        public static void AddChangedEventHandler(object theObject, ObjectChangeEventHandler handler) {
            ChangedHandlers list = handlers.GetOrCreateValue(theObject);
            list.Handler = (ObjectChangeEventHandler)Delegate.Combine(list.Handler, handler);
        }
        public static void RemoveChangedEventHandler(object theObject, ObjectChangeEventHandler handler) {
            ChangedHandlers list = handlers.GetOrCreateValue(theObject);
            list.Handler = (ObjectChangeEventHandler)Delegate.Remove(list.Handler, handler);
        }
        protected virtual void OnChanged(string propertyName) {
            OnChangedInternal(propertyName);
        }
        internal void OnChangedInternal(string propertyName) {
            if(session.IsObjectsLoading) return;
            session.MarkObjectChanged(this);
            ChangedHandlers list;
            if(handlers.TryGetValue(this, out list) && list.Handler != null) list.Handler(this, new ObjectChangeEventArgs(propertyName));
        }
        protected virtual void OnSaving() { }
        internal void RaiseSaving() {
            OnSaving();
        }
        public virtual void Save() {
            session.Save(this);
        }
        public virtual void Delete() {
            session.Delete(this);
        }
        public int BaseGetHashCode() {
            return base.GetHashCode();
        }
        protected XPCollection<T> GetCollection<T>(string propertyName) where T : class {
            XPCollection<T> result = (XPCollection<T>)collections[propertyName];
            if(result == null) {
                result = new XPCollection<T>(session, this, classInfo.GetMember(propertyName));
                collections[propertyName] = result;
            }
            return result;
        }
    }

    /// <summary>One-to-many: the elements whose reference member points at the owner.</summary>
    class XPOneToManyHelper : XPRefCollectionHelper {
        public XPOneToManyHelper(IObjectChange eventHandler, object ownerObject, XPMemberInfo refProperty) : base(eventHandler, ownerObject, refProperty) {
            fCriteria = new BinaryOperator(new OperandProperty(refProperty.GetAssociatedMember().Name), new OperandValue(ownerObject), BinaryOperatorType.Equal);
        }
        protected override ObjectsQuery LoadContent() {
            return new ObjectsQuery(InternalObjectClassInfo, Criteria, null, 0, new CollectionCriteriaPatcher(SelectDeleted, Session.TypesManager), false);
        }
        public override int Add(object newObject) {
            RefProperty.GetAssociatedMember().SetValue(newObject, OwnerObject);
            ((XPBaseObject)newObject).OnChangedInternal(RefProperty.GetAssociatedMember().Name);
            return base.Add(newObject);
        }
        public override void Remove(object theObject) {
            RefProperty.GetAssociatedMember().SetValue(theObject, null);
            ((XPBaseObject)theObject).OnChangedInternal(RefProperty.GetAssociatedMember().Name);
            base.Remove(theObject);
        }
    }

    /// <summary>Many-to-many: through the link objects of IntermediateClassInfo.</summary>
    class XPManyToManyHelper : XPRefCollectionHelper {
        IntermediateClassInfo linkClass;
        IntermediateObjectFieldInfo ownerField;
        IntermediateObjectFieldInfo elementField;
        public XPManyToManyHelper(IObjectChange eventHandler, object ownerObject, XPMemberInfo refProperty) : base(eventHandler, ownerObject, refProperty) {
            linkClass = (IntermediateClassInfo)refProperty.IntermediateClass;
            elementField = linkClass.GetFieldInfo(refProperty);
            ownerField = linkClass.GetFieldInfo(refProperty.GetAssociatedMember());
        }
        public override XPClassInfo InternalObjectClassInfo { get { return linkClass; } }
        protected override ObjectsQuery LoadContent() {
            return new ObjectsQuery(linkClass, new BinaryOperator(new OperandProperty(ownerField.Name), new OperandValue(OwnerObject), BinaryOperatorType.Equal), null, 0, null, false);
        }
        public override int InternalAddObject(object newObject) {
            IntermediateObject link = newObject as IntermediateObject;
            return base.InternalAddObject(link != null ? elementField.GetValue(link) : newObject);
        }
        public override int Add(object newObject) {
            IntermediateObject link = new IntermediateObject(Session, linkClass);
            ownerField.SetValue(link, OwnerObject);
            elementField.SetValue(link, newObject);
            return base.InternalAddObject(newObject);
        }
        public override void Remove(object theObject) {
            foreach(object link in Session.GetObjects(linkClass, new BinaryOperator(new OperandProperty(ownerField.Name), new OperandValue(OwnerObject), BinaryOperatorType.Equal), null, 0, false)) {
                if(ReferenceEquals(elementField.GetValue(link), theObject)) Session.Delete(link);
            }
            base.Remove(theObject);
        }
    }

    class XPPlainCollectionHelper : XPCollectionHelper {
        public XPPlainCollectionHelper(IObjectChange eventHandler) : base(eventHandler) { }
    }

    public abstract class XPBaseCollection : IList, ITypedList, IObjectChange {
        Session session;
        XPCollectionHelper helper;
        int loadedStamp = -1;
        IEnumerable originalCollection;
        protected XPBaseCollection() { }
        protected void Init(Session session, XPClassInfo classInfo, XPCollectionHelper helper) {
            this.session = session;
            this.helper = helper;
            helper.Session = session;
            helper.ObjInfo = classInfo;
        }
        public Session Session { get { return session; } }
        public XPClassInfo ObjectClassInfo { get { return helper.ObjInfo; } }
        internal XPCollectionHelper Helper { get { return helper; } }
        internal IEnumerable OriginalCollection { get { return originalCollection; } set { originalCollection = value; } }
        public CriteriaOperator Criteria {
            get { return helper.Criteria; }
            set { helper.SetCriteria(value); loadedStamp = -1; }
        }
        public SortingCollection Sorting {
            get { return helper.Sorting; }
            set { helper.Sorting = value; loadedStamp = -1; }
        }
        public int TopReturnedObjects {
            get { return helper.TopReturnedObjects; }
            set { helper.TopReturnedObjects = value; loadedStamp = -1; }
        }
        public bool SelectDeleted {
            get { return helper.SelectDeleted; }
            set { helper.SelectDeleted = value; loadedStamp = -1; }
        }
        public bool IsLoaded { get { return helper.Loaded && loadedStamp == session.ChangeStamp; } }
        /// <summary>Loads again whenever the session's objects changed since the last load.</summary>
        protected IList Objects {
            get {
                if(!IsLoaded) {
                    helper.Clear();
                    if(originalCollection != null) {
                        ArrayList fit = new ArrayList();
                        foreach(object theObject in originalCollection) {
                            if(session.Fit(theObject, helper.Criteria)) fit.Add(theObject);
                        }
                        helper.EndLoad(fit);
                    } else {
                        ObjectsQuery query = helper.BeginLoad(true);
                        if(query != null) helper.EndLoad(session.GetObjects(query));
                    }
                    if(helper.Sorting != null && helper.Sorting.Count > 0) {
                        ArrayList sorted = new ArrayList(helper.ObjList);
                        session.Sort(sorted, helper.ObjInfo, helper.Sorting);
                        helper.ObjList.Clear();
                        foreach(object theObject in sorted) helper.ObjList.Add(theObject);
                    }
                    loadedStamp = session.ChangeStamp;
                }
                return helper.ObjList;
            }
        }
        public void Reload() {
            loadedStamp = -1;
        }
        /// <summary>
        /// The argument is ignored. This stub only makes the next access reload, while BaseAdd in
        /// XPO puts the object into the collection.
        /// </summary>
        public void BaseAdd(object theObject) {
            Reload();
        }
        /// <summary>
        /// The argument is ignored here too. This stub only forces a reload, while BaseRemove in
        /// XPO takes the object out of the collection.
        /// </summary>
        public void BaseRemove(object theObject) {
            Reload();
        }
        void IObjectChange.OnObjectChanged(object sender, ObjectChangeEventArgs args) { }

        public int Count { get { return Objects.Count; } }
        public object this[int index] { get { return Objects[index]; } set { throw new NotSupportedException(); } }
        public int Add(object value) {
            IList objects = Objects;
            int result = helper.Add(value);
            loadedStamp = session.ChangeStamp;
            return result;
        }
        public void Remove(object value) {
            IList objects = Objects;
            helper.Remove(value);
            loadedStamp = session.ChangeStamp;
        }
        public bool Contains(object value) { return Objects.Contains(value); }
        public int IndexOf(object value) { return Objects.IndexOf(value); }
        public void Clear() { foreach(object theObject in new ArrayList(Objects)) Remove(theObject); }
        public void Insert(int index, object value) { Add(value); }
        public void RemoveAt(int index) { Remove(Objects[index]); }
        public bool IsFixedSize { get { return false; } }
        public bool IsReadOnly { get { return false; } }
        public bool IsSynchronized { get { return false; } }
        public object SyncRoot { get { return this; } }
        public void CopyTo(Array array, int index) { Objects.CopyTo(array, index); }
        public IEnumerator GetEnumerator() { return new ArrayList(Objects).GetEnumerator(); }

        public class ItemProperties : PropertyDescriptorCollection {
            object context;
            public ItemProperties(object context) : base(null) {
                this.context = context;
            }
            public object Context { get { return context; } }
            public virtual string GetDisplayableProperties() {
                return string.Empty;
            }
        }
        /// <summary>The displayable properties, ';'-separated, as member path descriptors.</summary>
        public static PropertyDescriptorCollection GetItemProperties(ItemProperties properties, PropertyDescriptor[] listAccessors) {
            if(properties.Count == 0) {
                IXPClassInfoAndSessionProvider provider = properties.Context as IXPClassInfoAndSessionProvider;
                if(provider != null) {
                    string displayable = properties.GetDisplayableProperties();
                    ArrayList names = new ArrayList();
                    if(displayable.Length > 0) names.AddRange(displayable.Split(';'));
                    else foreach(XPMemberInfo member in provider.ClassInfo.Members) if(member.IsPublic && member.IsPersistent) names.Add(member.Name);
                    foreach(string name in names) {
                        if(provider.ClassInfo.GetMember(name) != null && properties.Find(name, false) == null)
                            properties.Add(new XPMemberDescriptor(provider.Session, provider.ClassInfo, name));
                    }
                }
            }
            return properties;
        }
        public static string GetListName(PropertyDescriptor[] listAccessors) {
            return string.Empty;
        }
        PropertyDescriptorCollection ITypedList.GetItemProperties(PropertyDescriptor[] listAccessors) {
            return GetItemProperties(new ItemProperties(new CollectionProvider(this)), listAccessors);
        }
        string ITypedList.GetListName(PropertyDescriptor[] listAccessors) {
            return GetListName(listAccessors);
        }
        class CollectionProvider : IXPClassInfoAndSessionProvider {
            XPBaseCollection collection;
            public CollectionProvider(XPBaseCollection collection) {
                this.collection = collection;
            }
            public XPClassInfo ClassInfo { get { return collection.ObjectClassInfo; } }
            public Session Session { get { return collection.Session; } }
        }
    }

    /// <summary>What a binding list needs to describe its rows.</summary>
    public interface IXPClassInfoAndSessionProvider {
        XPClassInfo ClassInfo { get; }
        Session Session { get; }
    }

    public class XPCollection : XPBaseCollection {
        public XPCollection(Session session, XPClassInfo classInfo) : this(session, classInfo, null, null) { }
        public XPCollection(Session session, Type objType) : this(session, session.GetClassInfo(objType), null, null) { }
        public XPCollection(Session session, XPClassInfo classInfo, IEnumerable originalCollection, CriteriaOperator criteria) {
            Init(session, classInfo, new XPPlainCollectionHelper(this));
            Helper.SetCriteria(criteria);
            OriginalCollection = originalCollection;
        }
    }

    public class XPCollection<T> : XPBaseCollection, IList<T> where T : class {
        public XPCollection(Session session) : this(session, (CriteriaOperator)null) { }
        public XPCollection(Session session, CriteriaOperator criteria) {
            Init(session, session.GetClassInfo(typeof(T)), new XPPlainCollectionHelper(this));
            Helper.SetCriteria(criteria);
        }
        public XPCollection(Session session, object owner, XPMemberInfo collectionMember) {
            XPCollectionHelper helper;
            if(collectionMember.IsManyToMany) helper = new XPManyToManyHelper(this, owner, collectionMember);
            else helper = new XPOneToManyHelper(this, owner, collectionMember);
            Init(session, collectionMember.CollectionElementType, helper);
        }
        public new T this[int index] { get { return (T)Objects[index]; } set { throw new NotSupportedException(); } }
        public void Add(T item) { base.Add(item); }
        public bool Remove(T item) { bool found = Contains(item); base.Remove(item); return found; }
        public bool Contains(T item) { return base.Contains(item); }
        public int IndexOf(T item) { return base.IndexOf(item); }
        public void Insert(int index, T item) { base.Add(item); }
        public void CopyTo(T[] array, int index) { base.CopyTo(array, index); }
        public new IEnumerator<T> GetEnumerator() {
            List<T> items = new List<T>();
            foreach(object theObject in Objects) items.Add((T)theObject);
            return items.GetEnumerator();
        }
    }
}
