/*
 * Filters a collection of member infos so that only members passing a predicate are enumerated.
 * Each object is both the enumerable and its own enumerator. GetEnumerator returns the same
 * instance, so all loops over one object share a single position. Reset is delegated to the
 * enumerator of the wrapped collection.
 */
using System.Collections;
namespace DevExpress.Xpo.Metadata.Helpers {
	public abstract class MemberEnumeratorBase : IEnumerable, IEnumerator {
		protected abstract bool AcceptItem(XPMemberInfo subject);
		protected MemberEnumeratorBase(ICollection allMembers) {
			this.allMembers = allMembers.GetEnumerator();
		}
		IEnumerator allMembers;
		IEnumerator IEnumerable.GetEnumerator() {
			return this;
		}
		void IEnumerator.Reset() {
			allMembers.Reset();
		}
		object IEnumerator.Current { get { return allMembers.Current; } }
		/// <summary>
		/// Advances the wrapped enumerator until AcceptItem approves an item, so Current always
		/// shows an accepted member. Each item is cast to XPMemberInfo, which throws for any other
		/// item type.
		/// </summary>
		bool IEnumerator.MoveNext() {
			while(true) {
				if(!allMembers.MoveNext())
					return false;
				if(AcceptItem((XPMemberInfo)allMembers.Current))
					break;
			}
			return true;
		}
	}
	public sealed class PersistentMemberEnumerator : MemberEnumeratorBase {
		public PersistentMemberEnumerator(ICollection allMembers) : base(allMembers) { }
		protected override bool AcceptItem(XPMemberInfo subject) {
			// Persistent members that have a ValueParent are excluded.
			return subject.IsPersistent && subject.ValueParent == null;
		}
	}
	public sealed class CollectionMemberEnumerator : MemberEnumeratorBase {
		public CollectionMemberEnumerator(ICollection allMembers) : base(allMembers) { }
		protected override bool AcceptItem(XPMemberInfo subject) {
			return subject.IsCollection;
		}
	}
	public sealed class ObjectMemberEnumerator : MemberEnumeratorBase {
		public ObjectMemberEnumerator(ICollection allMembers) : base(allMembers) { }
		protected override bool AcceptItem(XPMemberInfo subject) {
			// Accepts persistent members that reference another persistent class.
			return subject.IsPersistent && subject.ReferenceType != null;
		}
	}
}
