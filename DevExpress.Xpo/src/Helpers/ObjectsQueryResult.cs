/*
 * Holds an array of result collections that is given at construction and can be replaced through
 * Results.
 */
namespace DevExpress.Xpo.Helpers {
	using System.Collections;
	using DevExpress.Xpo.DB;
	using DevExpress.Xpo.Metadata;

	public class ObjectsQueryResult {
		private ICollection[] results;

		public ICollection[] Results {
			get { return results; }
			set { this.results = value; }
		}

		public ObjectsQueryResult(ICollection[] results) {
			this.results = results;
		}
	}
}
