// Stand-in for small pieces of DevExpress.Data: the property-path exception, the grid group
// description and the licence provider base, which refuses every licence.
using System;
using System.ComponentModel;

namespace DevExpress.Data.Filtering.Exceptions {
    /// <summary>
    /// Small types that the other code refers to: a property-path exception, a group description
    /// for list rows, and a licence provider that refuses every licence.
    /// </summary>
    public class InvalidPropertyPathException : Exception {
        public InvalidPropertyPathException(string message) : base(message) { }
    }
}

namespace DevExpress.Data {
    public class ListSourceGroupInfo {
        object groupValue;
        int level;
        int childDataRowCount;
        public object GroupValue { get { return groupValue; } set { groupValue = value; } }
        public int Level { get { return level; } set { level = value; } }
        public int ChildDataRowCount { get { return childDataRowCount; } set { childDataRowCount = value; } }
    }
}

namespace DevExpress.Utils.About {
    public enum ProductKind { XPO }

    public abstract class DXLicenseProvider : LicenseProvider {
        protected DXLicenseProvider() { }
        protected abstract ProductKind Kind { get; }
        public override License GetLicense(LicenseContext context, Type type, object instance, bool allowExceptions) {
            if(allowExceptions)
                throw new LicenseException(type, instance, "No licence for " + Kind + " is available.");
            return null;
        }
    }
}
