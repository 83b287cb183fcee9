// A stand-in for Microsoft's SQL Server client provider (System.Data.SqlClient's factory): programs
// map the invariant name "System.Data.SqlClient" to this class in their config, and the T-SQL sent
// through it is handed to MariaDB.
using System;
using System.Configuration;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Reflection;

namespace SqlServer
{
	public sealed class SqlServerFactory : DbProviderFactory
	{
		private const string SqlClient = "System.Data.SqlClient";

		/// <summary>
		/// DbProviderFactories looks for this field.
		/// </summary>
		public static readonly SqlServerFactory Instance = new SqlServerFactory();

		static SqlServerFactory()
		{
			TakeSqlClientRow();
		}

		public override DbConnection CreateConnection()
		{
			return new SqlServerConnection();
		}

		public override DbCommand CreateCommand()
		{
			return new SqlServerCommand();
		}

		public override DbParameter CreateParameter()
		{
			return new SqlServerParameter();
		}

		public override DbConnectionStringBuilder CreateConnectionStringBuilder()
		{
			return new SqlServerConnectionStringBuilder();
		}

		public override DbDataAdapter CreateDataAdapter()
		{
			return new SqlServerDataAdapter();
		}

		/// <summary>
		/// Mono's DbProviderFactories (as .NET's since 4.5) puts its own SqlClient first in its table
		/// and drops a config's &lt;add invariant="System.Data.SqlClient"&gt;, so only a caller that
		/// reads the config's row (DbProviderFactories.GetFactory(DataRow)) gets here. When the config
		/// does map System.Data.SqlClient to this class, the table's row is pointed here too, so that
		/// from then on GetFactory("System.Data.SqlClient") answers with the stand-in.
		/// </summary>
		private static void TakeSqlClientRow()
		{
			var config = ConfigurationManager.GetSection("system.data") as DataSet;
			var configured = config == null || !config.Tables.Contains("DbProviderFactories") ? null
				: config.Tables["DbProviderFactories"].Select().FirstOrDefault(r => SqlClient.Equals(r["InvariantName"]));
			if (configured == null || Type.GetType((string)configured["AssemblyQualifiedName"], false) != typeof(SqlServerFactory))
			{
				return;
			}
			DbProviderFactories.GetFactoryClasses();
			var field = typeof(DbProviderFactories).GetField("_providerTable", BindingFlags.NonPublic | BindingFlags.Static);
			var table = field == null ? null : field.GetValue(null) as DataTable;
			var row = table == null ? null : table.Rows.Find(SqlClient);
			if (row != null)
			{
				// Its columns are read-only: the row is replaced by the config's.
				table.Rows.Remove(row);
				table.Rows.Add(configured.ItemArray);
			}
		}
	}
}
