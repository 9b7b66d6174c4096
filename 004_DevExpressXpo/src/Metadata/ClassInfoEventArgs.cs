namespace DevExpress.Xpo.Metadata {
	using System;
	public delegate void ClassInfoEventHandler(Object sender, ClassInfoEventArgs e);
}
