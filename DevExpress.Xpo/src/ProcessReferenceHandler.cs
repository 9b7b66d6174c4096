/*
 * Declares a callback type that takes an object and one member's XPMemberInfo metadata and returns
 * an object.
 */
namespace DevExpress.Xpo {
	using DevExpress.Data.Filtering;
	using DevExpress.Data.Filtering.Helpers;
	using DevExpress.Xpo;
	using DevExpress.Xpo.Exceptions;
	using DevExpress.Xpo.DB;
	using DevExpress.Xpo.Metadata;
	using DevExpress.Xpo.Metadata.Helpers;
	using DevExpress.Xpo.DB.Helpers;

	public delegate object ProcessReferenceHandler(object theObject, XPMemberInfo member);
}
