/*
 * Builds persistence metadata for a CLR type by reflection and creates instances of it.
 * ReflectionClassInfo reads the type's own attributes and walks its fields and properties,
 * wrapping each in a ReflectionFieldInfo or ReflectionPropertyInfo that registers itself with the
 * owner through AddMember. Struct-typed members marked with PersistentAttribute are descended
 * into, so their inner members get dotted names and a value-parent link. Instances come from a
 * lazily chosen constructor wrapper, and member values are read and written through a lazily built
 * accessor. Both run either through cached emitted delegates or through plain reflection,
 * depending on XpoDefault.UseFastAccessors, and member access also maps a per-member null value to
 * and from null.
 */
using System;
using System.Collections;
using DevExpress.Xpo.Exceptions;
using System.Reflection;
using System.Reflection.Emit;


namespace DevExpress.Xpo.Metadata {
	public class ReflectionClassInfo : XPClassInfo {
		public delegate void CreateType(TypeBuilder builder);
		/// <summary>
		/// Signature shared by the emitted creator methods and the reflective fallback: both
		/// receive the session and the class info being instantiated, and each constructor wrapper
		/// decides which of them to pass on.
		/// </summary>
		delegate object CreatorDelegate(Session session, XPClassInfo ci);

		/// <summary>
		/// Creation strategy; CreateConstructor picks one implementation per class info and the
		/// Creator property keeps it.
		/// </summary>
		interface IConstructor {
			object Create(Session session, XPClassInfo ci);
		}
		/// <summary>
		/// Chosen for abstract types and for types with no matching constructor, so creation fails
		/// with SessionCtorAbsentException rather than a reflection error.
		/// </summary>
		class NullConstructor : IConstructor {
			#region IConstructor Members

			object IConstructor.Create(Session session, XPClassInfo classInfo) {
				throw new SessionCtorAbsentException(classInfo);
			}
			#endregion
		}
		public interface ICreator {
			object Create(Session session, XPClassInfo ci);
		}
		/// <summary>
		/// Wraps a parameterless constructor; the subclasses reuse its delegate caching and change
		/// only the loaded arguments and the run-time checks.
		/// </summary>
		class ConstructorWithoutSession : IConstructor, ICreator {
			/// <summary>
			/// Static cache keyed by ConstructorInfo and shared by all wrappers, so a given
			/// constructor has its IL emitted once; reads happen outside the lock, writes inside
			/// it.
			/// </summary>
			private static Hashtable creators = new Hashtable();
			private CreatorDelegate creator;
			private ConstructorInfo constr;
			protected CreatorDelegate Creator { get { return creator; } }
			protected ConstructorInfo Constr { get { return constr; } }
			public ConstructorWithoutSession(ConstructorInfo constr) {
				this.constr = constr;
				// Double-checked lookup: the unlocked read serves the common hit, and the second
				// read under the lock stops two threads from both emitting a method for the same
				// constructor.
				if(XpoDefault.UseFastAccessors) {
					creator = (CreatorDelegate)creators[Constr];
					if(creator == null) {
						lock(creators) {
							creator = (CreatorDelegate)creators[Constr];
							if(creator == null) {
								// The dynamic method is associated with the declaring type so
								// newobj can reach non-public constructors; its (Session,
								// XPClassInfo) signature matches CreatorDelegate even when the
								// constructor takes neither.
								DynamicMethod method = new DynamicMethod(string.Empty, typeof(object), new System.Type[] { typeof(Session), typeof(XPClassInfo) }, constr.DeclaringType);
								EmitCreator(method.GetILGenerator());
								creator = (CreatorDelegate)method.CreateDelegate(typeof(CreatorDelegate));
								creators[Constr] = creator;
							}
						}
					}
				}
				else {
					// Without fast accessors the delegate is bound to the virtual
					// InvokeConstructor, so each subclass's reflective call with its own argument
					// list is the one used.
					creator = new CreatorDelegate(InvokeConstructor);
				}
			}
			/// <summary>
			/// A parameterless constructor cannot receive a session, so an IXPSimpleObject type
			/// built this way is accepted only for Session.DefaultSession; any other session raises
			/// SessionCtorAbsentException before construction.
			/// </summary>
			protected virtual void CheckParameters(Session session, XPClassInfo ci) {
				if(session != Session.DefaultSession && typeof(IXPSimpleObject).IsAssignableFrom(ci.ClassType)) {
					throw new SessionCtorAbsentException(ci);
				}
			}
			protected virtual object InvokeConstructor(Session session, XPClassInfo ci) {
				return Constr.Invoke(null);
			}
			/// <summary>
			/// This entry point goes straight to the reflective invoke and does not run
			/// CheckParameters.
			/// </summary>
			object ICreator.Create(Session session, XPClassInfo ci) {
				return InvokeConstructor(session, ci);
			}
			/// <summary>
			/// Main creation path: the session is validated against the constructor's signature
			/// first, then the cached delegate runs.
			/// </summary>
			object IConstructor.Create(Session session, XPClassInfo ci) {
				CheckParameters(session, ci);
				return Creator(session, ci);
			}
			/// <summary>
			/// Hook for pushing constructor arguments before newobj; empty here because the target
			/// constructor takes none.
			/// </summary>
			protected virtual void EmitParameters(ILGenerator ilGenerator) {
			}
			/// <summary>
			/// Adds an ICreator.Create implementation with the same emitted body to a type being
			/// built.
			/// </summary>
			private void CreateCreator(TypeBuilder RelType) {
				RelType.AddInterfaceImplementation(typeof(ICreator));
				MethodBuilder meth = RelType.DefineMethod("Create",
					 MethodAttributes.Public | MethodAttributes.Virtual,
					 typeof(object),
					 new System.Type[] { typeof(Session), typeof(XPClassInfo) });
				ILGenerator ilGen = meth.GetILGenerator();
				EmitCreator(ilGen);
				RelType.DefineMethodOverride(meth, typeof(ICreator).GetMethod("Create"));
			}
			/// <summary>
			/// Emitted body: the arguments from EmitParameters, newobj on the wrapped constructor,
			/// then ret of the new object.
			/// </summary>
			private void EmitCreator(ILGenerator ilGenerator) {
				EmitParameters(ilGenerator);
				ilGenerator.Emit(OpCodes.Newobj, Constr);
				ilGenerator.Emit(OpCodes.Ret);
			}
		}
		/// <summary>
		/// Wraps a constructor whose first parameter is Session or a type derived from it.
		/// </summary>
		class Constructor : ConstructorWithoutSession {
			/// <summary>
			/// Declared type of the session parameter, or null when it is exactly Session, in which
			/// case no cast or instance check is needed.
			/// </summary>
			private Type sessionType;
			protected Type SessionType { get { return sessionType; } }
			protected override void EmitParameters(ILGenerator ilGenerator) {
				// Loads the session argument; the castclass is emitted only when SessionType is
				// non-null at the time of emission.
				ilGenerator.Emit(OpCodes.Ldarg_0);
				if(SessionType != null) {
					ilGenerator.Emit(OpCodes.Castclass, SessionType);
				}
			}
			protected override void CheckParameters(Session session, XPClassInfo ci) {
				// Rejects a session that is not an instance of a narrower parameter type, e.g. a
				// plain Session passed to a constructor declared to take a Session subclass.
				if(SessionType != null && !SessionType.IsInstanceOfType(session)) {
					throw new SessionCtorAbsentException(ci);
				}
			}
			protected override object InvokeConstructor(Session session, XPClassInfo ci) {
				return Constr.Invoke(new object[] { session });
			}
			public Constructor(ConstructorInfo constr) : base(constr) {
				sessionType = constr.GetParameters()[0].ParameterType;
				if(sessionType == typeof(Session))
					sessionType = null;
			}
		}
		/// <summary>
		/// Wraps a (Session, XPClassInfo) constructor; the class info argument is loaded after the
		/// session.
		/// </summary>
		sealed class ConstructorWithClassInfo : Constructor {
			public ConstructorWithClassInfo(ConstructorInfo constr) : base(constr) {}
			protected override void EmitParameters(ILGenerator ilGenerator) {
				base.EmitParameters(ilGenerator);
				ilGenerator.Emit(OpCodes.Ldarg_1);
			}
			protected override object InvokeConstructor(Session session, XPClassInfo ci) {
				return Constr.Invoke(new object[] { session, ci });
			}
		}

		Type classType;
		/// <summary>
		/// Name-to-member map built lazily by GetOwnMember; AddMember and DropCache set it to null
		/// so it is rebuilt from ownMembers on next use.
		/// </summary>
		IDictionary membersCache;
		IList ownMembers = new ArrayList();
		IConstructor creator;
		/// <summary>
		/// Class info of the CLR base type as the dictionary returned it in the constructor; member
		/// collection and DefaultMembersPersistence consult it.
		/// </summary>
		XPClassInfo baseClass;
		protected override void DropCache() {
			membersCache = null;
			base.DropCache();
		}
		/// <summary>
		/// Creates a member wrapper for each instance field and property of currentType; each
		/// wrapper registers itself with this class info in its own constructor, so nothing is
		/// added here directly. Struct members marked Persistent are descended into with
		/// DeclaredOnly, and their inner members get that member as value parent.
		/// </summary>
		private void InternalCollectMembers(Type currentType, XPMemberInfo currentValueParent, bool inherited) {
			BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
			// With a base class info, inherited members belong to it, so only members declared on
			// this type are taken; without one, inherited members are gathered here too.
			if(!inherited)
				flags |= BindingFlags.DeclaredOnly;
			// Every field gets a wrapper whatever its visibility; whether it is stored is decided
			// later by CanPersist.
			foreach(FieldInfo field in currentType.GetFields(flags)) {
				ReflectionFieldInfo member = new ReflectionFieldInfo(this, field, currentValueParent);
				if(member.IsStruct && member.HasAttribute(PersistentAttribute.AttributeType)) {
					this.InternalCollectMembers(member.MemberType, member, false);
				}
			}
			foreach(PropertyInfo prop in currentType.GetProperties(flags)) {
				try {
					MethodInfo getter = prop.GetGetMethod(true);
					// Write-only properties are skipped because no value can be read.
					if(getter == null)
						continue;
					MethodInfo setter = prop.GetSetMethod(true);
					// Indexers take parameters and cannot map to a single value.
					if(getter.GetParameters().Length > 0)
						continue;
					// A virtual accessor may override a property the base class info already
					// describes; skipping it keeps one member per name across the hierarchy.
					if(getter.IsVirtual || (setter != null && setter.IsVirtual)) {
						if(BaseClass != null && BaseClass.GetMember(prop.Name) != null) {
							continue;
						}
					}
					XPMemberInfo member = new ReflectionPropertyInfo(this, prop, currentValueParent);
					if(member.IsStruct && member.HasAttribute(PersistentAttribute.AttributeType)) {
						this.InternalCollectMembers(member.MemberType, member, false);
					}
				}
				catch(System.Security.SecurityException) { }
			}
		}
		private void CollectMembers(Type currentType) {
			InternalCollectMembers(classType, null, BaseClass == null);
		}
		public override void AddMember(XPMemberInfo newMember) {
			ownMembers.Add(newMember);
			// Clearing the map makes the next GetOwnMember rebuild it with the new member.
			membersCache = null;
			base.AddMember(newMember);
		}
		/// <summary>
		/// The map is filled in a local table and assigned only when complete, so membersCache is
		/// never left half filled; Hashtable.Add throws if two own members share a name, and an
		/// unknown name returns null.
		/// </summary>
		protected internal override XPMemberInfo GetOwnMember(string memberName) {
			if(membersCache == null) {
				Hashtable newMembersCache = new Hashtable();
				foreach(XPMemberInfo member in OwnMembers) {
					newMembersCache.Add(member.Name, member);
				}
				membersCache = newMembersCache;
			}
			return (XPMemberInfo)membersCache[memberName];
		}
		/// <summary>
		/// The base class info is resolved before members are collected because collection reads
		/// BaseClass; the class registers itself with the dictionary only after members, service
		/// members and checks are in place.
		/// </summary>
		public ReflectionClassInfo(Type classType, XPDictionary dictionary) : base(dictionary) {
			this.classType = classType;
			baseClass = Dictionary.QueryClassInfo(classType.BaseType);
			// Passing false takes only attributes declared on this type; inherited settings such
			// as DefaultMembersPersistence are reached through BaseClass.
			foreach(Attribute attr in classType.GetCustomAttributes(false)) {
				AddAttribute(attr);
			}
			CollectMembers(classType);
			InitServiceMembers();
			CheckMembers();
			Dictionary.AddClassInfo(this);
		}
		private IConstructor Creator {
			get {
				if(creator == null) {
					creator = CreateConstructor();
				}
				return creator;
			}
		}
		/// <summary>
		/// Preference order: (Session-derived, XPClassInfo-derived), then a single Session-derived
		/// parameter, then parameterless, with public and non-public constructors treated alike;
		/// each pass returns its first match. Example: a class with () and (Session) constructors
		/// gets a Constructor wrapper, so objects receive their session.
		/// </summary>
		IConstructor CreateConstructor() {
			if(ClassType.IsAbstract) {
				return new NullConstructor();
			}
			ConstructorInfo[] ctors = classType.GetConstructors(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
			foreach(ConstructorInfo ctor in ctors) {
				ParameterInfo[] parameters = ctor.GetParameters();
				if(parameters.Length == 2 && typeof(Session).IsAssignableFrom(parameters[0].ParameterType)
					&& typeof(XPClassInfo).IsAssignableFrom(parameters[1].ParameterType)) {
					return new ConstructorWithClassInfo(ctor);
				}
			}
			foreach(ConstructorInfo ctor in ctors) {
				ParameterInfo[] parameters = ctor.GetParameters();
				if(parameters.Length == 1 && typeof(Session).IsAssignableFrom(parameters[0].ParameterType)) {
					return new Constructor(ctor);
				}
			}
			foreach(ConstructorInfo ctor in ctors) {
				ParameterInfo[] parameters = ctor.GetParameters();
				if(parameters.Length == 0) {
					return new ConstructorWithoutSession(ctor);
				}
			}
			return new NullConstructor();
		}
		public override XPClassInfo BaseClass {
			get { return baseClass; }
		}
		public override ICollection OwnMembers { get { return ownMembers; } }
		public override string FullName { get { return ReflectionDictionary.GetFullName(classType); } }
		/// <summary>
		/// Keeps the simple name before the first comma of the assembly display name, e.g.
		/// "MyApp.Model, Version=..." gives "MyApp.Model"; a name without a comma is returned
		/// whole.
		/// </summary>
		public override string AssemblyName {
			get {
				string result = ClassType.Assembly.FullName;
				int pos = result.IndexOf(',');
				if(pos > 0) {
					result = result.Substring(0, pos).TrimEnd();
				}
				return result;
			}
		}
		protected override string GetDefaultTableName() {
			return ClassType.Name;
		}
		/// <summary>
		/// Generic types are not persisted: marking one Persistent raises
		/// InvalidOperationException, otherwise it is just skipped. Non-generic types persist
		/// unless marked NonPersistent.
		/// </summary>
		protected override bool CanPersist {
			get {
				if(classType.IsGenericType || classType.IsGenericTypeDefinition) {
					if(HasAttribute(PersistentAttribute.AttributeType)) {
						throw new InvalidOperationException(Res.GetString("Metadata_CantPersistGenericType", classType.FullName));
					} else {
						return false;
					}
				}
				return !HasAttribute(NonPersistentAttribute.AttributeType);
			}
		}
		public override Type ClassType { get { return classType; } }
		/// <summary>
		/// The new object is checked: an IXPSimpleObject must report the session and the class info
		/// it was asked for, which catches constructors that ignore or replace those arguments.
		/// Other results are returned without checks.
		/// </summary>
		protected internal override object CreateObjectInstance(Session session, XPClassInfo instantiationClassInfo) {
			object result = Creator.Create(session, instantiationClassInfo);
			IXPSimpleObject simpleResult = result as IXPSimpleObject;
			if(simpleResult != null) {
				if(simpleResult.Session != session) {
					throw new SessionMixingException(session, simpleResult);
				}
				if(simpleResult.ClassInfo != instantiationClassInfo) {
					throw new InvalidOperationException(string.Format("The {0} object belongs to {1} class info; {2} expected", simpleResult, simpleResult.ClassInfo, instantiationClassInfo));
				}
			}
			return result;
		}
		/// <summary>
		/// Walks up ReflectionClassInfo base classes until one carries
		/// DefaultMembersPersistenceAttribute; falls back to Default when the chain ends or a base
		/// is another kind of class info.
		/// </summary>
		public DefaultMembersPersistence DefaultMembersPersistence {
			get {
				DefaultMembersPersistenceAttribute attr = (DefaultMembersPersistenceAttribute)FindAttributeInfo(typeof(DefaultMembersPersistenceAttribute));
				if(attr == null) {
					ReflectionClassInfo baseInfo = BaseClass as ReflectionClassInfo;
					if(baseInfo == null) {
						return DevExpress.Xpo.DefaultMembersPersistence.Default;
					}
					return baseInfo.DefaultMembersPersistence;
				}
				return attr.DefaultMembersPersistence;
			}
		}
	}

	/// <summary>
	/// Base for field and property metadata: holds the dotted name and value-parent link, picks an
	/// accessor, and maps the per-member null value to and from null.
	/// </summary>
	public abstract class ReflectionMemberInfo : XPMemberInfo, IFieldAccessor {
		#region Accessors
		delegate object GetValueDelegate(object obj);
		delegate void SetValueDelegate(object obj, object value);
		/// <summary>
		/// Accessor that calls the emitted getter and setter dynamic methods.
		/// </summary>
		class DelegateFieldAccessor : IFieldAccessor {
			private GetValueDelegate get;
			private SetValueDelegate set;
			public DelegateFieldAccessor(GetValueDelegate get, SetValueDelegate set) {
				this.get = get;
				this.set = set;
			}
			public void SetValue(object theObject, object value) {
				set(theObject, value);
			}
			public object GetValue(object theObject) {
				return get(theObject);
			}
		}
		/// <summary>
		/// Reaches a member nested in a struct: reads the parent struct from the owning object,
		/// then the inner value from that struct.
		/// </summary>
		sealed class ValueParentAccessor : IFieldAccessor {
			private XPMemberInfo valueParent;
			private IFieldAccessor accessor;
			#region IFieldAccessor Members
			object IFieldAccessor.GetValue(object theObject) {
				return accessor.GetValue(valueParent.GetValue(theObject));
			}
			/// <summary>
			/// The parent struct comes back boxed apart from the owner, so after the inner accessor
			/// changes that box it is stored back into the owner; without this write the change
			/// would not reach the object.
			/// </summary>
			void IFieldAccessor.SetValue(object theObject, object theValue) {
				object parentObject = valueParent.GetValue(theObject);
				accessor.SetValue(parentObject, theValue);
				valueParent.SetValue(theObject, parentObject);
			}
			#endregion
			public ValueParentAccessor(XPMemberInfo valueParent, IFieldAccessor accessor) {
				this.valueParent = valueParent;
				this.accessor = accessor;
			}
			public IFieldAccessor Accessor { get { return accessor; } }
		}
		/// <summary>
		/// Fast accessors keyed by MemberInfo, with the same double-checked locking as the
		/// constructor cache.
		/// </summary>
		private static Hashtable accessors = new Hashtable();
		private IFieldAccessor fieldAccessor;
		/// <summary>
		/// Built once per member. With fast accessors a getter and setter are emitted; otherwise
		/// the member itself is the accessor through its reflective IFieldAccessor implementation.
		/// Members inside a struct are wrapped last in ValueParentAccessor, so the inner accessor
		/// is given the boxed parent struct, not the owning object.
		/// </summary>
		private void CreateAccessor() {
			IFieldAccessor result;
			if(XpoDefault.UseFastAccessors) {
				result = (IFieldAccessor)accessors[Info];
				if(result == null) {
					lock(accessors) {
						result = (IFieldAccessor)accessors[Info];
						if(result == null) {
							// The last argument skips visibility checks so private fields and
							// accessors can be reached.
							DynamicMethod getter = new DynamicMethod(string.Empty, typeof(object), new Type[] { typeof(object) }, Info.DeclaringType, true);
							CreateGetter(getter.GetILGenerator());
							DynamicMethod setter = new DynamicMethod(string.Empty, typeof(void), new Type[] { typeof(object), typeof(object) }, Info.DeclaringType, true);
							CreateSetter(setter.GetILGenerator());
							result = new DelegateFieldAccessor(
								(GetValueDelegate)getter.CreateDelegate(typeof(GetValueDelegate)),
								(SetValueDelegate)setter.CreateDelegate(typeof(SetValueDelegate))
							);
							accessors[Info] = result;
						}
					}
				}
			}
			else {
				result = this;
			}
			if(ValueParent != null) {
				result = new ValueParentAccessor(ValueParent, result);
			}
			fieldAccessor = result;
		}
		private void CreateAcc(TypeBuilder RelType) {
			RelType.AddInterfaceImplementation(typeof(IFieldAccessor));
			MethodBuilder meth = RelType.DefineMethod("GetValue",
				 MethodAttributes.Public | MethodAttributes.Virtual,
				 typeof(object), new System.Type[] { typeof(object) });
			ILGenerator ilGen = meth.GetILGenerator();
			CreateGetter(ilGen);
			RelType.DefineMethodOverride(meth, typeof(IFieldAccessor).GetMethod("GetValue"));
			meth = RelType.DefineMethod("SetValue",
								MethodAttributes.Public | MethodAttributes.Virtual,
								null, new System.Type[] { typeof(object), typeof(object) });
			ilGen = meth.GetILGenerator();
			CreateSetter(ilGen);
			RelType.DefineMethodOverride(meth, typeof(IFieldAccessor).GetMethod("SetValue"));
		}
		/// <summary>
		/// Emitted setter: for a non-nullable value type a null value jumps to ret, leaving the
		/// member unchanged. The target is unboxed in place when it is a boxed parent struct,
		/// otherwise cast to the declaring type; the value is unboxed and copied for value types or
		/// cast otherwise before EmitSetter stores it. Read-only members get only ret.
		/// </summary>
		private void CreateSetter(ILGenerator ilGenerator) {
			Label lblExit = ilGenerator.DefineLabel();
			if(!IsReadOnly) {
				if(MemberType.IsValueType && System.Nullable.GetUnderlyingType(MemberType) == null) {
					ilGenerator.Emit(OpCodes.Ldarg_1);
					ilGenerator.Emit(OpCodes.Brfalse_S, lblExit);
				}
				ilGenerator.Emit(OpCodes.Ldarg_0);
				if(ValueParent != null) {
					ilGenerator.Emit(OpCodes.Unbox, ValueParent.MemberType);
				} else {
					ilGenerator.Emit(OpCodes.Castclass, Info.DeclaringType);
				}
				ilGenerator.Emit(OpCodes.Ldarg_1);
				if(MemberType.IsValueType) {
					ilGenerator.Emit(OpCodes.Unbox, MemberType);
					ilGenerator.Emit(OpCodes.Ldobj, MemberType);
				} else {
					ilGenerator.Emit(OpCodes.Castclass, MemberType);
				}
				EmitSetter(ilGenerator);
			}
			ilGenerator.MarkLabel(lblExit);
			ilGenerator.Emit(OpCodes.Ret);
		}
		/// <summary>
		/// Emitted getter: a boxed parent struct is copied into a local and its address is passed,
		/// since field loads and method calls on a struct need an address; value-type results are
		/// boxed to return object.
		/// </summary>
		private void CreateGetter(ILGenerator ilGenerator) {
			ilGenerator.Emit(OpCodes.Ldarg_0);
			if(ValueParent != null) {
				LocalBuilder lb = ilGenerator.DeclareLocal(ValueParent.MemberType);
				ilGenerator.Emit(OpCodes.Unbox, ValueParent.MemberType);
				ilGenerator.Emit(OpCodes.Ldobj, ValueParent.MemberType);
				ilGenerator.Emit(OpCodes.Stloc_0, lb);
				ilGenerator.Emit(OpCodes.Ldloca_S, lb);
			} else {
				ilGenerator.Emit(OpCodes.Castclass, Info.DeclaringType);
			}
			EmitGetter(ilGenerator);
			if(MemberType.IsValueType) {
				ilGenerator.Emit(OpCodes.Box, MemberType);
			}
			ilGenerator.Emit(OpCodes.Ret);
		}
		#endregion
		/// <summary>
		/// Sentinel meaning the null value is not yet computed; a separate object is needed because
		/// null is itself a possible null value.
		/// </summary>
		private static object emptyNullValue = new object();
		private object nullValue = emptyNullValue;
		string name;
		protected abstract MemberInfo Info { get; }

		/// <summary>
		/// Adds this member to the sub-member list of every ancestor value parent, not just the
		/// nearest, so each level of nested structs lists it. The name is qualified by the parent's
		/// name, e.g. field X under member Point gives "Point.X".
		/// </summary>
		protected ReflectionMemberInfo(XPClassInfo owner, MemberInfo info, XPMemberInfo valueParent, bool isReadOnly) : base(owner, isReadOnly) {
			this.valueParent = valueParent;
			ReflectionMemberInfo parent = valueParent as ReflectionMemberInfo;
			while(parent != null) {
				// EmptyList is a shared placeholder, so a private list replaces it before the
				// first add.
				if(parent.subMembersArray == XPMemberInfo.EmptyList) {
					parent.subMembersArray = new ArrayList(4);
				}
				parent.subMembersArray.Add(this);
				parent = parent.valueParent as ReflectionMemberInfo;
			}
			this.name = valueParent == null ? info.Name : this.valueParent.Name + '.' + info.Name;
		}
		protected abstract void EmitGetter(ILGenerator ilGenerator);
		protected abstract void EmitSetter(ILGenerator ilGenerator);
		/// <summary>
		/// Value stored in place of null: the NullValue attribute's value when present, otherwise
		/// DateTime(0) for DateTime members, otherwise null.
		/// </summary>
		private object GetNullValue() {
			NullValueAttribute attr = (NullValueAttribute)FindAttributeInfo(typeof(NullValueAttribute));
			if(attr == null) {
				if(MemberType == typeof(DateTime)) {
					return new DateTime(0);
				}
				return null;
			}
			return attr.Value;
		}
		private IFieldAccessor Accessor {
			get {
				if(fieldAccessor == null) {
					CreateAccessor();
				}
				return fieldAccessor;
			}
		}
		/// <summary>
		/// Resets to the sentinel so the null value is recomputed from attributes on next access.
		/// </summary>
		protected override void DropCache() {
			nullValue = emptyNullValue;
			base.DropCache();
		}
		object NullValue {
			get {
				object result = nullValue;
				if(emptyNullValue == result) {
					result = GetNullValue();
					nullValue = result;
				}
				return result;
			}
		}
		public override string Name {
			get {
				return name;
			}
		}
		/// <summary>
		/// Returns target when this is targetMember; otherwise resolves the value parent from
		/// target first and reads this member from that result with the inner accessor. A value
		/// equal to the null value becomes null.
		/// </summary>
		public override object GetConst(object target, XPMemberInfo targetMember) {
			if(this == targetMember) {
				return target;
			}
			object result = valueParent == null ? target : ((ValueParentAccessor)Accessor).Accessor.GetValue(valueParent.GetConst(target, targetMember));
			if(result != null && result.Equals(NullValue)) {
				result = null;
			}
			return result;
		}
		/// <summary>
		/// A stored value equal to NullValue reads as null; e.g. a DateTime member without the
		/// attribute holding DateTime(0) returns null.
		/// </summary>
		public override object GetValue(object theObject) {
			object val = Accessor.GetValue(theObject);
			if(val != null && val.Equals(NullValue)) {
				return null;
			}
			return val;
		}
		/// <summary>
		/// Mirror of GetValue: null is written as NullValue, so a DateTime member receives
		/// DateTime(0); read-only members ignore the call.
		/// </summary>
		public override void SetValue(object theObject, object theValue) {
			if(!IsReadOnly)
				Accessor.SetValue(theObject, theValue == null ? NullValue : theValue);
		}
		/// <summary>
		/// Nested members join the parent's mapping field and their own name with no separator,
		/// e.g. parent mapping Point and field X give PointX.
		/// </summary>
		protected override string GetDefaultMappingField() {
			if(valueParent == null) {
				return Info.Name;
			}
			return valueParent.MappingField + Info.Name;
		}
		/// <summary>
		/// A value type counts as a struct only if its storage type is not a directly storable
		/// column type; such members can be descended into during member collection.
		/// </summary>
		public override bool IsStruct {
			get {
				return MemberType.IsValueType && !DevExpress.Xpo.DB.DBColumn.IsStorableType(StorageType);
			}
		}
	}
	public sealed class ReflectionPropertyInfo : ReflectionMemberInfo, IFieldAccessor {
		private PropertyInfo info;
		protected override MemberInfo Info { get { return info; } }
		/// <summary>
		/// Virtual accessors are called with callvirt, others with call.
		/// </summary>
		protected override void EmitGetter(ILGenerator ilGenerator) {
			MethodInfo getter = info.GetGetMethod(true);
			ilGenerator.Emit(getter.IsVirtual ? OpCodes.Callvirt : OpCodes.Call, getter);
		}
		protected override void EmitSetter(ILGenerator ilGenerator) {
			MethodInfo setter = info.GetSetMethod(true);
			ilGenerator.Emit(setter.IsVirtual ? OpCodes.Callvirt : OpCodes.Call, setter);
		}
		/// <summary>
		/// Read-only when the property has no setter. Inherited attributes are included, and the
		/// member adds itself to its owner as the last step.
		/// </summary>
		public ReflectionPropertyInfo(XPClassInfo owner, PropertyInfo pinfo, XPMemberInfo valueParent) : base(owner, pinfo, valueParent, !pinfo.CanWrite) {
			info = pinfo;
			foreach(Attribute attr in info.GetCustomAttributes(true)) {
				AddAttribute(attr);
			}
			Owner.AddMember(this);
		}
		public override bool IsPublic {
			get {
				// GetAccessors() returns only public accessors, so the property counts as public
				// when either accessor is public.
				return info.GetAccessors().Length > 0;
			}
		}
		/// <summary>
		/// First decision wins: Persistent forces persistence except for structs nested in another
		/// struct; OnlyDeclaredAsPersistent excludes everything else; then NonPersistent, aliases,
		/// properties also found on the declaring type's base, and those lacking a public getter or
		/// setter are excluded. The rest persist if the storage type is a column type or one the
		/// dictionary can describe.
		/// </summary>
		protected override bool CanPersist {
			get {
				if(HasAttribute(PersistentAttribute.AttributeType)) {
					return !IsStruct || ValueParent == null;
				}
				if(Owner is ReflectionClassInfo && ((ReflectionClassInfo)Owner).DefaultMembersPersistence == DefaultMembersPersistence.OnlyDeclaredAsPersistent) {
					return false;
				}
				if(HasAttribute(NonPersistentAttribute.AttributeType)) {
					return false;
				}
				if(IsAliased) {
					return false;
				}
				if(info.DeclaringType.BaseType.GetProperty(Name) != null) {
					return false;
				}
				if(info.GetGetMethod() == null) {
					return false;
				}
				if(info.GetSetMethod() == null) {
					return false;
				}
				if(DevExpress.Xpo.DB.DBColumn.IsStorableType(StorageType)) {
					return true;
				}
				if(Owner.Dictionary.CanGetClassInfoByType(StorageType)) {
					return true;
				}
				return false;
			}
		}
		public override Type MemberType { get { return info.PropertyType; } }
		/// <summary>
		/// Reflective access used when the member is its own accessor.
		/// </summary>
		object IFieldAccessor.GetValue(object theObject) {
			return info.GetValue(theObject, null);
		}
		void IFieldAccessor.SetValue(object theObject, object theValue) {
			info.SetValue(theObject, theValue, null);
		}
	}
	public sealed class ReflectionFieldInfo : ReflectionMemberInfo, IFieldAccessor {
		/// <summary>
		/// Single-element array passed to the FormatterServices calls.
		/// </summary>
		private MemberInfo[] infoArray;
		private FieldInfo info;
		protected override MemberInfo Info { get { return info; } }
		protected override void EmitGetter(ILGenerator ilGenerator) {
			ilGenerator.Emit(OpCodes.Ldfld, info);
		}
		protected override void EmitSetter(ILGenerator ilGenerator) {
			ilGenerator.Emit(OpCodes.Stfld, info);
		}
		/// <summary>
		/// readonly fields become read-only members.
		/// </summary>
		public ReflectionFieldInfo(XPClassInfo owner, FieldInfo finfo, XPMemberInfo valueParent) : base(owner, finfo, valueParent, finfo.IsInitOnly) {
			info = finfo;
			infoArray = new MemberInfo[] { info };
			foreach(Attribute attr in info.GetCustomAttributes(true)) {
				AddAttribute(attr);
			}
			Owner.AddMember(this);
		}
		/// <summary>
		/// Same order as for properties, but visibility comes from the field: non-public and
		/// readonly fields are excluded unless marked Persistent.
		/// </summary>
		protected override bool CanPersist {
			get {
				if(HasAttribute(PersistentAttribute.AttributeType)) {
					return !IsStruct || ValueParent == null;
				}
				if(Owner is ReflectionClassInfo && ((ReflectionClassInfo)Owner).DefaultMembersPersistence == DefaultMembersPersistence.OnlyDeclaredAsPersistent) {
					return false;
				}
				if(HasAttribute(NonPersistentAttribute.AttributeType)) {
					return false;
				}
				if(IsAliased) {
					return false;
				}
				if(!info.IsPublic) {
					return false;
				}
				if(info.IsInitOnly) {
					return false;
				}
				if(DevExpress.Xpo.DB.DBColumn.IsStorableType(StorageType)) {
					return true;
				}
				if(Owner.Dictionary.CanGetClassInfoByType(StorageType)) {
					return true;
				}
				return false;
			}
		}
		public override bool IsPublic { get { return info.IsPublic; } }
		public override Type MemberType { get { return info.FieldType; } }
		/// <summary>
		/// With fast accessors enabled this reads through FormatterServices.GetObjectData instead
		/// of FieldInfo.GetValue.
		/// </summary>
		object IFieldAccessor.GetValue(object theObject) {
			if(!XpoDefault.UseFastAccessors)
				return info.GetValue(theObject);
			else
				return GetValueFast(theObject);
		}
		private object GetValueFast(object theObject) {
			return(System.Runtime.Serialization.FormatterServices.GetObjectData(theObject, infoArray)[0]);
		}
		/// <summary>
		/// Null values go through FieldInfo.SetValue; non-null values use PopulateObjectMembers
		/// when fast accessors are enabled.
		/// </summary>
		void IFieldAccessor.SetValue(object theObject, object theValue) {
			if(theValue != null && XpoDefault.UseFastAccessors)
				SetValueFast(theObject, theValue);
			else
				info.SetValue(theObject, theValue);
		}
		private void SetValueFast(object theObject, object theValue) {
			System.Runtime.Serialization.FormatterServices.PopulateObjectMembers(theObject, infoArray, new object[] { theValue });
		}
	}
}
