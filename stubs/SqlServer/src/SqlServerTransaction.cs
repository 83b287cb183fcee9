// A stand-in for Microsoft's SQL Server client provider (SqlTransaction): a MariaDB transaction
// that reports the stand-in connection, as LINQ to SQL checks.
using System.Data;
using System.Data.Common;
using MySqlConnector;

namespace SqlServer
{
	public class SqlServerTransaction : DbTransaction
	{
		private readonly SqlServerConnection _connection;

		internal SqlServerTransaction(SqlServerConnection connection, MySqlTransaction inner)
		{
			_connection = connection;
			Inner = inner;
		}

		internal MySqlTransaction Inner { get; private set; }

		/// <summary>
		/// Like SqlClient: null once the transaction has been committed or rolled back.
		/// </summary>
		protected override DbConnection DbConnection
		{
			get { return Inner.Connection == null ? null : _connection; }
		}

		public override IsolationLevel IsolationLevel
		{
			get { return Inner.IsolationLevel; }
		}

		public override void Commit()
		{
			Inner.Commit();
		}

		public override void Rollback()
		{
			Inner.Rollback();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				Inner.Dispose();
			}
			base.Dispose(disposing);
		}
	}
}
