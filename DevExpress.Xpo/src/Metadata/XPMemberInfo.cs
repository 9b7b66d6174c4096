/*
 * Reflection-based metadata for persistent classes and their members. XPTypeInfo keeps attributes
 * in two dictionaries, one keyed by name and one by type, and caches values derived from them
 * until AddAttribute or DoDrop calls DropCache. XPMemberInfo derives a member's storage type,
 * column name, key behaviour and association details from those attributes and from the owner
 * class's dictionary. Association partners, collection element types and many-to-many intermediate
 * classes are resolved lazily on first use and cached. A member's DropCache also drops its owner's
 * caches.
 */
namespace DevExpress.Xpo.Metadata {
    using System;
    using System.Collections;
    using System.Collections.Specialized;
    using System.Collections.Generic;
    using System.Reflection;
    using DevExpress.Xpo;
    using DevExpress.Data.Filtering;
    using DevExpress.Xpo.Exceptions;
    using DevExpress.Xpo.Helpers;
    
    /// <summary>
    /// Attribute store shared by class and member metadata; both lookup dictionaries stay null
    /// until the first AddAttribute, so every query first checks for null.
    /// </summary>
    public abstract class XPTypeInfo {
        /// <summary>
        /// Keyed by attribute type name, or by CustomAttribute.Name for custom attributes.
        /// </summary>
        ListDictionary attributes;
        /// <summary>
        /// Keyed by attribute Type; CustomAttribute instances are never put here, so they can only
        /// be found by name.
        /// </summary>
        ListDictionary typedAttributes;
        bool isPersistent;
        bool isPersistentCached;
        
        /// <summary>
        /// Evaluated once by IsPersistent and cached until DropCache.
        /// </summary>
        protected abstract bool CanPersist {get;}
        
        static string GetAttributeName(Attribute attribute) {
            if(attribute.GetType() != typeof(CustomAttribute)) {
                return attribute.GetType().Name;
            } else {
                return ((CustomAttribute)attribute).Name;
            }
        }
        /// <summary>
        /// Returns false before any attribute has been added rather than throwing.
        /// </summary>
        public bool HasAttribute(Type attributeType) {
            return typedAttributes != null && typedAttributes.Contains(attributeType);
        }
        public bool HasAttribute(string name) {
            return attributes != null && attributes.Contains(name);
        }
        public Attribute FindAttributeInfo(Type attributeType) {
            if(typedAttributes != null) {
                return (Attribute)typedAttributes[attributeType];
            }
            return null;
        }
        public Attribute FindAttributeInfo(string attributeName) {
            if(attributes != null) {
                return (Attribute)attributes[attributeName];
            }
            return null;
        }
        /// <summary>
        /// Strict form of FindAttributeInfo: a missing attribute raises
        /// RequiredAttributeMissingException naming this object and the attribute.
        /// </summary>
        public Attribute GetAttributeInfo(string name) {
            Attribute attr = FindAttributeInfo(name);
            if (attr == null) {
                throw new RequiredAttributeMissingException(this.ToString(), name);
            }
            return attr;
        }
        public Attribute GetAttributeInfo(Type attributeType) {
            Attribute attr = FindAttributeInfo(attributeType);
            if (attr == null) {
                throw new RequiredAttributeMissingException(this.ToString(), attributeType.Name);
            }
            return attr;
        }
        /// <summary>
        /// Removes the entry from both dictionaries; the name key used is the type's short name,
        /// matching how AddAttribute names non-custom attributes.
        /// </summary>
        public void RemoveAttribute(Type attributeType) {
            if(typedAttributes != null) {
                typedAttributes.Remove(attributeType);
                attributes.Remove(attributeType.Name);
            }
        }
        /// <summary>
        /// MapTo is stored as an equivalent PersistentAttribute. Persistent, NonPersistent and
        /// PersistentAlias exclude each other, so adding any one removes the others. An attribute
        /// with an already used name replaces the old entry.
        /// </summary>
        public void AddAttribute(Attribute attribute) {
            if(attribute is MapToAttribute) {
                MapToAttribute mta = (MapToAttribute)attribute;
                attribute = new PersistentAttribute(mta.MappingName);
            }
            // Example: adding NonPersistentAttribute to a member that has
            // PersistentAttribute("Col") leaves only NonPersistentAttribute.
            if(attribute is PersistentAttribute || attribute is NonPersistentAttribute || attribute is PersistentAliasAttribute) {
                RemoveAttribute(typeof(PersistentAttribute));
                RemoveAttribute(typeof(NonPersistentAttribute));
                RemoveAttribute(typeof(PersistentAliasAttribute));
            }
            string attributeName = GetAttributeName(attribute);
            if(attributes == null) {
                attributes = new ListDictionary();
                typedAttributes = new ListDictionary();
            }
            // The old entry is removed from both dictionaries before the Add calls below, which
            // would otherwise throw on a duplicate key.
            Attribute prevAttr = (Attribute)attributes[attributeName];
            if(prevAttr != null) {
                attributes.Remove(attributeName);
                typedAttributes.Remove(attribute.GetType());
            }else {
                // Only names not seen on this object are interned; a replacement keeps the name
                // string already used as the key.
                attributeName = string.Intern(attributeName);
            }
            attributes.Add(attributeName, attribute);
            if(attribute.GetType() != typeof(CustomAttribute)) {
                typedAttributes.Add(attribute.GetType(), attribute);
            }
            // Clears derived values such as IsPersistent so they are recomputed with the new
            // attribute.
            DropCache();
        }
        internal void DoDrop(){
            DropCache();
        }
        /// <summary>
        /// Overrides must call the base so the IsPersistent cache is reset too.
        /// </summary>
        protected virtual void DropCache(){
            isPersistentCached = false;
        }
        /// <summary>
        /// Builds a new array on each call, so changing it does not affect the stored attributes;
        /// returns an empty array when none were added.
        /// </summary>
        public Attribute[] Attributes {
            get {
                if(attributes == null) { return new Attribute[0]; }
                Attribute[] vals = new Attribute[attributes.Values.Count];
                attributes.Values.CopyTo(vals, 0);
                return vals;
            }
        }
        /// <summary>
        /// Cached value of CanPersist, recomputed after DropCache.
        /// </summary>
        public bool IsPersistent {
            get {
                if(!isPersistentCached) {
                    isPersistent = CanPersist;
                    isPersistentCached = true;
                }
                return isPersistent;
            }
        }
        /// <summary>
        /// Members without MemberDesignTimeVisibilityAttribute count as visible.
        /// </summary>
        public bool IsVisibleInDesignTime {
            get {
                MemberDesignTimeVisibilityAttribute attr = (MemberDesignTimeVisibilityAttribute)FindAttributeInfo(typeof(MemberDesignTimeVisibilityAttribute));
                if(attr == null) {
                    return true;
                }
                return attr.IsVisible;
            }
        }
    }
    
    /// <summary>
    /// Metadata for one member of an XPClassInfo owner; subclasses supply reflection access through
    /// GetValue, SetValue, Name and MemberType.
    /// </summary>
    public abstract class XPMemberInfo : XPTypeInfo {
        bool isReadOnly;
        protected XPMemberInfo valueParent;
        bool isDelayedCached;
        bool isDelayed;
        bool isAliasedCached;
        bool isAliased;
        string mappingField;
        XPClassInfo owner;
        XPMemberInfo associatedMember;
        XPClassInfo collectionElementType;
        XPClassInfo intermediateClass;
        /// <summary>
        /// A separate flag is needed because null is a valid cached ReferenceType for members that
        /// do not reference a persistent class.
        /// </summary>
        bool isReferenceTypeCached;
        XPClassInfo referenceType;
        /// <summary>
        /// Shared empty list that every member reports as SubMembers until a subclass assigns its
        /// own subMembersArray.
        /// </summary>
        protected static ArrayList EmptyList = new ArrayList(0);

        public abstract bool IsPublic { get; }
        public abstract Type MemberType { get; }
        public abstract object GetValue(object theObject);
        public abstract void SetValue(object theObject, object theValue);
        public abstract string Name { get; }

        /// <summary>
        /// Clears the member's derived values and then calls Owner.DoDrop, so the owning class's
        /// caches are dropped with the member's.
        /// </summary>
        protected override void DropCache() {
            mappingField = null;
            isDelayedCached = false;
            isAliasedCached = false;
            collectionElementType = null;
            base.DropCache();
            Owner.DoDrop();
        }
        public bool IsReadOnly {
            get { return isReadOnly; }
        }
        public bool IsKey {
            get {
                return HasAttribute(typeof(KeyAttribute));
            }
        }
        public bool IsAutoGenerate {
            get {
                KeyAttribute ka = (KeyAttribute)FindAttributeInfo(typeof(KeyAttribute));
                return ka != null && ka.AutoGenerate;
            }
        }
        public bool IsIdentity {
            get {
                return StorageType == typeof(int) && IsAutoGenerate;
            }
        }
        public IList SubMembers {
            get { return subMembersArray; }
        }
        internal XPMemberInfo ValueParent {
            get { return valueParent; }
        }
        public bool IsDelayed {
            get {
                if(!isDelayedCached) {
                    isDelayed = HasAttribute(typeof(DelayedAttribute));
                    isDelayedCached = true;
                }
                return isDelayed;
            }
        }
        public bool IsAliased {
            get {
                if(!isAliasedCached) {
                    isAliased = HasAttribute(typeof(PersistentAliasAttribute));
                    isAliasedCached = true;
                }
                return isAliased;
            }
        }
        /// <summary>
        /// A ValueConverterAttribute on the member takes precedence over the dictionary's converter
        /// for MemberType; either may yield null.
        /// </summary>
        public ValueConverter Converter {
            get {
                ValueConverterAttribute vca = (ValueConverterAttribute)FindAttributeInfo(typeof(ValueConverterAttribute));
                if(vca != null)
                    return vca.Converter;
                return Owner.Dictionary.GetConverter(MemberType);
            }
        }
        /// <summary>
        /// Resolution order: converter storage type, then the Nullable underlying type, then
        /// MemberType; for example int? with no converter gives int.
        /// </summary>
        public Type StorageType {
            get {
                ValueConverter converter = Converter;
                if(converter != null) return converter.StorageType;
                Type underlyingType = Nullable.GetUnderlyingType(MemberType);
                if (underlyingType != null) return underlyingType;
                return MemberType;
            }
        }
        /// <summary>
        /// The column name comes from PersistentAttribute.MapTo and otherwise falls back to
        /// GetDefaultMappingField. It is cached until DropCache. For members that are neither
        /// persistent nor struct it stays null and is re-checked on every call.
        /// </summary>
        public string MappingField {
            get {
                if(mappingField == null) {
                    if (IsPersistent || IsStruct) {
                        PersistentAttribute pa = (PersistentAttribute)FindAttributeInfo(PersistentAttribute.AttributeType);
                        if(pa != null) {
                            mappingField = pa.MapTo;
                        }
                        // An empty MapTo is kept only when the member references a class whose key
                        // property is a struct; any other empty or missing MapTo falls back to the
                        // default name.
                        if(mappingField == null
                         || (mappingField.Length == 0
                             && (ReferenceType == null
                                 || ReferenceType.KeyProperty == null
                                 || !ReferenceType.KeyProperty.IsStruct)
                         )
                        ) {
                            mappingField = GetDefaultMappingField();
                        }
                    }
                }
                return mappingField;
            }
        }
        protected virtual string GetDefaultMappingField(){
            return Name;
        }
        /// <summary>
        /// Only string storage has a size: SizeAttribute.Size if present, otherwise 100; any other
        /// storage type gives 0.
        /// </summary>
        public int MappingFieldSize {
            get {
                if(StorageType == typeof(string)) {
                    SizeAttribute sa = (SizeAttribute)FindAttributeInfo(typeof(SizeAttribute));
                    if(sa != null) {
                        return sa.Size;
                    }
                    return 100;
                }
                return 0;
            }
        }
        /// <summary>
        /// The base returns target unchanged; ExpandId calls this on each sub-member to get that
        /// member's part of a composite value.
        /// </summary>
        public virtual object GetConst(object target, XPMemberInfo targetMember) {
            return target;
        }
        public XPClassInfo Owner {
            get { return owner; }
        }

        protected ArrayList subMembersArray = EmptyList;

        protected XPMemberInfo(XPClassInfo owner, bool isReadOnly) {
            this.owner = owner;
            this.isReadOnly = isReadOnly;
        }
        /// <summary>
        /// Compares table names, so a class sharing its table with the mapping class also counts as
        /// mapping this member.
        /// </summary>
        public bool IsMappingClass(XPClassInfo branch) {
            XPClassInfo targetClass = GetMappingClass(branch);
            return targetClass != null && branch.TableName == targetClass.TableName;
        }
        public string DisplayName {
            get {
                foreach(Attribute attribute in Attributes) {
                    DisplayNameAttribute displayName = attribute as DisplayNameAttribute;
                    if(displayName != null) {
                        return displayName.DisplayName;
                    }
                }
                return string.Empty;
            }
        }
        public override string ToString() {
            return Name;
        }
        /// <summary>
        /// Finds the class whose table holds this member for objects of type branch. Null when
        /// branch is not derived from Owner or is not persistent. Keys map to branch itself, and
        /// value-parent sub-members follow their parent. A persistent Owner is the answer.
        /// Otherwise the nearest persistent class below Owner is used.
        /// </summary>
        public XPClassInfo GetMappingClass(XPClassInfo branch) {
            if(!branch.IsAssignableTo(Owner))
                return null;
            if(!branch.IsPersistent)
                return null;
            if(IsKey)
                return branch;
            if(valueParent != null)
                return valueParent.GetMappingClass(branch);
            if(Owner.IsPersistent)
                return Owner;
            XPClassInfo result = branch;
            // Walks from branch's base up to Owner and keeps the last persistent class met.
            // Example: Owner A not persistent, B : A and C : B both persistent, branch C: cursor B
            // sets result to B, then cursor reaches A and stops, giving B.
            for(XPClassInfo cursor = result.BaseClass; cursor != Owner; cursor = cursor.BaseClass) {
                if(cursor.IsPersistent) {
                    result = cursor;
                }
            }
            return result;
        }

        /// <summary>
        /// Finds the member on the other side of this association and caches it. The partner has
        /// the same association name (null read as empty), must point back to Owner, and must agree
        /// on UseAssociationNameAsIntermediateTableName. When both sides are collections, it also
        /// sets up the intermediate class.
        /// </summary>
        public XPMemberInfo GetAssociatedMember() {
            if(associatedMember == null) {
                AssociationAttribute attr = GetAssociationAttributeInfo();
                string name = attr.Name;
                // Null and empty association names are treated as the same name on both sides.
                if(name == null) name = string.Empty;
                XPClassInfo parentType = IsCollection ? CollectionElementType : ReferenceType;
                XPMemberInfo result = null;

                // Loops over a copy of OwnMembers, so the enumeration does not depend on the live
                // collection.
                foreach(XPMemberInfo member in new ArrayList(parentType.OwnMembers)) {
                    if(Object.ReferenceEquals(this, member)) continue;
                    AssociationAttribute assoc = member.FindAssociationAttributeInfo();
                    if(assoc == null) continue;
                    string s = assoc.Name;
                    if(s == null) s = string.Empty;
                    if(name != s) continue;
                    XPClassInfo memberType = member.IsCollection ? member.CollectionElementType : member.ReferenceType;
                    // A named association whose partner points to another class is an error; for
                    // an unnamed association such a member is just skipped.
                    if(!Object.ReferenceEquals(memberType, Owner)) {
                        if(name.Length != 0)
                            throw new PropertyTypeMismatchException(name, this, member, memberType);
                        else
                            continue;
                    }
                    // A second match makes the result ambiguous; result is cleared, so the check
                    // below throws the same exception as when nothing matched.
                    if(result != null) {
                        result = null;
                        break;
                    }
                    result = member;
                    if(assoc.UseAssociationNameAsIntermediateTableName != attr.UseAssociationNameAsIntermediateTableName) {
                        throw new ArgumentException("AssociationAttribute.UseAssociationNameAsIntermediateTableName must be the same on both sides of the association '" + attr.Name + "'");
                    }
                }
                if(result == null) {
                    throw new PropertyMissingException(parentType.FullName, Res.GetString("MetaData_PropertyMissingReferenceType", Owner.FullName));
                }
                associatedMember = result;

                // Only a collection paired with a collection is many-to-many; the association name
                // becomes the table name only when the flag is set.
                if(IsCollection && associatedMember.IsCollection) {
                    string tableName = attr.UseAssociationNameAsIntermediateTableName ? attr.Name : null;
                    InitIntermediateClassInfo(associatedMember, tableName);
                }
            }
            return associatedMember;
        }
        [Obsolete("Use GetAssociatedMember method instead")]
        public XPMemberInfo GetAssociatedProperty() {
            if(IsAssociation) {
                return GetAssociatedMember();
            }else{
                return null;
            }
        }
        /// <summary>
        /// Requires an AssociationAttribute and a member type derived from XPBaseCollection.
        /// </summary>
        public bool IsCollection {
            get {
                return IsAssociation && MemberType != null && MemberType.IsSubclassOf(typeof(XPBaseCollection));
            }
        }
        /// <summary>
        /// Element type order: AssociationAttribute.ElementType, then ElementTypeName with
        /// AssemblyName, otherwise the first IList&lt;T&gt; interface of MemberType. Throws if
        /// nothing resolves, including when the member has no AssociationAttribute. Cached until
        /// DropCache.
        /// </summary>
        public XPClassInfo CollectionElementType {
            get {
                if(collectionElementType == null) {
                    AssociationAttribute attr = FindAssociationAttributeInfo();
                    if(attr != null) {
                        if(attr.ElementType != null) {
                            collectionElementType = Owner.Dictionary.GetClassInfo(attr.ElementType);
                        }
                        if(collectionElementType == null) {
                            if(attr.ElementTypeName.Length > 0) {
                                collectionElementType = Owner.Dictionary.GetClassInfo(attr.AssemblyName, attr.ElementTypeName);
                            }else {
                                // Used only when ElementTypeName is empty; a non-empty name that
                                // fails to resolve leads straight to the exception below.
                                foreach(Type type in MemberType.GetInterfaces()) {
                                    if(type.IsGenericType && type.GetGenericTypeDefinition() == typeof(IList<>)) {
                                        collectionElementType = Owner.Dictionary.GetClassInfo(type.GetGenericArguments()[0]);
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    if(collectionElementType == null) {
                        throw new AssociationElementTypeMissingException(Name);
                    }
                }
                return collectionElementType;
            }
        }
        [Obsolete("Use GetAssociatedMember method instead")]
        public XPMemberInfo GetAssociatedCollectionProperty() {
            return GetAssociatedMember();
        }
        /// <summary>
        /// Keeps the collection side of a one-to-many association in step when a reference changes,
        /// removing the owner from the old target's collection and adding it to the new one.
        /// Returns early for equal references, non-reference members and members without
        /// AssociationAttribute.
        /// </summary>
        public void ProcessAssociationRefChange(object referenceMemberOwner, object oldValue, object newValue) {
            if(Object.ReferenceEquals(oldValue,newValue)) {
                return;
            }
            if(ReferenceType == null) {
                return;
            }
            if(!IsAssociation) {
                return;
            }
            XPMemberInfo ccMember = GetAssociatedMember();
            if(oldValue != null) {
                XPBaseCollection oldCollection = (XPBaseCollection)ccMember.GetValue(oldValue);
                if(oldCollection != null) {
                    oldCollection.BaseRemove(referenceMemberOwner);
                }
            }
            if(newValue != null) {
                XPBaseCollection newCollection = (XPBaseCollection)ccMember.GetValue(newValue);
                if(newCollection != null) {
                    newCollection.BaseAdd(referenceMemberOwner);
                }
            }
        }
        protected AssociationAttribute FindAssociationAttributeInfo() {
            return (AssociationAttribute)FindAttributeInfo(typeof(AssociationAttribute));
        }
        protected AssociationAttribute GetAssociationAttributeInfo() {
            return (AssociationAttribute)GetAttributeInfo(typeof(AssociationAttribute));
        }
        public bool IsAssociation {
            get {
                return HasAttribute(typeof(AssociationAttribute));
            }
        }
        public bool IsManyToMany {
            get {
                return IntermediateClass != null;
            }
        }
        /// <summary>
        /// GetAssociatedMember is called for its side effect of building intermediateClass;
        /// non-collections return null without resolving anything.
        /// </summary>
        public XPClassInfo IntermediateClass {
            get {
                if(!IsCollection) { return null; }
                GetAssociatedMember();
                return intermediateClass;
            }
        }
        /// <summary>
        /// An intermediate class already registered under the computed table name is reused, so
        /// both sides of the association share one instance.
        /// </summary>
        private void InitIntermediateClassInfo(XPMemberInfo relatedProperty, string tableNameOverride) {
            bool isLeft;
            string tableName = GetRelationTableName(out isLeft, relatedProperty, tableNameOverride);
            intermediateClass = Owner.Dictionary.QueryClassInfo("", tableName);
            if(intermediateClass == null) {
                intermediateClass = new DevExpress.Xpo.Metadata.Helpers.IntermediateClassInfo(
                    isLeft ? this : relatedProperty, isLeft ? relatedProperty : this,
                    Owner.Dictionary, tableName);
            }
        }
        /// <summary>
        /// Builds the link table name by joining each side's element table name and member name,
        /// with the greater string first. Example: this side "Order"+"Tags" gives "OrderTags", the
        /// other side "Tag"+"Orders" gives "TagOrders". Both sides arrive at "TagOrders_OrderTags".
        /// </summary>
        private string GetRelationTableName(out bool isLeft, XPMemberInfo relatedProperty, string tableNameOverride) {
            string first = this.CollectionElementType.TableName + this.Name;
            string second = relatedProperty.CollectionElementType.TableName + relatedProperty.Name;
            // isLeft is true when this side's string sorts first. InitIntermediateClassInfo then
            // passes this member as the first side, so both sides build the class with the same
            // member order.
            isLeft = second.CompareTo(first) > 0;
            if(tableNameOverride != null && tableNameOverride.Length > 0) {
                return tableNameOverride;
            }
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, isLeft ? "{0}_{1}" : "{1}_{0}", second, first);
        }
        [Obsolete("Use GetAssociatedMember method instead")]
        public XPMemberInfo ManyToManyRelatedProperty {
            get {
                if(IsAssociation && IsManyToMany) {
                    return GetAssociatedMember();
                }else {
                    return null;
                }
            }
        }
        /// <summary>
        /// Null unless MemberType is a class known to the dictionary; data-table class infos are
        /// also treated as null.
        /// </summary>
        public virtual XPClassInfo ReferenceType {
            get {
                if (!isReferenceTypeCached) {
                    XPClassInfo classInfo = Owner.Dictionary.QueryClassInfo(MemberType);
                    if(classInfo is XPDataTableClassInfo) {
                        classInfo = null;
                    }
                    referenceType = classInfo;
                    isReferenceTypeCached = true;
                }
                return referenceType;
            }
        }
        public virtual bool IsStruct {
            get {
                return false;
            }
        }
        /// <summary>
        /// Converts an id to its stored form. Members with sub-members return an IdList: an
        /// ArrayList is wrapped directly, and any other value is split into the expanded values of
        /// each persistent sub-member. A reference member turns a non-null referenced object into
        /// its key through ReferenceType.GetId. Other ids are returned unchanged.
        /// </summary>
        public object ExpandId(object id) {
            if (SubMembers.Count > 0) {
                if(id is ArrayList) {
                    id = new IdList((ArrayList)id);
                }else {
                    IdList list = new IdList();
                    // Non-persistent sub-members add nothing, so the list holds only the
                    // persistent parts, each expanded recursively.
                    foreach(XPMemberInfo member in SubMembers) {
                        if (member.IsPersistent) {
                            list.Add(member.ExpandId(member.GetConst(id,this)));
                        }
                    }
                    id = list;
                }
            }else if(ReferenceType != null && id != null) {
                id = ReferenceType.GetId(id);
            }
            return id;
        }
        public bool IsAggregated {
            get {
                return HasAttribute(typeof(AggregatedAttribute));
            }
        }
    }
}
