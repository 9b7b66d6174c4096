/*
 * Turns a value taken from a criterion into its persistent form.
 */
namespace DevExpress.Xpo.Helpers {
	using DevExpress.Data.Filtering;

	public interface IPersistentValueExtractor {
		object ExtractPersistentValue(object criterionValue);
	}
}
