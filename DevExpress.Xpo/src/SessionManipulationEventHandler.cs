/*
 * Declares the handler type for events that carry a sender and SessionManipulationEventArgs.
 */
namespace DevExpress.Xpo {
	using DevExpress.Data.Filtering;
	using DevExpress.Data.Filtering.Helpers;
	using DevExpress.Xpo.DB;
	using DevExpress.Xpo.Metadata;
	public delegate void SessionManipulationEventHandler(object sender, SessionManipulationEventArgs e);
}
