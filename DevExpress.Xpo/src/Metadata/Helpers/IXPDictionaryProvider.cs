/*
 * Base contract for any object that can hand out its metadata dictionary.
 */
namespace DevExpress.Xpo.Metadata.Helpers {
	public interface IXPDictionaryProvider {
		XPDictionary Dictionary { get;}
	}
}
