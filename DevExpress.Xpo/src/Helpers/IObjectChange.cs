/*
 * Lets an object receive change notifications through a handler-shaped method.
 */
namespace DevExpress.Xpo.Helpers {
	public interface IObjectChange {
		void OnObjectChanged(object sender, ObjectChangeEventArgs args);
	}
}
