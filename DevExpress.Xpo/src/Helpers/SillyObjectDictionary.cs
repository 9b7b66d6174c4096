/*
 * A Hashtable keyed by reference identity: equal but distinct objects get separate entries.
 * XPBaseObject keys hash with BaseGetHashCode and all other keys with their own GetHashCode.
 */
using System;
using System.Collections;

namespace DevExpress.Xpo.Helpers {
	public class SillyObjectDictionary : Hashtable {
		class SillyObjectEqualityComparer : IEqualityComparer {
			bool IEqualityComparer.Equals(object x, object y) {
				return ReferenceEquals(x, y);
			}
			int IEqualityComparer.GetHashCode(object obj) {
				XPBaseObject wrapedByXPO = obj as XPBaseObject;
				if(wrapedByXPO == null)
					return obj.GetHashCode();
				return wrapedByXPO.BaseGetHashCode();
			}
		}
		public SillyObjectDictionary() : base(new SillyObjectEqualityComparer()) { }
		public SillyObjectDictionary(int capacity)
			: base(capacity, new SillyObjectEqualityComparer()) {
		}
	}
}
