/*
 * Handler signature for events whose data is SchemaInitEventArgs, with the usual sender argument.
 */
namespace DevExpress.Xpo {
	public delegate void SchemaInitEventHandler(object sender, SchemaInitEventArgs e);
}
