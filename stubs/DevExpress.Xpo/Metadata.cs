// Stand-in for the metadata base of the persistence layer (DevExpress.Xpo.Metadata): class infos,
// the dictionary that makes them on first use, and the member path collection. The members
// themselves come from DevExpress.Xpo/src (XPMemberInfo, ReflectionClassInfo, service fields).
using System;
using System.Collections;
using System.Reflection;
using DevExpress.Xpo.Metadata.Helpers;

namespace DevExpress.Xpo.Metadata {
    /// <summary>
    /// Holds class metadata. FindMember searches a class's own members and then each base class in
    /// turn. Members is built on first use from the base class's members followed by the class's
    /// own members, and DropCache clears it so it is rebuilt on the next read. GetMember also
    /// follows a dotted path through reference or collection element types, as MemberInfoCollection
    /// does when it splits a path. XPDictionary looks up class infos by type or by name. It creates
    /// one through CreateClassInfo when a class type implements IXPSimpleObject or carries
    /// PersistentAttribute.
    /// </summary>
    public abstract class XPClassInfo : XPTypeInfo {
        XPDictionary dictionary;
        ArrayList members;
        protected XPClassInfo(XPDictionary dictionary) {
            this.dictionary = dictionary;
        }
        public XPDictionary Dictionary { get { return dictionary; } }
        public abstract XPClassInfo BaseClass { get; }
        public abstract ICollection OwnMembers { get; }
        public abstract string FullName { get; }
        public abstract string AssemblyName { get; }
        public abstract Type ClassType { get; }
        protected internal abstract object CreateObjectInstance(Session session, XPClassInfo instantiationClassInfo);
        public object CreateNewObject(Session session) {
            return CreateObjectInstance(session, this);
        }
        protected virtual string GetDefaultTableName() {
            return FullName;
        }
        protected override void DropCache() {
            members = null;
            base.DropCache();
        }
        /// <summary>
        /// In this stub, AddMember only drops the cached Members and does not store the member,
        /// unlike XPO, where it adds the member to the class. Owner.AddMember in the intermediate
        /// field infos therefore does not change OwnMembers here.
        /// </summary>
        public virtual void AddMember(XPMemberInfo newMember) {
            DropCache();
        }
        protected internal virtual XPMemberInfo GetOwnMember(string memberName) {
            foreach(XPMemberInfo member in OwnMembers) {
                if(member.Name == memberName) return member;
            }
            return null;
        }
        public XPMemberInfo FindMember(string memberName) {
            XPMemberInfo member = GetOwnMember(memberName);
            if(member == null && BaseClass != null) member = BaseClass.FindMember(memberName);
            return member;
        }
        public XPMemberInfo GetMember(string memberName) {
            XPMemberInfo member = FindMember(memberName);
            int dot = memberName.IndexOf('.');
            if(member != null || dot < 0) return member;
            XPMemberInfo first = FindMember(memberName.Substring(0, dot));
            if(first == null) return null;
            XPClassInfo next = first.IsCollection ? first.CollectionElementType : first.ReferenceType;
            return next == null ? null : next.GetMember(memberName.Substring(dot + 1));
        }
        public ICollection Members {
            get {
                if(members == null) {
                    ArrayList result = new ArrayList();
                    if(BaseClass != null) result.AddRange(BaseClass.Members);
                    result.AddRange(OwnMembers);
                    members = result;
                }
                return members;
            }
        }
        public XPMemberInfo KeyProperty {
            get {
                foreach(XPMemberInfo member in Members) {
                    if(member.IsKey) return member;
                }
                return null;
            }
        }
        public XPMemberInfo OptimisticLockField {
            get {
                foreach(XPMemberInfo member in Members) {
                    if(member is OptimisticLockField) return member;
                }
                return null;
            }
        }
        public bool IsGCRecordObject {
            get {
                foreach(XPMemberInfo member in Members) {
                    if(member is GCRecordField) return true;
                }
                return false;
            }
        }
        public string TableName {
            get {
                PersistentAttribute attribute = (PersistentAttribute)FindAttributeInfo(typeof(PersistentAttribute));
                if(attribute != null && attribute.MapTo != null && attribute.MapTo.Length > 0) return attribute.MapTo;
                return GetDefaultTableName();
            }
        }
        public IEnumerable PersistentProperties { get { return new PersistentMemberEnumerator(Members); } }
        public IEnumerable ObjectProperties { get { return new ObjectMemberEnumerator(Members); } }
        public IEnumerable CollectionProperties { get { return new CollectionMemberEnumerator(Members); } }
        public bool IsAssignableTo(XPClassInfo other) {
            for(XPClassInfo current = this; current != null; current = current.BaseClass) {
                if(ReferenceEquals(current, other)) return true;
            }
            return false;
        }
        public object GetId(object theObject) {
            return KeyProperty.GetValue(theObject);
        }
        public void CheckAbstractReference() {
            if(!IsPersistent || KeyProperty == null)
                throw new InvalidOperationException("The class " + FullName + " is not persistent or has no key.");
        }
        public void CheckMembers() {
            if(IsPersistent && KeyProperty == null)
                throw new InvalidOperationException("The persistent class " + FullName + " has no key property.");
        }
        public void InitServiceMembers() {
            OptimisticLockingAttribute locking = (OptimisticLockingAttribute)FindAttributeInfo(typeof(OptimisticLockingAttribute));
            if(locking != null && locking.Enabled && (BaseClass == null || BaseClass.OptimisticLockField == null))
                new OptimisticLockField(this, "OptimisticLockField");
            DeferredDeletionAttribute deletion = (DeferredDeletionAttribute)FindAttributeInfo(typeof(DeferredDeletionAttribute));
            if(deletion != null && deletion.Enabled && (BaseClass == null || !BaseClass.IsGCRecordObject))
                new GCRecordField(this);
        }
        public override string ToString() {
            return FullName;
        }
    }

    public abstract class XPDataTableClassInfo : XPClassInfo {
        protected XPDataTableClassInfo(XPDictionary dictionary) : base(dictionary) { }
    }

    public class ValueConverter {
        Type storageType;
        public ValueConverter(Type storageType) {
            this.storageType = storageType;
        }
        public Type StorageType { get { return storageType; } }
    }

    public abstract class XPDictionary {
        Hashtable byType = new Hashtable();
        Hashtable byName = new Hashtable();
        ArrayList classes = new ArrayList();
        public ICollection Classes { get { return classes; } }
        protected abstract XPClassInfo CreateClassInfo(Type classType);
        public bool CanGetClassInfoByType(Type type) {
            if(type == null || !type.IsClass) return false;
            return typeof(IXPSimpleObject).IsAssignableFrom(type) || type.IsDefined(typeof(PersistentAttribute), true);
        }
        public XPClassInfo QueryClassInfo(Type classType) {
            if(classType == null) return null;
            XPClassInfo result = (XPClassInfo)byType[classType];
            if(result == null && CanGetClassInfoByType(classType)) result = CreateClassInfo(classType);
            return result;
        }
        public XPClassInfo GetClassInfo(Type classType) {
            XPClassInfo result = QueryClassInfo(classType);
            if(result == null) throw new ArgumentException("The type " + classType + " is not a persistent class.");
            return result;
        }
        public XPClassInfo GetClassInfo(object theObject) {
            Type type = theObject as Type;
            if(type != null) return GetClassInfo(type);
            IXPSimpleObject simple = theObject as IXPSimpleObject;
            if(simple != null && simple.ClassInfo != null) return simple.ClassInfo;
            return GetClassInfo(theObject.GetType());
        }
        public XPClassInfo QueryClassInfo(string assemblyName, string className) {
            XPClassInfo result = (XPClassInfo)byName[className];
            if(result != null) return result;
            foreach(Assembly assembly in AppDomain.CurrentDomain.GetAssemblies()) {
                if(assemblyName != null && assemblyName.Length > 0 && assembly.GetName().Name != assemblyName) continue;
                Type type = assembly.GetType(className, false);
                if(type != null) return QueryClassInfo(type);
            }
            return null;
        }
        public XPClassInfo GetClassInfo(string assemblyName, string className) {
            XPClassInfo result = QueryClassInfo(assemblyName, className);
            if(result == null) throw new ArgumentException("The class " + className + " is not found.");
            return result;
        }
        public void AddClassInfo(XPClassInfo classInfo) {
            if(classInfo.ClassType != null) byType[classInfo.ClassType] = classInfo;
            byName[classInfo.FullName] = classInfo;
            classes.Add(classInfo);
        }
        public ValueConverter GetConverter(Type type) {
            return null;
        }
    }

    public class ReflectionDictionary : XPDictionary {
        protected override XPClassInfo CreateClassInfo(Type classType) {
            return new ReflectionClassInfo(classType, this);
        }
        public static string GetFullName(Type type) {
            return type.FullName;
        }
    }
}

namespace DevExpress.Xpo.Metadata.Helpers {
    public class MemberInfoCollection : CollectionBase {
        XPClassInfo classInfo;
        public MemberInfoCollection(XPClassInfo classInfo) {
            this.classInfo = classInfo;
        }
        public MemberInfoCollection(XPClassInfo classInfo, string path) : this(classInfo, path, true) { }
        public MemberInfoCollection(XPClassInfo classInfo, string path, bool throwOnMissing) : this(classInfo) {
            XPClassInfo current = classInfo;
            foreach(string part in path.Split('.')) {
                XPMemberInfo member = current == null ? null : current.FindMember(part);
                if(member == null)
                    throw new ArgumentException(Res.GetString("MetaData_IncorrectPath", classInfo.FullName, path));
                Add(member);
                current = member.IsCollection ? member.CollectionElementType : member.ReferenceType;
            }
        }
        public XPClassInfo ClassInfo { get { return classInfo; } }
        public void Add(XPMemberInfo member) {
            List.Add(member);
        }
        public XPMemberInfo this[int index] { get { return (XPMemberInfo)List[index]; } }
    }

    public sealed class IntermediateObjectFieldInfo : XPMemberInfo {
        internal XPMemberInfo refProperty;
        bool isLeft;
        public IntermediateObjectFieldInfo(XPMemberInfo refProperty, XPClassInfo owner, bool isLeft) : base(owner, false) {
            this.refProperty = refProperty;
            this.isLeft = isLeft;
            Owner.AddMember(this);
        }
        public override bool IsPublic { get { return true; } }
        public override Type MemberType { get { return refProperty.CollectionElementType.ClassType; } }
        public override string Name { get { return refProperty.Name; } }
        protected override bool CanPersist { get { return true; } }
        public override object GetValue(object theObject) {
            IntermediateObject link = (IntermediateObject)theObject;
            return isLeft ? link.LeftIntermediateObjectField : link.RightIntermediateObjectField;
        }
        public override void SetValue(object theObject, object theValue) {
            IntermediateObject link = (IntermediateObject)theObject;
            if(isLeft) link.LeftIntermediateObjectField = theValue;
            else link.RightIntermediateObjectField = theValue;
        }
    }

    public class IntermediateObjectKeyFieldInfo : XPMemberInfo {
        Type keyType;
        public IntermediateObjectKeyFieldInfo(XPClassInfo owner, Type keyType) : base(owner, false) {
            this.keyType = keyType;
            AddAttribute(new KeyAttribute(true));
            Owner.AddMember(this);
        }
        public override bool IsPublic { get { return false; } }
        public override Type MemberType { get { return keyType; } }
        public override string Name { get { return "OID"; } }
        protected override bool CanPersist { get { return true; } }
        public override object GetValue(object theObject) {
            return ((IntermediateObject)theObject).IntermediateObjectOid;
        }
        public override void SetValue(object theObject, object theValue) {
            ((IntermediateObject)theObject).IntermediateObjectOid = theValue;
        }
    }
}
