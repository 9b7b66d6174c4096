/*
 * Builds runtime metadata for a persistent class that has no CLR type of its own (ClassType is
 * null) and whose objects are IntermediateObject instances holding two references, one to each
 * side of a relation. The constructor first reflects the members declared on IntermediateObject,
 * then creates the left and right reference fields, a key field and a lock field named
 * "OptimisticLockField". Only after all of that does the class register itself with the
 * dictionary. Members added through AddMember are recorded in ownMembers, which OwnMembers
 * returns.
 */
using System;
using System.Collections;
using System.Reflection;
namespace DevExpress.Xpo.Metadata.Helpers {
	public sealed class IntermediateClassInfo : XPClassInfo {
		internal IntermediateObjectFieldInfo intermediateObjectFieldInfoLeft, intermediateObjectFieldInfoRight;
		string name;
		public const string IntermediateObjectAssemblyName = "";
		IList ownMembers = new ArrayList();
		void internalCollectMembers(Type currentType) {
			// DeclaredOnly takes only what IntermediateObject itself declares; members of its base
			// type come through BaseClass instead. Each new member info is not kept here, only
			// given this class as owner.
			foreach(FieldInfo mi in currentType.GetFields(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)) {
				new ReflectionFieldInfo(this, mi, null);
			}
			foreach(PropertyInfo mi in currentType.GetProperties(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)) {
				new ReflectionPropertyInfo(this, mi, null);
			}
		}
		public IntermediateClassInfo(XPMemberInfo refProperty, XPMemberInfo relatedProperty, XPDictionary dictionary, string name)
			: base(dictionary) {
			this.name = name;
			internalCollectMembers(typeof(IntermediateObject));
			this.intermediateObjectFieldInfoLeft = new IntermediateObjectFieldInfo(refProperty, this, true);
			// The unique index is attached to the left field before the right field is created.
			IndexedAttribute relationRelatedIndex = new IndexedAttribute(relatedProperty.Name);
			relationRelatedIndex.Unique = true;
			this.intermediateObjectFieldInfoLeft.AddAttribute(relationRelatedIndex);
			this.intermediateObjectFieldInfoRight = new IntermediateObjectFieldInfo(relatedProperty, this, false);
			// The key is int unless both referenced classes have Guid keys. For example, Guid keys
			// on the left and int keys on the right still give an int key.
			Type keyType = typeof(int);
			if(intermediateObjectFieldInfoLeft.ReferenceType.KeyProperty.MemberType == typeof(Guid) && intermediateObjectFieldInfoRight.ReferenceType.KeyProperty.MemberType == typeof(Guid)) {
				keyType = typeof(Guid);
			}
			new IntermediateObjectKeyFieldInfo(this, keyType);
			new OptimisticLockField(this, "OptimisticLockField");
			// Registration comes last, so the dictionary receives the class with all its members
			// already in place.
			Dictionary.AddClassInfo(this);
		}
		public override XPClassInfo BaseClass {
			// Resolved on each access from IntermediateObject's CLR base type.
			get { return Dictionary.QueryClassInfo(typeof(IntermediateObject).BaseType); }
		}
		public override ICollection OwnMembers {
			get { return ownMembers; }
		}
		public override string FullName {
			get { return name; }
		}
		public override string AssemblyName {
			get { return IntermediateObjectAssemblyName; }
		}
		/// <summary>
		/// Recorded locally first so OwnMembers lists it, then passed to the base class.
		/// </summary>
		public override void AddMember(XPMemberInfo newMember) {
			ownMembers.Add(newMember);
			base.AddMember(newMember);
		}
		protected override bool CanPersist {
			get { return true; }
		}
		public override Type ClassType {
			get { return null; }
		}
		/// <summary>
		/// Every instance is an IntermediateObject, whatever instantiationClassInfo is passed.
		/// </summary>
		protected internal override object CreateObjectInstance(Session session, XPClassInfo instantiationClassInfo) {
			return new IntermediateObject(session, instantiationClassInfo);
		}
		/// <summary>
		/// Matches by reference equality against the property each side was built from, and returns
		/// null when neither side matches.
		/// </summary>
		public IntermediateObjectFieldInfo GetFieldInfo(XPMemberInfo refProperty) {
			if(intermediateObjectFieldInfoLeft.refProperty == refProperty) {
				return intermediateObjectFieldInfoLeft;
			}
			if(intermediateObjectFieldInfoRight.refProperty == refProperty) {
				return intermediateObjectFieldInfoRight;
			}
			return null;
		}
	}
}
