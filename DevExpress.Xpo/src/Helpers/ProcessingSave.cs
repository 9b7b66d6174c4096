#region Using Directives

using System;
using DevExpress.Xpo;
using System.Collections;
using DevExpress.Xpo.DB;
using DevExpress.Xpo.Metadata;
using DevExpress.Xpo.Generators;
using DevExpress.Xpo.Metadata.Helpers;
using DevExpress.Xpo.Exceptions;
using DevExpress.Xpo.Helpers;
using System.Diagnostics;

#if microsoft_data_odbc
using System.Data.Odbc;
using ParameterCollection = System.Data.Odbc.OdbcParameterCollection;
using Parameter = System.Data.Odbc.OdbcParameter;
using Command = System.Data.Odbc.OdbcCommand;
using Connection = System.Data.Odbc.OdbcConnection;
using Transaction = System.Data.Odbc.OdbcTransaction;
using DataReader = System.Data.Odbc.OdbcDataReader;
using DataTable = System.Data.Odbc.OdbcDataAdapter;
using Error = System.Data.Odbc.OdbcError;
using Exception = System.Data.Odbc.OdbcException;
using InfoMessageEventArgs = System.Data.Odbc.OdbcInfoMessageEventArgs;
#else
using System.Data.SqlClient;
using ParameterCollection = System.Data.SqlClient.SqlParameterCollection;
using Parameter = System.Data.SqlClient.SqlParameter;
using Command = System.Data.SqlClient.SqlCommand;
using Connection = System.Data.SqlClient.SqlConnection;
using Transaction = System.Data.SqlClient.SqlTransaction;
using DataReader = System.Data.SqlClient.SqlDataReader;
using Error = System.Data.SqlClient.SqlError;
using Exception = System.Data.SqlClient.SqlException;
using InfoMessageEventArgs = System.Data.SqlClient.SqlInfoMessageEventArgs;
#endif

#endregion

namespace DevExpress.Xpo
{
	namespace Helpers {

		class ProcessingSave {
			class InsertUpdate {
				public readonly object TheObject;
				public readonly MemberInfoCollection Updatable;
				public InsertUpdate(object theObject, MemberInfoCollection updatable) {
					TheObject = theObject;
					Updatable = updatable;
				}
			}
			ArrayList processedObjectsList;
			Session session;
			ArrayList insertList = new ArrayList();
			readonly BatchWideDataHolder BatchWideData;
			public ProcessingSave(Session session, BatchWideDataHolder batchWideData) {
				this.session = session;
				this.BatchWideData = batchWideData;
				processedObjectsList = new ArrayList(SaveOrderer.PrepareSaveOrder(session));
			}
			Session Session { get { return session; } }

			void InternalInsertObject(ArrayList insertList, ArrayList updateList, object theObject) {
				XPClassInfo ci = Session.GetClassInfo(theObject);
				XPMemberInfo key = ci.KeyProperty;
				MemberInfoCollection mic = new MemberInfoCollection(ci);
				MemberInfoCollection insertUpdatable = new MemberInfoCollection(ci);
				foreach(XPMemberInfo mi in Session.GetPropertiesListForUpdateInsert(theObject, false)) {
					if(key.MappingField == mi.MappingField && key != mi)
						continue;
					if(mi.ReferenceType != null) {
						object rObject = mi.GetValue(theObject);
						if(rObject != null && Session.IsNewObject(rObject) && !BatchWideData.IsObjectAlreadyInserted(rObject))
							insertUpdatable.Add(mi);
						else
							mic.Add(mi);
					} else {
						mic.Add(mi);
					}
				}
				if(key.IsAutoGenerate) {
					if(key.MemberType == typeof(Guid)) {
						object curKey = key.GetValue(theObject);
						if(curKey == null || (Guid)curKey == Guid.Empty) {
							key.SetValue(theObject, XpoDefault.NewGuid());
						}
					} else if(!key.IsIdentity) {
						throw new KeysAutogenerationNonSupportedTypeException(ci.FullName);
					}
				} else {
					Session.CheckDuplicateObjectInCache(theObject);
				}
				BatchWideData.RegisterInsertedObject(theObject);
				ArrayList statements = InsertQueryGenerator.GenerateInsert(Session.Dictionary, BatchWideData, theObject, mic);
				if(!Object.ReferenceEquals(((InsertStatement)statements[0]).IdentityParameter, null))
					this.insertList.Add(theObject);
				insertList.AddRange(statements);
				if(insertUpdatable.Count > 0)
					updateList.Add(new InsertUpdate(theObject, insertUpdatable));
			}

			void InternalUpdateObject(ArrayList updateList, object theObject) {
				Session.CheckDuplicateObjectInCache(theObject);
				XPMemberInfo ver = Session.GetClassInfo(theObject).OptimisticLockField;
				MemberInfoCollection mic = Session.GetPropertiesListForUpdateInsert(theObject, true);
				if(ver != null) {
					int curVer = (int)ver.GetValue(theObject);
					ver.SetValue(theObject, curVer + 1);
					if(Session.LockingOption == LockingOption.Optimistic) {
						updateList.AddRange(UpdateQueryGenerator.GenerateUpdate(Session.Dictionary, BatchWideData, theObject, mic, (DevExpress.Data.Filtering.CriteriaOperator)null, BaseObjectQueryGenerator.GetLockingCriteria(curVer, ver)));
						return;
					}
				}
				updateList.AddRange(UpdateQueryGenerator.GenerateUpdate(Session.Dictionary, BatchWideData, theObject, mic));
			}
			public ArrayList Process() {
				Hashtable classHash = new Hashtable();
				ArrayList classList = new ArrayList();
				foreach(object obj in processedObjectsList) {
					XPClassInfo ci = Session.GetClassInfo(obj);
					if(!classHash.ContainsKey(ci)) {
						classHash.Add(ci, null);
						classList.Add(ci);
					}
				}
				Session.UpdateSchema((XPClassInfo[])classList.ToArray(typeof(XPClassInfo)));
				ArrayList insertUpdateStatements = new ArrayList();
				ArrayList objectsToUpdate = new ArrayList();
				ArrayList updateInsertList = new ArrayList();
				foreach(object obj in processedObjectsList) {
					if(Session.IsNewObject(obj)) {
						InternalInsertObject(insertUpdateStatements, updateInsertList, obj);
					} else {
						objectsToUpdate.Add(obj);
					}
				}
				foreach(InsertUpdate iu in updateInsertList) {
					insertUpdateStatements.AddRange(UpdateQueryGenerator.GenerateUpdate(Session.Dictionary, BatchWideData, iu.TheObject, iu.Updatable));
				}
				foreach(object obj in objectsToUpdate) {
					InternalUpdateObject(insertUpdateStatements, obj);
				}
				return insertUpdateStatements;
			}
			public void ProcessResults(ModificationResult result) {
				for(int i = 0; i < insertList.Count; i++) {
					Session.SetKeyValue(insertList[i], ((DevExpress.Data.Filtering.OperandValue)result.Identities[i]).Value);
				}
				if(BatchWideData.InsertedObjects != null) {
					foreach(object obj in BatchWideData.InsertedObjects)
						Session.RegisterInsertedObject(obj);
				}
				if(BatchWideData.DeletedObjects != null) {
					foreach(object obj in BatchWideData.DeletedObjects) {
						Session.Cache.loadedObjects.Remove(obj);
						IDisposable d = obj as IDisposable;
						if(d != null) d.Dispose();
					}
				}
			}
		}
	}
}
