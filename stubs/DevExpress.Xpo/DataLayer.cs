// Stand-in for the data layer of the persistence layer (DevExpress.Xpo): in-memory tables, one per
// persistent class, held in a System.Data.DataSet and written to the XML file that the connection
// string names. No SQL server is involved.
using System;
using System.Collections;
using System.Data;
using System.IO;
using DevExpress.Data.Filtering;
using DevExpress.Data.Filtering.Helpers;
using DevExpress.Xpo.DB;
using DevExpress.Xpo.Exceptions;
using DevExpress.Xpo.Metadata;

namespace DevExpress.Xpo {
    public interface IDataLayer {
        XPDictionary Dictionary { get; }
        void UpdateSchema(XPClassInfo[] classes);
        ModificationResult ModifyData(params ModificationStatement[] statements);
        /// <summary>Each entry is { table name, class full name, assembly name }.</summary>
        ICollection GetStoredClasses();
        IList SelectRows(string tableName);
        IDictionary SelectRow(string tableName, string keyColumn, object key);
    }

    public class SimpleDataLayer : IDataLayer {
        const string ClassesTable = "XPObjectType";
        XPDictionary dictionary;
        string fileName;
        DataSet data = new DataSet("Data");

        sealed class RowDescriptor : EvaluatorContextDescriptorDefault {
            public override object GetPropertyValue(object source, EvaluatorProperty propertyPath) {
                object value = ((DataRow)source)[propertyPath.PropertyPath];
                return value == DBNull.Value ? null : value;
            }
        }

        /// <summary>
        /// The library's SimpleDataLayer wraps a data store. This one loads its whole DataSet,
        /// schema included, from the file if it exists and rewrites the file after each change.
        /// With a null file name, data stays in memory only.
        /// </summary>
        public SimpleDataLayer(XPDictionary dictionary, string fileName) {
            this.dictionary = dictionary;
            this.fileName = fileName;
            if(fileName != null && File.Exists(fileName)) {
                data.ReadXml(fileName, XmlReadMode.ReadSchema);
                data.AcceptChanges();
            }
            if(!data.Tables.Contains(ClassesTable)) {
                DataTable classes = data.Tables.Add(ClassesTable);
                classes.Columns.Add("TableName", typeof(string));
                classes.Columns.Add("TypeName", typeof(string));
                classes.Columns.Add("AssemblyName", typeof(string));
            }
        }
        public XPDictionary Dictionary { get { return dictionary; } }
        public string FileName { get { return fileName; } }

        static Type GetColumnType(XPMemberInfo member) {
            Type type = member.ReferenceType != null ? member.ReferenceType.KeyProperty.StorageType : member.StorageType;
            if(type.IsEnum) return typeof(int);
            return DBColumn.IsStorableType(type) ? type : typeof(string);
        }
        public void UpdateSchema(XPClassInfo[] classes) {
            bool changed = false;
            foreach(XPClassInfo ci in classes) {
                if(!ci.IsPersistent) continue;
                DataTable table = data.Tables[ci.TableName];
                if(table == null) {
                    table = data.Tables.Add(ci.TableName);
                    data.Tables[ClassesTable].Rows.Add(ci.TableName, ci.FullName, ci.AssemblyName);
                    changed = true;
                }
                foreach(XPMemberInfo member in ci.PersistentProperties) {
                    if(table.Columns.Contains(member.MappingField)) continue;
                    table.Columns.Add(member.MappingField, GetColumnType(member));
                    changed = true;
                }
            }
            if(changed) {
                data.AcceptChanges();
                Write();
            }
        }
        void Write() {
            if(fileName != null) data.WriteXml(fileName, XmlWriteMode.WriteSchema);
        }
        /// <summary>A value as stored: the key that an identity parameter holds, and DBNull for null.</summary>
        static object ToDb(object value) {
            if(value is OperandValue) value = ((OperandValue)value).Value;
            return value == null ? DBNull.Value : value;
        }
        public ModificationResult ModifyData(params ModificationStatement[] statements) {
            ArrayList identities = new ArrayList();
            try {
                foreach(ModificationStatement statement in statements) {
                    DataTable table = data.Tables[statement.Table];
                    InsertStatement insert = statement as InsertStatement;
                    if(insert != null) {
                        DataRow row = table.NewRow();
                        for(int i = 0; i < statement.Columns.Count; i++) row[(string)statement.Columns[i]] = ToDb(statement.Values[i]);
                        if(insert.IdentityParameter != null) {
                            string keyColumn = statement.ClassInfo.KeyProperty.MappingField;
                            // Identity keys are counted here as one more than the largest key
                            // already in the table, starting at 1, so keys 1 and 4 give 5. The
                            // library leaves identity keys to the database.
                            int next = 1;
                            foreach(DataRow other in table.Rows) next = Math.Max(next, (int)other[keyColumn] + 1);
                            row[keyColumn] = next;
                            ((OperandValue)insert.IdentityParameter).Value = next;
                            identities.Add(insert.IdentityParameter);
                        }
                        table.Rows.Add(row);
                        continue;
                    }
                    UpdateStatement update = statement as UpdateStatement;
                    if(update != null) {
                        DataRow row = FindRow(table, statement.ClassInfo.KeyProperty.MappingField, ToDb(update.Key));
                        if(row == null || !new ExpressionEvaluatorCore(true).Fit(new EvaluatorContext(new RowDescriptor(), row), update.Condition))
                            throw new LockingException();
                        for(int i = 0; i < statement.Columns.Count; i++) row[(string)statement.Columns[i]] = ToDb(statement.Values[i]);
                        continue;
                    }
                    // Deleting a key that has no row does nothing here.
                    DataRow deleted = FindRow(table, statement.ClassInfo.KeyProperty.MappingField, ((DeleteStatement)statement).Key);
                    if(deleted != null) deleted.Delete();
                }
            } catch {
                data.RejectChanges();
                throw;
            }
            data.AcceptChanges();
            Write();
            return new ModificationResult(identities.ToArray());
        }
        public ICollection GetStoredClasses() {
            ArrayList result = new ArrayList();
            foreach(DataRow row in data.Tables[ClassesTable].Rows) {
                result.Add(new string[] { (string)row["TableName"], (string)row["TypeName"], row["AssemblyName"] as string });
            }
            return result;
        }
        static DataRow FindRow(DataTable table, string keyColumn, object key) {
            foreach(DataRow row in table.Rows) {
                if(row.RowState != DataRowState.Deleted && row[keyColumn].Equals(key)) return row;
            }
            return null;
        }
        static IDictionary ToDictionary(DataRow row) {
            Hashtable values = new Hashtable();
            foreach(DataColumn column in row.Table.Columns) {
                object value = row[column];
                values[column.ColumnName] = value == DBNull.Value ? null : value;
            }
            return values;
        }
        public IList SelectRows(string tableName) {
            ArrayList result = new ArrayList();
            DataTable table = data.Tables[tableName];
            if(table != null) {
                foreach(DataRow row in table.Rows) result.Add(ToDictionary(row));
            }
            return result;
        }
        public IDictionary SelectRow(string tableName, string keyColumn, object key) {
            DataTable table = data.Tables[tableName];
            DataRow row = table == null ? null : FindRow(table, keyColumn, key);
            return row == null ? null : ToDictionary(row);
        }
    }
}
