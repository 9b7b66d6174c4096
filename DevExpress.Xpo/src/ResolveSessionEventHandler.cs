/*
 * Handler signature for events whose data is ResolveSessionEventArgs, with the usual sender
 * argument.
 */
namespace DevExpress.Xpo {
	public delegate void ResolveSessionEventHandler(object sender, ResolveSessionEventArgs e);
}
