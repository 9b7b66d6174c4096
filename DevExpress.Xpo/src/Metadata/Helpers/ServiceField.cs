/*
 * Defines hidden persistent members (IsPublic false, CanPersist true) that have no CLR field or
 * property. Their values live in the object's custom property store. Each concrete constructor
 * calls Owner.AddMember on itself, so creating one is enough to register it with its owner.
 */
using System;
namespace DevExpress.Xpo.Metadata.Helpers {
	public abstract class ServiceField : XPMemberInfo {
		protected ServiceField(XPClassInfo owner, bool isReadOnly) : base(owner, isReadOnly) { }
		protected override bool CanPersist { get { return true; } }
		public override bool IsPublic { get { return false; } }
	}
	public sealed class ObjectTypeField : ServiceField {
		public override string Name { get { return "ObjectType"; } }
		public override Type MemberType { get { return typeof(XPObjectType); } }
		/// <summary>
		/// For an IXPSimpleObject the value is asked from its session rather than read from the
		/// store.
		/// </summary>
		public override object GetValue(object theObject) {
			IXPSimpleObject so = theObject as IXPSimpleObject;
			if(so != null)
				return so.Session.GetObjectType(so);
			return XPBaseObject.GetCustomPropertyStore(theObject).GetCustomPropertyValue(this);
		}
		public override void SetValue(object theObject, object theValue) {
			IXPSimpleObject so = theObject as IXPSimpleObject;
			// Writes to an IXPSimpleObject are ignored, since its getter never reads the store.
			if(so != null)
				return;
			XPBaseObject.GetCustomPropertyStore(theObject).SetCustomPropertyValue(this, theValue);
		}
		internal ObjectTypeField(XPClassInfo owner)
			: base(owner, false) {
			Owner.AddMember(this);
		}
	}
	public sealed class GCRecordField : ServiceField {
		public static string StaticName { get { return "GCRecord"; } }
		public override string Name { get { return StaticName; } }
		public override Type MemberType { get { return typeof(int); } }
		public override object GetValue(object theObject) {
			return XPBaseObject.GetCustomPropertyStore(theObject).GetCustomPropertyValue(this);
		}
		public override void SetValue(object theObject, object theValue) {
			XPBaseObject.GetCustomPropertyStore(theObject).SetCustomPropertyValue(this, theValue);
		}
		public GCRecordField(XPClassInfo owner)
			: base(owner, false) {
			Owner.AddMember(this);
		}
	}
	public sealed class OptimisticLockField : ServiceField {
		string name;
		public override string Name { get { return name; } }
		public override Type MemberType { get { return typeof(int); } }
		/// <summary>
		/// A null or DBNull version becomes -1. Any other value must be a boxed int, or the cast
		/// throws.
		/// </summary>
		internal static int ConvertDbVersionToInt(object dbVersion) {
			if (dbVersion != null && dbVersion != DBNull.Value)
				return (int)dbVersion;
			return -1;
		}
		public override object GetValue(object theObject) {
			object result = XPBaseObject.GetCustomPropertyStore(theObject).GetCustomPropertyValue(this);
			// A value never set reads as 0, while SetValue(null) stores -1, so after that call
			// GetValue returns -1.
			return result == null ? 0 : (int)result;
		}
		public override void SetValue(object theObject, object theValue) {
			XPBaseObject.GetCustomPropertyStore(theObject).SetCustomPropertyValue(this, ConvertDbVersionToInt(theValue));
		}
		/// <summary>
		/// The name is supplied by the caller; IntermediateClassInfo passes "OptimisticLockField".
		/// </summary>
		public OptimisticLockField(XPClassInfo owner, string name)
			: base(owner, false) {
			this.name = name;
			Owner.AddMember(this);
		}
	}
}
