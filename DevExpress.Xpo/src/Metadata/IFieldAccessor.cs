/*
 * Reads and writes one field's value on a given object instance.
 */
namespace DevExpress.Xpo.Metadata {
	using System;

	public interface IFieldAccessor {
		void SetValue(Object theObject, Object value);
		Object GetValue(Object theObject);
	}
}
