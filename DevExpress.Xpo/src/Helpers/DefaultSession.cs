#region Using Directives

using System;
using System.ComponentModel;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using DevExpress.Xpo.Metadata;
using DevExpress.Xpo.Generators;
using DevExpress.Xpo.Metadata.Helpers;
using DevExpress.Xpo.Exceptions;
using DevExpress.Xpo.Helpers;
using System.Windows.Forms;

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

		[ToolboxItem(false)]
		public sealed class DefaultSession : Session {

			public DefaultSession(System.ComponentModel.ISite site){
				this.Site = site;
			}
			public override DevExpress.Xpo.Metadata.XPDictionary Dictionary{
				get {
					if(dict == null){
						dict = Session.CreateDesignTimeDictionary(Site);
					}
					return dict;
				}
			}
		}
	}
}
