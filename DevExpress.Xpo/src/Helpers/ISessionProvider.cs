/*
 * Exposes a Session on top of the data layer and dictionary that IDataLayerProvider already
 * supplies.
 */
namespace DevExpress.Xpo.Helpers {
	using DevExpress.Data.Filtering;
	using DevExpress.Xpo;
	using DevExpress.Xpo.DB;
	using DevExpress.Xpo.Metadata;
	using DevExpress.Xpo.DB.Helpers;
	using DevExpress.Xpo.Metadata.Helpers;


	public interface ISessionProvider : IDataLayerProvider {
		Session Session { get;}
	}
}
