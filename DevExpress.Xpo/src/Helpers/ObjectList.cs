/*
 * Wraps an ArrayList as an IList whose IndexOf matches items by reference identity rather than
 * Equals. Once a search runs on a list of more than TerminalSize items, IndexOf builds a
 * reference-keyed hash index of positions and fills it lazily. Positions below firstInvalidIndex
 * are trusted, and Insert, RemoveAt and the indexer setter lower that bound through
 * InvalidateIndexAt so that shifted positions get rescanned. Add and Remove are built on Insert
 * and IndexOf.
 */
using System;
using System.Collections;

namespace DevExpress.Xpo.Helpers {
	public class ObjectList: IList {
		public const int TerminalSize = 128;
		public IList List;
		private IDictionary _Index;
		/// <summary>
		/// Index entries for positions below this value are current; positions at or above it are
		/// rescanned by IndexOf when needed.
		/// </summary>
		int firstInvalidIndex;
		
		#region Constructors
		public ObjectList() : this(0) { }
		public ObjectList(int suggestedSize) {
			List = new ArrayList(suggestedSize);
			ClearIndex();
		}
		public ObjectList(ICollection fillBy) : this(fillBy.Count) {
			foreach(object o in fillBy)
				Add(o);
		}
		#endregion
		#region IList FULL Members
		public int Add(object value) {
			int index = Count;
			Insert(index, value);
			return index;
		}
		public void Clear() {
			List.Clear();
			ClearIndex();
		}
		public bool Contains(object value) {
			return IndexOf(value) >= 0;
		}
		void ClearIndex() {
			_Index = null;
			firstInvalidIndex = 0;
		}
		/// <summary>
		/// A change at the given index lowers the trusted bound to that index, and a bound of 0
		/// discards the index entirely. Otherwise the removed or replaced value's key is dropped.
		/// Insert passes null because no value leaves the list.
		/// </summary>
		void InvalidateIndexAt(int index, object valueForRemove) {
			if(firstInvalidIndex > index)
				firstInvalidIndex = index;
			if(firstInvalidIndex <= 0)
				_Index = null;
			if(_Index != null && valueForRemove != null)
				_Index.Remove(valueForRemove);
		}
		public int IndexOf(object value) {
			if(value == null || Count <= 0)
				return -1;
			if(ReferenceEquals(this[0], value))
				return 0;
			// The index is created only when a search runs with more than 128 items, and it is not
			// dropped if the list later shrinks.
			if(_Index == null && Count > TerminalSize) {
				_Index = new SillyObjectDictionary(Count);
				firstInvalidIndex = 0;
			}
			if(_Index == null) {
				for(int i = 0; i < Count; i++)
					if(ReferenceEquals(this[i], value))
						return i;
				return -1;
			}
			object found = _Index[value];
			// A cached position is used only if it lies below the trusted bound and still holds
			// the same reference; otherwise the scan below runs.
			if(found != null && (int)found < firstInvalidIndex && ReferenceEquals(this[(int)found], value))
				return (int)found;
			{
				// Each scanned item is recorded and the bound advances, stopping at the first
				// match. For example, a search of 200 items from bound 0 that finds its target at
				// 150 leaves the bound at 151.
				while(firstInvalidIndex < Count) {
					int currentIndex = firstInvalidIndex;
					_Index[this[currentIndex]] = currentIndex;
					firstInvalidIndex++;
					if(ReferenceEquals(this[currentIndex], value))
						return currentIndex;
				}
			}
			return -1;
		}
		public void Insert(int index, object value) {
			List.Insert(index, value);
			InvalidateIndexAt(index, null);
		}

		public bool IsFixedSize {
			get { return false; }
		}

		public bool IsReadOnly {
			get { return false; }
		}
		public void Remove(object value) {
			int index = IndexOf(value);
			if(index < 0)
				return;
			RemoveAt(index);
		}
		public void RemoveAt(int index) {
			object currentValue = this[index];
			List.RemoveAt(index);
			InvalidateIndexAt(index, currentValue);
		}
		public object this[int index] {
			get {
				return List[index];
			}
			set {
				object oldValue = this[index];
				List[index] = value;
				InvalidateIndexAt(index, oldValue);
			}
		}
		public void CopyTo(Array array, int index) {
			List.CopyTo(array, index);
		}
		public int Count {
			get { return List.Count; }
		}

		public bool IsSynchronized {
			get { return false; }
		}

		public object SyncRoot {
			get { return this; }
		}
		public IEnumerator GetEnumerator() {
			return List.GetEnumerator();
		}
		#endregion
	}
}
