/*
 * Declares a Skip or Rethrow choice and a handler type for server exception events.
 */
namespace DevExpress.Xpo {
	using DevExpress.Xpo.Exceptions;
	public enum ServerExceptionThrownAction {
		Skip = 0,
		Rethrow = 1
	}
	public delegate void ServerExceptionThrownEventHandler(object sender, ServerExceptionThrownEventArgs e);
}
