// Stand-in for the statement and sorting types of the persistence layer (DevExpress.Xpo.DB and
// DevExpress.Xpo.Generators): the insert, update and delete statements that ProcessingSave
// sends to the data layer, and the generators that build them from an object's members.
using System;
using System.Collections;
using DevExpress.Data.Filtering;
using DevExpress.Xpo.Helpers;
using DevExpress.Xpo.Metadata;
using DevExpress.Xpo.Metadata.Helpers;

namespace DevExpress.Xpo.DB {
    public static class DBColumn {
        public static bool IsStorableType(Type type) {
            if(type == null) return false;
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(DateTime) || type == typeof(Guid)
                || type == typeof(decimal) || type == typeof(byte[]) || type == typeof(TimeSpan);
        }
    }

    public enum SortingDirection { Ascending, Descending }

    /// <summary>
    /// This stub holds only a property name, while the library's SortProperty can also sort by a
    /// criteria expression.
    /// </summary>
    public class SortProperty {
        string propertyName;
        SortingDirection direction;
        public SortProperty(string propertyName, SortingDirection direction) {
            this.propertyName = propertyName;
            this.direction = direction;
        }
        public string PropertyName { get { return propertyName; } }
        public SortingDirection Direction { get { return direction; } }
    }

    public class SortingCollection : CollectionBase {
        public SortingCollection(params SortProperty[] properties) {
            if(properties != null) {
                foreach(SortProperty property in properties) Add(property);
            }
        }
        public void Add(SortProperty property) {
            List.Add(property);
        }
        public SortProperty this[int index] { get { return (SortProperty)List[index]; } }
    }

    public abstract class ModificationStatement {
        string table;
        XPClassInfo classInfo;
        ArrayList columns = new ArrayList();
        ArrayList values = new ArrayList();
        /// <summary>
        /// Here a statement is built from an XPClassInfo and takes its single table name from it,
        /// while the library's statements are built over a DBTable.
        /// </summary>
        protected ModificationStatement(XPClassInfo classInfo) {
            this.classInfo = classInfo;
            this.table = classInfo.TableName;
        }
        public string Table { get { return table; } }
        public XPClassInfo ClassInfo { get { return classInfo; } }
        public IList Columns { get { return columns; } }
        public IList Values { get { return values; } }
        public void AddValue(string column, object value) {
            columns.Add(column);
            values.Add(value);
        }
    }

    public class InsertStatement : ModificationStatement {
        object identityParameter;
        public InsertStatement(XPClassInfo classInfo) : base(classInfo) { }
        public object IdentityParameter { get { return identityParameter; } set { identityParameter = value; } }
    }

    public class UpdateStatement : ModificationStatement {
        object key;
        CriteriaOperator condition;
        public UpdateStatement(XPClassInfo classInfo, object key, CriteriaOperator condition) : base(classInfo) {
            this.key = key;
            this.condition = condition;
        }
        public object Key { get { return key; } }
        public CriteriaOperator Condition { get { return condition; } }
    }

    public class DeleteStatement : ModificationStatement {
        object key;
        public DeleteStatement(XPClassInfo classInfo, object key) : base(classInfo) {
            this.key = key;
        }
        public object Key { get { return key; } }
    }

    public class ModificationResult {
        object[] identities;
        public ModificationResult(object[] identities) {
            this.identities = identities;
        }
        public object[] Identities { get { return identities; } }
    }
}

namespace DevExpress.Xpo.Generators {
    using DevExpress.Xpo.DB;

    public class BatchWideDataHolder {
        ArrayList insertedObjects = new ArrayList();
        ArrayList deletedObjects = new ArrayList();
        SillyObjectDictionary identityParameters = new SillyObjectDictionary();
        public IEnumerable InsertedObjects { get { return insertedObjects; } }
        public IEnumerable DeletedObjects { get { return deletedObjects; } }
        public bool IsObjectAlreadyInserted(object theObject) {
            return insertedObjects.Contains(theObject);
        }
        public void RegisterInsertedObject(object theObject) {
            insertedObjects.Add(theObject);
        }
        public void RegisterDeletedObject(object theObject) {
            deletedObjects.Add(theObject);
        }
        /// <summary>
        /// The parameter that the insert of an object with an identity key fills with the key it
        /// makes, so that the later statements of the batch store that key.
        /// </summary>
        internal OperandValue CreateIdentityParameter(object theObject) {
            OperandValue parameter = new OperandValue();
            identityParameters[theObject] = parameter;
            return parameter;
        }
        /// <summary>The key of an object, or its identity parameter while the batch has not made it.</summary>
        internal object GetKey(XPClassInfo classInfo, object theObject) {
            object parameter = identityParameters[theObject];
            return parameter != null ? parameter : classInfo.GetId(theObject);
        }
    }

    public static class BaseObjectQueryGenerator {
        public static CriteriaOperator GetLockingCriteria(int version, XPMemberInfo lockField) {
            return new BinaryOperator(new OperandProperty(lockField.MappingField), new OperandValue(version), BinaryOperatorType.Equal);
        }
        /// <summary>
        /// The value stored for a member: a reference becomes the key of the referenced object (the
        /// identity parameter of one inserted in the batch) and an enum its number.
        /// </summary>
        public static object GetStoredValue(BatchWideDataHolder batchWideData, XPMemberInfo member, object theObject) {
            object value = member.GetValue(theObject);
            if(value == null) return null;
            if(member.ReferenceType != null) return batchWideData.GetKey(member.ReferenceType, value);
            if(value is Enum) return Convert.ToInt32(value);
            return value;
        }
        internal static void FillValues(BatchWideDataHolder batchWideData, ModificationStatement statement, object theObject, MemberInfoCollection properties) {
            foreach(XPMemberInfo member in properties) {
                statement.AddValue(member.MappingField, GetStoredValue(batchWideData, member, theObject));
            }
        }
    }

    public static class InsertQueryGenerator {
        /// <summary>
        /// This stub builds exactly one statement, for the class's own table. The library builds
        /// one statement for each table that the class and its mapped ancestors store members in.
        /// </summary>
        public static ArrayList GenerateInsert(XPDictionary dictionary, BatchWideDataHolder batchWideData, object theObject, MemberInfoCollection properties) {
            XPClassInfo classInfo = dictionary.GetClassInfo(theObject);
            InsertStatement statement = new InsertStatement(classInfo);
            XPMemberInfo key = classInfo.KeyProperty;
            MemberInfoCollection values = new MemberInfoCollection(classInfo);
            foreach(XPMemberInfo member in properties) {
                if(key.IsIdentity && ReferenceEquals(member, key)) continue;
                values.Add(member);
            }
            BaseObjectQueryGenerator.FillValues(batchWideData, statement, theObject, values);
            if(key.IsIdentity) statement.IdentityParameter = batchWideData.CreateIdentityParameter(theObject);
            ArrayList result = new ArrayList();
            result.Add(statement);
            return result;
        }
    }

    public static class UpdateQueryGenerator {
        public static ICollection GenerateUpdate(XPDictionary dictionary, BatchWideDataHolder batchWideData, object theObject, MemberInfoCollection properties) {
            return GenerateUpdate(dictionary, batchWideData, theObject, properties, null, null);
        }
        /// <summary>
        /// As with inserts, this stub returns a single statement for the class's own table rather
        /// than one per mapped table.
        /// </summary>
        public static ICollection GenerateUpdate(XPDictionary dictionary, BatchWideDataHolder batchWideData, object theObject, MemberInfoCollection properties, CriteriaOperator additionalCriteria, CriteriaOperator lockingCriteria) {
            XPClassInfo classInfo = dictionary.GetClassInfo(theObject);
            CriteriaOperator condition = GroupOperator.Combine(GroupOperatorType.And, additionalCriteria, lockingCriteria);
            UpdateStatement statement = new UpdateStatement(classInfo, batchWideData.GetKey(classInfo, theObject), condition);
            BaseObjectQueryGenerator.FillValues(batchWideData, statement, theObject, properties);
            ArrayList result = new ArrayList();
            result.Add(statement);
            return result;
        }
    }

    public class CollectionCriteriaPatcher {
        bool selectDeleted;
        object typesManager;
        public CollectionCriteriaPatcher(bool selectDeleted, object typesManager) {
            this.selectDeleted = selectDeleted;
            this.typesManager = typesManager;
        }
        public bool SelectDeleted { get { return selectDeleted; } }
    }
}
