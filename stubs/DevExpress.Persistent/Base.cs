// Stand-in for DevExpress.Persistent.Base of the application host: class options, and the display
// text of an object.
using System;
using System.ComponentModel;
using System.Reflection;

namespace DevExpress.Persistent.Base {
    /// <summary>The class is listed in the main window's navigation.</summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public sealed class DefaultClassOptionsAttribute : Attribute {
        public DefaultClassOptionsAttribute() { }
    }

    /// <summary>Views of the class show no New, Save or Delete.</summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public sealed class SuppressActionsAttribute : Attribute {
        public SuppressActionsAttribute() { }
    }

    public static class ReflectionHelper {
        /// <summary>The value of the class's [DefaultProperty], else the object's ToString().</summary>
        public static string GetObjectDisplayText(object theObject) {
            if(theObject == null) return string.Empty;
            DefaultPropertyAttribute attribute = (DefaultPropertyAttribute)Attribute.GetCustomAttribute(theObject.GetType(), typeof(DefaultPropertyAttribute));
            if(attribute != null && attribute.Name != null) {
                object value = null;
                PropertyInfo property = theObject.GetType().GetProperty(attribute.Name);
                FieldInfo field = theObject.GetType().GetField(attribute.Name);
                if(property != null) value = property.GetValue(theObject, null);
                else if(field != null) value = field.GetValue(theObject);
                if(property != null || field != null) return value == null ? string.Empty : value.ToString();
            }
            return theObject.ToString();
        }
    }
}
