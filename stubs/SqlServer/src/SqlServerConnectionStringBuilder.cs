// A stand-in for Microsoft's SQL Server client provider (SqlConnectionStringBuilder): reads a SQL
// Server connection string (Data Source, Initial Catalog, User ID, Password, Integrated Security)
// and gives the MariaDB one that MySqlConnector takes.
using System;
using System.Data.Common;
using MySqlConnector;

namespace SqlServer
{
	public class SqlServerConnectionStringBuilder : DbConnectionStringBuilder
	{
		public SqlServerConnectionStringBuilder()
		{
		}

		public SqlServerConnectionStringBuilder(string connectionString)
		{
			ConnectionString = connectionString ?? "";
		}

		public string DataSource
		{
			get { return Get("Data Source", "Server", "Address", "Addr", "Network Address"); }
			set { Set(value, "Data Source", "Server", "Address", "Addr", "Network Address"); }
		}

		public string InitialCatalog
		{
			get { return Get("Initial Catalog", "Database"); }
			set { Set(value, "Initial Catalog", "Database"); }
		}

		public string UserID
		{
			get { return Get("User ID", "UID", "User"); }
			set { Set(value, "User ID", "UID", "User"); }
		}

		public string Password
		{
			get { return Get("Password", "PWD"); }
			set { Set(value, "Password", "PWD"); }
		}

		public bool IntegratedSecurity
		{
			get { return IsTrue(Get("Integrated Security", "Trusted_Connection")); }
			set { Set(value.ToString(), "Integrated Security", "Trusted_Connection"); }
		}

		/// <summary>
		/// The MariaDB connection string: Data Source "host[\instance][,port]" is host:3306 (".",
		/// "(local)" and "localhost" are 127.0.0.1); SQL Server's "master" is no
		/// database; Integrated Security signs in as CI_DB_USER / CI_DB_PASSWORD (default ci / ci),
		/// the login start-mariadb.sh makes.
		/// </summary>
		public MySqlConnectionStringBuilder ToMariaDb()
		{
			var mariaDb = new MySqlConnectionStringBuilder();

			var host = (DataSource ?? "").Trim();
			var colon = host.IndexOf(':');
			if (colon > 0 && colon <= 3)
			{
				host = host.Substring(colon + 1); // tcp:, np:, lpc:
			}
			var comma = host.IndexOf(',');
			if (comma >= 0)
			{
				host = host.Substring(0, comma); // SQL Server's port
			}
			var backslash = host.IndexOf('\\');
			if (backslash >= 0)
			{
				host = host.Substring(0, backslash);
			}
			host = host.Trim();
			if (host == "" || host == "." || host.Equals("(local)", StringComparison.OrdinalIgnoreCase)
				|| host.Equals("(localdb)", StringComparison.OrdinalIgnoreCase) || host.Equals("localhost", StringComparison.OrdinalIgnoreCase))
			{
				host = "127.0.0.1";
			}
			mariaDb.Server = host;
			mariaDb.Port = 3306;

			var database = InitialCatalog;
			if (!string.IsNullOrEmpty(database) && !database.Equals("master", StringComparison.OrdinalIgnoreCase))
			{
				mariaDb.Database = database;
			}

			if (IntegratedSecurity && string.IsNullOrEmpty(UserID))
			{
				mariaDb.UserID = Environment.GetEnvironmentVariable("CI_DB_USER") ?? "ci";
				mariaDb.Password = Environment.GetEnvironmentVariable("CI_DB_PASSWORD") ?? "ci";
			}
			else
			{
				mariaDb.UserID = UserID ?? "";
				mariaDb.Password = Password ?? "";
			}

			// A TransactionScope holds one session: a plain transaction, as SQL Server's lightweight
			// one, rather than XA (whose prepared transactions outlive a crash).
			mariaDb.UseXaTransactions = false;

			var timeout = Get("Connect Timeout", "Connection Timeout", "Timeout");
			if (timeout != null)
			{
				mariaDb.ConnectionTimeout = uint.Parse(timeout);
			}
			var pooling = Get("Pooling");
			if (pooling != null)
			{
				mariaDb.Pooling = IsTrue(pooling);
			}
			var enlist = Get("Enlist");
			if (enlist != null)
			{
				mariaDb.AutoEnlist = IsTrue(enlist);
			}
			return mariaDb;
		}

		private string Get(params string[] keys)
		{
			foreach (var key in keys)
			{
				object value;
				if (TryGetValue(key, out value))
				{
					return Convert.ToString(value);
				}
			}
			return null;
		}

		private void Set(string value, params string[] keys)
		{
			foreach (var key in keys)
			{
				Remove(key);
			}
			if (value != null)
			{
				this[keys[0]] = value;
			}
		}

		private static bool IsTrue(string value)
		{
			value = (value ?? "").Trim();
			return value.Equals("true", StringComparison.OrdinalIgnoreCase) || value.Equals("yes", StringComparison.OrdinalIgnoreCase)
				|| value.Equals("sspi", StringComparison.OrdinalIgnoreCase);
		}
	}
}
