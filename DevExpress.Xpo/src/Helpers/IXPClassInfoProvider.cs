/*
 * Exposes class metadata together with the dictionary inherited from IXPDictionaryProvider.
 */
namespace DevExpress.Xpo.Helpers {
	using DevExpress.Xpo;
	using DevExpress.Xpo.DB;
	using DevExpress.Xpo.Metadata;
	using DevExpress.Xpo.DB.Helpers;
	using DevExpress.Xpo.Metadata.Helpers;

	public interface IXPClassInfoProvider : IXPDictionaryProvider {
		XPClassInfo ClassInfo { get; }
	}
}
