/*
 * Keeps the in-memory object list of a collection, subscribes change notifications for each object
 * added, and drives loading. BeginLoad returns an ObjectsQuery for the caller to run and then hand
 * the results to EndLoad. When HintCollection can serve instead, BeginLoad fills the list itself
 * from a filtered XPCollection and returns null. On first use the change subscriber is chosen as
 * weak records when the session's cache behavior is Weak, and as strong event handlers otherwise.
 * XPRefCollectionHelper rejects SetCriteria and skips loading while its owner is new.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DevExpress.Data;
using DevExpress.Data.Filtering;
using DevExpress.Xpo.DB;
using DevExpress.Xpo.Generators;
using DevExpress.Xpo.Metadata;
using DevExpress.Xpo.Metadata.Helpers;

namespace DevExpress.Xpo.Helpers {
	public class XPCollectionHelper {
		/// <summary>
		/// Holds the IObjectChange until EventHandler first runs, then holds the wrapper. After
		/// that the choice stays fixed even if the session's cache behavior changes.
		/// </summary>
		object eventHandler;
		/// <summary>
		/// A nonzero value disables hint loading and makes BuildSorting pass the sort order to the
		/// query.
		/// </summary>
		public int TopReturnedObjects = 0;
		public bool Loaded;
		public bool SelectDeleted;
		protected CriteriaOperator fCriteria;
		public SortingCollection Sorting = null;
		public XPClassInfo ObjInfo;
		public Session Session;
		IList objList;
		public IEnumerable HintCollection;
		ChangeSubsriber EventHandler {
			get {
				IObjectChange eventHandlerAsChange = eventHandler as IObjectChange;
				if(eventHandlerAsChange != null) {
					if(this.Session.GetCacheBehavior() == CacheBehavior.Weak) {
						eventHandler = new WeakChangeSubsriber(eventHandlerAsChange);
					} else {
						eventHandler = new StrongChangeSubsriber(eventHandlerAsChange);
					}
				}
				return (ChangeSubsriber)eventHandler;
			}
		}
		public CriteriaOperator Criteria { 
			get { 
				return fCriteria; 
			} 
		}
		public virtual void SetCriteria(CriteriaOperator criteria) {
			this.fCriteria = criteria;
		}
		public IList ObjList { 
			get {
				if(objList == null)
					objList = new ObjectList();
				return objList; 
			}
		}
		public XPCollectionHelper(IObjectChange eventHandler) {
			this.eventHandler = eventHandler;
		}
		public virtual void ClearChangesCache() { }
		public virtual void Save() { }
		public virtual int Add(object newObject) {
			return InternalAddObject(newObject);
		}
		/// <summary>
		/// The handler is unsubscribed even when the object was not in the list.
		/// </summary>
		public virtual void Remove(object theObject) {
			ObjList.Remove(theObject);
			EventHandler.Remove(theObject);
		}
		public virtual XPClassInfo InternalObjectClassInfo {
			get { return ObjInfo; }
		}
		public virtual int InternalAddObject(object newObject) {
			int result = ObjList.Add(newObject);
			EventHandler.Add(newObject);
			return result;
		}
		/// <summary>
		/// Every listed object is unsubscribed before the list is emptied, and Loaded is reset so
		/// that the next BeginLoad loads again.
		/// </summary>
		public void Clear() {
			this.Loaded = false;
			foreach(object obj in ObjList) {
				EventHandler.Remove(obj);
			}
			ObjList.Clear();
		}
		public virtual ICollection IntObjList { get { return ObjList; } }
		public virtual void Reload() { }
		protected virtual string GetPrefix() {
			return String.Empty;
		}
		/// <summary>
		/// The sort order goes to the query only when a top count is set. Otherwise an empty
		/// collection is returned. Each name gets the prefix, which is empty in this class.
		/// </summary>
		SortingCollection BuildSorting() {
			SortingCollection sortBy = new SortingCollection(null);
			if(TopReturnedObjects != 0 && Sorting != null) {
				foreach(SortProperty p in Sorting) {
					sortBy.Add(new SortProperty(GetPrefix() + p.PropertyName, p.Direction));
				}
			}
			return sortBy;
		}
		/// <summary>
		/// The hint is used only when there is no top count and no sorting. Unless SelectDeleted is
		/// set, objects with a GC record are filtered to those whose GC record field is null.
		/// </summary>
		private IEnumerable GetHintContentCore() {
			if(HintCollection == null)
				return null;
			if(TopReturnedObjects != 0)
				return null;
			if(Sorting != null && Sorting.Count > 0)
				return null;
			CriteriaOperator fullCriteria = Criteria;
			if(!SelectDeleted && InternalObjectClassInfo.IsGCRecordObject)
				fullCriteria = CriteriaOperator.And(fullCriteria, new OperandProperty(GCRecordField.StaticName).IsNull());
			return new XPCollection(this.Session, InternalObjectClassInfo, HintCollection, fullCriteria);
		}
		protected virtual ObjectsQuery LoadContent() {
			IEnumerable hintCollection = GetHintContentCore();
			if(hintCollection == null)
				return new ObjectsQuery(InternalObjectClassInfo, Criteria, BuildSorting(), TopReturnedObjects, new CollectionCriteriaPatcher(SelectDeleted, this.Session.TypesManager), false);
			// The hint path fills the list directly, and clearing HintCollection sends later
			// reloads to the query path.
			EndLoad(hintCollection);
			HintCollection = null;
			return null;
		}
		/// <summary>
		/// Returns null when already loaded. When loading is disabled, or the content was filled
		/// without a query, Loaded is set and nothing more is fetched.
		/// </summary>
		public ObjectsQuery BeginLoad(bool loadingEnabled) {
			if(!Loaded) {
				if(loadingEnabled) {
					ObjectsQuery query = LoadContent();
					if(query != null)
						return query;
				}
				Loaded = true;
			}
			return null;
		}
		/// <summary>
		/// Appends to the existing list without clearing it, subscribing each object as it goes.
		/// </summary>
		public void EndLoad(IEnumerable objects) {
			foreach(object rowValue in objects) {
				InternalAddObject(rowValue);
			}
			Loaded = true;
		}
		abstract class ChangeSubsriber {
			public abstract void Add(object obj);
			public abstract void Remove(object obj);
		}
		class WeakChangeSubsriber : ChangeSubsriber {
			ObjectRecord eventHandler;
			public WeakChangeSubsriber(IObjectChange change) {
				eventHandler = ObjectRecord.GetObjectRecord(change);
			}
			public override void Add(object obj) {
				ObjectRecord.AddChangeHandler(obj, eventHandler);
			}
			public override void Remove(object obj) {
				ObjectRecord.RemoveChangeHandler(obj, eventHandler);
			}
		}
		class StrongChangeSubsriber : ChangeSubsriber {
			ObjectChangeEventHandler eventHandler;
			public StrongChangeSubsriber(IObjectChange change) {
				eventHandler = new ObjectChangeEventHandler(change.OnObjectChanged);
			}
			public override void Add(object obj) {
				XPBaseObject.AddChangedEventHandler(obj, eventHandler);
			}
			public override void Remove(object obj) {
				XPBaseObject.RemoveChangedEventHandler(obj, eventHandler);
			}
		}
	}
	public abstract class XPRefCollectionHelper : XPCollectionHelper {
		readonly object ownerObject;
		readonly XPMemberInfo refProperty;
		public object OwnerObject { get { return ownerObject; } }
		public XPMemberInfo RefProperty { get { return refProperty; } }
		protected XPRefCollectionHelper(IObjectChange eventHandler, object ownerObject, XPMemberInfo refProperty) : base(eventHandler) {
			this.ownerObject = ownerObject;
			this.refProperty = refProperty;
		}
		public override void SetCriteria(CriteriaOperator criteria) {
			// The criteria of a reference collection cannot be replaced, and this always throws.
			throw new InvalidOperationException();
		}
		protected override ObjectsQuery LoadContent() {
			// A new owner has nothing stored yet, so no query is built and BeginLoad marks the
			// collection as loaded.
			if(this.Session.IsNewObject(OwnerObject))
				return null;
			return base.LoadContent();
		}
	}
}
