// A stand-in for Microsoft's SQL Server client provider (SqlConnection): takes a SQL Server
// connection string and opens a MariaDB session through MySqlConnector, in sql_mode MSSQL so that
// most T-SQL ([names], N'..', bit = 1) is taken as it is.
using System;
using System.Data;
using System.Data.Common;
using Transaction = System.Transactions.Transaction;
using MySqlConnector;

namespace SqlServer
{
	public class SqlServerConnection : DbConnection
	{
		/// <summary>
		/// MSSQL for T-SQL's syntax; PAD_CHAR_TO_FULL_LENGTH because SQL Server returns NChar(n)
		/// padded; STRICT_ALL_TABLES because SQL Server refuses a value that does not fit.
		/// </summary>
		private const string SqlMode = "MSSQL,PAD_CHAR_TO_FULL_LENGTH,STRICT_ALL_TABLES";

		private readonly MySqlConnection _inner = new MySqlConnection();
		private string _connectionString = "";
		private bool _autoEnlist = true;
		private Transaction _enlisted;

		public SqlServerConnection()
		{
			_inner.StateChange += (sender, e) => OnStateChange(e);
		}

		public SqlServerConnection(string connectionString)
			: this()
		{
			ConnectionString = connectionString;
		}

		internal MySqlConnection Inner
		{
			get { return _inner; }
		}

		/// <summary>
		/// The SQL Server connection string as given; MariaDB gets its translation.
		/// </summary>
		public override string ConnectionString
		{
			get { return _connectionString; }
			set
			{
				_connectionString = value ?? "";
				var mariaDb = new SqlServerConnectionStringBuilder(_connectionString).ToMariaDb();
				_autoEnlist = mariaDb.AutoEnlist;
				_inner.ConnectionString = mariaDb.ConnectionString;
			}
		}

		public override string Database
		{
			get { return _inner.Database; }
		}

		public override string DataSource
		{
			get { return _inner.DataSource; }
		}

		public override string ServerVersion
		{
			get { return _inner.ServerVersion; }
		}

		public override ConnectionState State
		{
			get { return _inner.State; }
		}

		protected override DbProviderFactory DbProviderFactory
		{
			get { return SqlServerFactory.Instance; }
		}

		/// <summary>
		/// Inside a TransactionScope MySqlConnector enlists the session itself (AutoEnlist).
		/// </summary>
		public override void Open()
		{
			var ambient = Transaction.Current;
			_inner.Open();
			_enlisted = _autoEnlist ? ambient : null;
			using (var command = _inner.CreateCommand())
			{
				command.CommandText = "SET SESSION sql_mode = @mode";
				command.Parameters.AddWithValue("@mode", SqlMode);
				command.ExecuteNonQuery();
			}
		}

		public override void Close()
		{
			_enlisted = null;
			_inner.Close();
		}

		/// <summary>
		/// SQL Server's "master" holds no tables of this code; MariaDB has none, so the session stays
		/// where it is.
		/// </summary>
		public override void ChangeDatabase(string databaseName)
		{
			if (!string.Equals(databaseName, "master", StringComparison.OrdinalIgnoreCase))
			{
				_inner.ChangeDatabase(databaseName);
			}
		}

		/// <summary>
		/// Enlisting again in the transaction the session joined when it opened is a no-op, as with
		/// SqlClient (LINQ to SQL does so after opening inside a TransactionScope).
		/// </summary>
		public override void EnlistTransaction(Transaction transaction)
		{
			if (transaction != null && transaction.Equals(_enlisted))
			{
				return;
			}
			_inner.EnlistTransaction(transaction);
			_enlisted = transaction;
		}

		public new SqlServerTransaction BeginTransaction()
		{
			return (SqlServerTransaction)BeginDbTransaction(IsolationLevel.Unspecified);
		}

		public new SqlServerTransaction BeginTransaction(IsolationLevel isolationLevel)
		{
			return (SqlServerTransaction)BeginDbTransaction(isolationLevel);
		}

		protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
		{
			return new SqlServerTransaction(this, _inner.BeginTransaction(isolationLevel));
		}

		public new SqlServerCommand CreateCommand()
		{
			return new SqlServerCommand { Connection = this };
		}

		protected override DbCommand CreateDbCommand()
		{
			return CreateCommand();
		}

		public override DataTable GetSchema()
		{
			return _inner.GetSchema();
		}

		public override DataTable GetSchema(string collectionName)
		{
			return GetSchema(collectionName, null);
		}

		/// <summary>
		/// "Tables" as SQL Server gives it: this database's tables and views (TABLE_CATALOG,
		/// TABLE_SCHEMA, TABLE_NAME, TABLE_TYPE), restricted by name [2] and type [3]. Other
		/// collections are MariaDB's.
		/// </summary>
		public override DataTable GetSchema(string collectionName, string[] restrictionValues)
		{
			if (!string.Equals(collectionName, "Tables", StringComparison.OrdinalIgnoreCase))
			{
				return restrictionValues == null ? _inner.GetSchema(collectionName) : _inner.GetSchema(collectionName, restrictionValues);
			}

			using (var command = CreateCommand())
			{
				command.CommandText = "SELECT t.TABLE_CATALOG, t.TABLE_SCHEMA, t.TABLE_NAME, t.TABLE_TYPE\n" +
					"FROM INFORMATION_SCHEMA.TABLES AS t\n" +
					"WHERE (@name IS NULL OR t.TABLE_NAME = @name) AND (@type IS NULL OR t.TABLE_TYPE = @type)\n" +
					"ORDER BY t.TABLE_NAME";
				command.Parameters.AddWithValue("@name", Restriction(restrictionValues, 2));
				command.Parameters.AddWithValue("@type", Restriction(restrictionValues, 3));
				var table = new DataTable("Tables");
				using (var reader = command.ExecuteReader())
				{
					table.Load(reader);
				}
				return table;
			}
		}

		private static object Restriction(string[] restrictionValues, int index)
		{
			if (restrictionValues == null || restrictionValues.Length <= index || restrictionValues[index] == null)
			{
				return DBNull.Value;
			}
			return restrictionValues[index];
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				_inner.Dispose();
			}
			base.Dispose(disposing);
		}
	}
}
