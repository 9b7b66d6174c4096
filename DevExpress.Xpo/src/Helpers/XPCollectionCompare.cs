/*
 * Builds chained IComparers that sort by a list of SortProperty columns, and provides a binary
 * search for an insert position. CreateComparer walks the columns from last to first and wraps
 * each new comparer around the previous one. As a result, the first column is compared first and
 * later columns only break ties. ThisComparer ends the chain, and GetPos searches a list already
 * ordered by such a chain.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Globalization;
using DevExpress.Data.Filtering.Exceptions;
using DevExpress.Xpo.DB;

namespace DevExpress.Xpo.Helpers {
	public class XPCollectionCompare {
		/// <summary>
		/// Returns 0 only for the same reference and 1 in every other case, whatever the argument
		/// order. Equal keys on distinct objects therefore never compare as less.
		/// </summary>
		private class ThisComparer : IComparer {
			public int Compare(object a, object b) {
				return ReferenceEquals(a, b) ? 0 : 1;
			}
		}
		private abstract class BaseComparer : IComparer {
			PropertyDescriptor pd;
			IComparer next;
			SortingDirection dir;
			protected abstract int Compare(object a, object b);
			#region IComparer Members
			public BaseComparer(PropertyDescriptor pd, IComparer next, SortingDirection dir) {
				this.pd = pd;
				this.next = next;
				this.dir = dir;
			}
			/// <summary>
			/// A tie is passed to the next comparer unchanged. A nonzero result is negated for
			/// every direction other than Ascending.
			/// </summary>
			int IComparer.Compare(object a, object b) {
				int result = Compare(pd.GetValue(a), pd.GetValue(b));
				if(result == 0)
					return next.Compare(a, b);
				else if(dir != SortingDirection.Ascending)
					return -result;
				return result;
			}
			#endregion
		}
		private sealed class DefaultComparer : BaseComparer {
			public DefaultComparer(PropertyDescriptor pd, IComparer next, SortingDirection dir)
				: base(pd, next, dir) { }
			protected override int Compare(object a, object b) {
				return Comparer.Default.Compare(a, b);
			}
		}
		private sealed class HashComparer : BaseComparer {
			public HashComparer(PropertyDescriptor pd, IComparer next, SortingDirection dir)
				: base(pd, next, dir) { }
			protected override int Compare(object a, object b) {
				// Orders by hash codes, which groups values but gives no meaningful order.
				// Comparer.Default places a null value before any hash.
				return Comparer.Default.Compare(a != null ? (object)a.GetHashCode() : null, b != null ? (object)b.GetHashCode() : null);
			}
		}
		private sealed class StringInSensitiveComparer : BaseComparer {
			CompareInfo info;
			public StringInSensitiveComparer(PropertyDescriptor pd, IComparer next, SortingDirection dir)
				: base(pd, next, dir) {
				info = CultureInfo.CurrentCulture.CompareInfo;
			}
			protected override int Compare(object a, object b) {
				// The values are cast to string, so the property must hold strings or null.
				return info.Compare((string)a, (string)b, CompareOptions.IgnoreCase);
			}
		}
		private sealed class StringComparer : BaseComparer {
			CompareInfo info;
			public StringComparer(PropertyDescriptor pd, IComparer next, SortingDirection dir)
				: base(pd, next, dir) {
				info = CultureInfo.CurrentCulture.CompareInfo;
			}
			protected override int Compare(object a, object b) {
				return info.Compare((string)a, (string)b, CompareOptions.None);
			}
		}
		public static IComparer CreateComparer(SortingCollection sortColumns, bool caseSensitive, PropertyDescriptorCollection props) {
			IComparer result = new ThisComparer();
			// The loop runs in reverse. For columns [Name, Age], the Age comparer wraps
			// ThisComparer first, then Name wraps Age, so Name is compared first.
			for(int i = sortColumns.Count; i-- > 0; ) {
				SortProperty sp = sortColumns[i];
				PropertyDescriptor pd = props.Find(sp.PropertyName, false);
				// The lookup is case-sensitive, and an unknown name throws
				// InvalidPropertyPathException.
				if(pd == null)
					throw new InvalidPropertyPathException(Res.GetString("MetaData_IncorrectPath", props.ToString(), sp.PropertyName));
				if(typeof(string) == pd.PropertyType) {
					if(!caseSensitive) {
						result = new StringInSensitiveComparer(pd, result, sp.Direction);
					} else {
						result = new StringComparer(pd, result, sp.Direction);
					}
				} else if(!typeof(IComparable).IsAssignableFrom(pd.PropertyType)) {
					result = new HashComparer(pd, result, sp.Direction);
				} else {
					result = new DefaultComparer(pd, result, sp.Direction);
				}
			}
			return result;
		}
		/// <summary>
		/// Returns the first position whose element does not compare less than obj, from 0 to
		/// Count, and 0 for an empty list. Trace for [1,3,5] and 4: n=3 gives d0=1 and n=1;
		/// objects[1]=3 is less, so pos becomes 2. Then n=1 gives n=0; objects[2]=5 is not less, so
		/// the result is 2.
		/// </summary>
		public static int GetPos(IComparer cmp, object obj, IList objects) {//binary search
			int pos;
			int n = objects.Count;
			pos = 0;
			while(n > 0) {
				int d0 = n & 1;
				n >>= 1;
				if(cmp.Compare(objects[pos + n], obj) < 0)
					pos += n + d0;
			}
			return pos;
		}
	}
}
