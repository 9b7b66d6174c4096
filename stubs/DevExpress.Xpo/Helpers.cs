// Stand-in for helper classes of the persistence layer (DevExpress.Xpo.Helpers): the object cache
// behind SessionCache, change records, the typed criteria visitor that the criteria helpers derive
// from, and the persistent-alias expander built on UnknownCriteriaEleminatorBase.
using System;
using System.Collections;
using System.Collections.Generic;
using DevExpress.Data.Filtering;
using DevExpress.Data.Filtering.Helpers;
using DevExpress.Xpo.DB;
using DevExpress.Xpo.Metadata;
using DevExpress.Xpo.Metadata.Helpers;

namespace DevExpress.Xpo.Helpers {
    /// <summary>Loaded objects by the class that declares their key and by key value.</summary>
    public abstract class ObjectCache {
        Hashtable objects = new Hashtable();
        XPDictionary dictionary;
        protected ObjectCache(XPDictionary dictionary) {
            this.dictionary = dictionary;
        }
        static object GetCacheKey(XPClassInfo classInfo, object key) {
            return classInfo.KeyProperty.Owner.FullName + "|" + Convert.ToString(key, System.Globalization.CultureInfo.InvariantCulture);
        }
        public object Get(XPClassInfo classInfo, object key) {
            if(key == null) return null;
            return Unwrap(objects[GetCacheKey(classInfo, key)]);
        }
        public void Add(XPClassInfo classInfo, object theObject) {
            objects[GetCacheKey(classInfo, classInfo.GetId(theObject))] = Wrap(theObject);
        }
        public void Remove(object theObject) {
            foreach(object key in new ArrayList(objects.Keys)) {
                if(ReferenceEquals(Unwrap(objects[key]), theObject)) objects.Remove(key);
            }
        }
        public void Clear() {
            objects.Clear();
        }
        public void Compact() {
            foreach(object key in new ArrayList(objects.Keys)) {
                if(Unwrap(objects[key]) == null) objects.Remove(key);
            }
        }
        protected abstract object Wrap(object theObject);
        protected abstract object Unwrap(object entry);
    }

    public class WeakObjectCache : ObjectCache {
        public WeakObjectCache(XPDictionary dictionary) : base(dictionary) { }
        protected override object Wrap(object theObject) { return new WeakReference(theObject); }
        protected override object Unwrap(object entry) { return entry == null ? null : ((WeakReference)entry).Target; }
    }

    public class StrongObjectCache : ObjectCache {
        public StrongObjectCache(XPDictionary dictionary) : base(dictionary) { }
        protected override object Wrap(object theObject) { return theObject; }
        protected override object Unwrap(object entry) { return entry; }
    }

    public class IdList : ArrayList {
        public IdList() { }
        public IdList(ArrayList list) : base(list) { }
    }

    /// <summary>A weak link from objects to a change listener, so the listener can be collected.</summary>
    public class ObjectRecord {
        WeakReference change;
        ObjectChangeEventHandler handler;
        ObjectRecord(IObjectChange change) {
            this.change = new WeakReference(change);
            this.handler = new ObjectChangeEventHandler(OnChanged);
        }
        void OnChanged(object sender, ObjectChangeEventArgs args) {
            IObjectChange target = (IObjectChange)change.Target;
            if(target != null) target.OnObjectChanged(sender, args);
        }
        public static ObjectRecord GetObjectRecord(IObjectChange change) {
            return new ObjectRecord(change);
        }
        public static void AddChangeHandler(object theObject, ObjectRecord handler) {
            XPBaseObject.AddChangedEventHandler(theObject, handler.handler);
        }
        public static void RemoveChangeHandler(object theObject, ObjectRecord handler) {
            XPBaseObject.RemoveChangedEventHandler(theObject, handler.handler);
        }
    }

    /// <summary>A criteria visitor that knows the classes a property path is read against.</summary>
    public abstract class StronglyTypedCriteriaVisitorBase : IClientCriteriaVisitor {
        XPClassInfo[] upLevelsClassInfos;
        protected StronglyTypedCriteriaVisitorBase(XPClassInfo[] upLevelsClassInfo) {
            this.upLevelsClassInfos = upLevelsClassInfo;
        }
        public XPClassInfo[] UpLevelsClassInfos { get { return upLevelsClassInfos; } }
        /// <summary>The element class of the collection, followed by the classes it is read from.</summary>
        public XPClassInfo[] GetUpLevels(OperandProperty collectionProperty) {
            if(ReferenceEquals(collectionProperty, null)) return upLevelsClassInfos;
            EvaluatorProperty property = EvaluatorProperty.Create(collectionProperty);
            MemberInfoCollection path = new MemberInfoCollection(upLevelsClassInfos[property.UpDepth], property.PropertyPath);
            XPClassInfo[] result = new XPClassInfo[upLevelsClassInfos.Length - property.UpDepth + 1];
            result[0] = path[path.Count - 1].CollectionElementType;
            Array.Copy(upLevelsClassInfos, property.UpDepth, result, 1, upLevelsClassInfos.Length - property.UpDepth);
            return result;
        }
        protected abstract object Visit(AggregateOperand theOperand);
        protected abstract object Visit(BetweenOperator theOperator);
        protected abstract object Visit(BinaryOperator theOperator);
        protected abstract object Visit(FunctionOperator theOperator);
        protected abstract object Visit(GroupOperator theOperator);
        protected abstract object Visit(InOperator theOperator);
        protected abstract object Visit(OperandProperty theOperand);
        protected abstract object Visit(OperandValue theOperand);
        protected abstract object Visit(UnaryOperator theOperator);
        object IClientCriteriaVisitor.Visit(AggregateOperand theOperand) { return Visit(theOperand); }
        object IClientCriteriaVisitor.Visit(OperandProperty theOperand) { return Visit(theOperand); }
        object ICriteriaVisitor.Visit(BetweenOperator theOperator) { return Visit(theOperator); }
        object ICriteriaVisitor.Visit(BinaryOperator theOperator) { return Visit(theOperator); }
        object ICriteriaVisitor.Visit(UnaryOperator theOperator) { return Visit(theOperator); }
        object ICriteriaVisitor.Visit(InOperator theOperator) { return Visit(theOperator); }
        object ICriteriaVisitor.Visit(GroupOperator theOperator) { return Visit(theOperator); }
        object ICriteriaVisitor.Visit(OperandValue theOperand) { return Visit(theOperand); }
        object ICriteriaVisitor.Visit(FunctionOperator theOperator) { return Visit(theOperator); }
    }

    /// <summary>
    /// Replaces [PersistentAlias] members by their expressions; a member that is not stored makes
    /// the criteria indeterminate, to be evaluated in memory.
    /// </summary>
    public class PersistentCriterionExpander : UnknownCriteriaEleminatorBase {
        PersistentCriterionExpander(XPClassInfo[] upLevels) : base(upLevels) { }
        protected override ExpandedCriteriaHolder ProcessInContext(XPClassInfo[] upLevels, CriteriaOperator operand) {
            return new PersistentCriterionExpander(upLevels).Process(operand);
        }
        protected override object Visit(OperandProperty theOperand) {
            EvaluatorProperty property = EvaluatorProperty.Create(theOperand);
            XPClassInfo ci = UpLevelsClassInfos[property.UpDepth];
            XPMemberInfo member = ci.GetMember(property.PropertyPath);
            if(member == null) return ExpandedCriteriaHolder.Indeterminate(theOperand);
            PersistentAliasAttribute alias = (PersistentAliasAttribute)member.FindAttributeInfo(typeof(PersistentAliasAttribute));
            // Here an alias is expanded only when the path has no dot. So an alias reached through
            // a reference, as in Customer.Total, falls through to the next check: being
            // non-persistent, it makes the criteria indeterminate. The library expands aliases
            // along reference paths too.
            if(alias != null && property.PropertyPath.IndexOf('.') < 0) return Process(CriteriaOperator.Parse(alias.AliasExpression));
            if(!member.IsPersistent && !member.IsCollection && property.PropertyPath != ci.KeyProperty.Name) return ExpandedCriteriaHolder.Indeterminate(theOperand);
            return new ExpandedCriteriaHolder((CriteriaOperator)theOperand.Clone());
        }
        protected override object Visit(OperandValue theOperand) {
            return new ExpandedCriteriaHolder((CriteriaOperator)theOperand.Clone());
        }
        public static ExpandedCriteriaHolder Expand(XPClassInfo classInfo, Session session, CriteriaOperator criteria) {
            return new PersistentCriterionExpander(new XPClassInfo[] { classInfo }).Process(criteria);
        }
    }
}
