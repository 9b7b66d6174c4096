/*
 * Describes collection change notifications: an enum says whether an add or remove is about to
 * happen or has happened, and the event args pair that kind with the affected object, both fixed
 * at construction.
 */
namespace DevExpress.Xpo {
	/// <summary>
	/// Values come in pairs: even numbers are the Before stages and odd numbers the matching After
	/// stages.
	/// </summary>
	public enum XPCollectionChangedType {
		BeforeAdd = 0,
		AfterAdd = 1,
		BeforeRemove = 2,
		AfterRemove = 3
	}

	public class XPCollectionChangedEventArgs : System.EventArgs {
		XPCollectionChangedType collectionChangedType;
		object changedObject;
		public XPCollectionChangedEventArgs(XPCollectionChangedType collectionChangedType, object changedObject) {
			this.collectionChangedType = collectionChangedType;
			this.changedObject = changedObject;
		}
		public XPCollectionChangedType CollectionChangedType { get { return collectionChangedType; } }
		public object ChangedObject { get { return changedObject; } }
	}

	public delegate void XPCollectionChangedEventHandler(object sender, XPCollectionChangedEventArgs e);   
}
