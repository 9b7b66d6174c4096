/*
 * Sort order choices with explicit values; None is zero, so default(SortDirection) means unsorted.
 */
namespace DevExpress.Xpo {
	public enum SortDirection { None = 0, Ascending = 1, Descending = 2 }
}
