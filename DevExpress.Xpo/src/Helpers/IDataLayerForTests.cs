/*
 * Declares a disposable data layer that also acts as its own data layer provider and can clear its
 * database.
 */
namespace DevExpress.Xpo.Helpers {
	using System;
	using DevExpress.Data.Filtering;
	using DevExpress.Xpo;
	using DevExpress.Xpo.DB;
	using DevExpress.Xpo.Metadata;
	using DevExpress.Xpo.DB.Helpers;
	using DevExpress.Xpo.Metadata.Helpers;

	public delegate void HardResetDelegate();
	public interface IDataLayerForTests : IDataLayer, IDisposable, IDataLayerProvider {
		void ClearDatabase();
	}
}
