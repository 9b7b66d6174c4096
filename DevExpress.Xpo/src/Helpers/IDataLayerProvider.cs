/*
 * Exposes a data layer alongside the metadata dictionary inherited from IXPDictionaryProvider, so
 * callers reach both through one object.
 */
namespace DevExpress.Xpo.Helpers {
	using DevExpress.Data.Filtering;
	using DevExpress.Xpo.DB;
	using DevExpress.Xpo.Metadata;
	using DevExpress.Xpo.DB.Helpers;
	using DevExpress.Xpo.Metadata.Helpers;


	public interface IDataLayerProvider : IXPDictionaryProvider {
		IDataLayer DataLayer { get;}
	}
}
