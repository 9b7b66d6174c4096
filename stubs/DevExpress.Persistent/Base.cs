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
        static readonly string[] DefaultMemberWords = { "Name", "Title", "Subject", "Caption", "Description" };
        /// <summary>
        /// The value of the class's default member: its [DefaultProperty], else the first public
        /// member whose name is or contains Name, Title, Subject, Caption or Description, in that
        /// order of priority. Without one, a persistent object gives its key and another object its
        /// ToString().
        /// </summary>
        public static string GetObjectDisplayText(object theObject) {
            if(theObject == null) return string.Empty;
            Type type = theObject.GetType();
            DefaultPropertyAttribute attribute = (DefaultPropertyAttribute)Attribute.GetCustomAttribute(type, typeof(DefaultPropertyAttribute));
            string name = attribute != null && attribute.Name != null ? attribute.Name : FindDefaultMember(type);
            if(name != null) {
                object value = null;
                PropertyInfo property = type.GetProperty(name);
                FieldInfo field = type.GetField(name);
                if(property != null) value = property.GetValue(theObject, null);
                else if(field != null) value = field.GetValue(theObject);
                if(property != null || field != null) return value == null ? string.Empty : value.ToString();
            }
            DevExpress.Xpo.IXPSimpleObject persistent = theObject as DevExpress.Xpo.IXPSimpleObject;
            if(persistent != null) return Convert.ToString(persistent.ClassInfo.KeyProperty.GetValue(theObject));
            return theObject.ToString();
        }
        static string FindDefaultMember(Type type) {
            foreach(string word in DefaultMemberWords) {
                foreach(PropertyInfo property in type.GetProperties()) {
                    if(property.Name.IndexOf(word) >= 0 && property.GetIndexParameters().Length == 0) return property.Name;
                }
                foreach(FieldInfo field in type.GetFields()) {
                    if(field.Name.IndexOf(word) >= 0) return field.Name;
                }
            }
            return null;
        }
    }
}
