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
		
		public sealed class SessionCache {
			public ObjectCache loadedObjects;
			public ArrayList collections = new ArrayList();

			public SessionCache(DevExpress.Xpo.Metadata.XPDictionary dictionary, CacheBehavior cacheBehavior) {
				if (cacheBehavior == CacheBehavior.Weak)
					loadedObjects = new WeakObjectCache(dictionary);
				else
					loadedObjects = new StrongObjectCache(dictionary);
			}

			public void Clear() {
				collections.Clear();
				loadedObjects.Clear();
			}

			public void Compact() {
				loadedObjects.Compact();
			}

			public object GetLoadedObjectByKey(XPClassInfo ci, object key) {
				return loadedObjects.Get(ci, key);
			}

			public static SessionCache ExtractCache(Session session) {
				return session.Cache;
			}

		}

	}
}
