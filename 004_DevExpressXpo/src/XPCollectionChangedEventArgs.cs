namespace DevExpress.Xpo {
	public enum XPCollectionChangedType {
		BeforeAdd = 0,
		AfterAdd = 1,
		BeforeRemove = 2,
		AfterRemove = 3
	}

	public delegate void XPCollectionChangedEventHandler(object sender, XPCollectionChangedEventArgs e);   
}
