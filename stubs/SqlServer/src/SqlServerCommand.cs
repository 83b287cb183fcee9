// A stand-in for Microsoft's SQL Server client provider (SqlCommand): keeps the T-SQL it is given
// and runs it on MariaDB through a MySqlConnector command, rewritten where MariaDB refuses it
// (see TSql).
using System.Data;
using System.Data.Common;
using MySqlConnector;

namespace SqlServer
{
	public class SqlServerCommand : DbCommand
	{
		private readonly MySqlCommand _inner = new MySqlCommand();
		private readonly SqlServerParameterCollection _parameters = new SqlServerParameterCollection();
		private SqlServerConnection _connection;
		private SqlServerTransaction _transaction;

		public SqlServerCommand()
		{
		}

		public SqlServerCommand(string commandText, SqlServerConnection connection)
		{
			CommandText = commandText;
			Connection = connection;
		}

		/// <summary>
		/// The T-SQL as given; what MariaDB receives is TSql.ToMariaDb of it.
		/// </summary>
		public override string CommandText { get; set; }

		public override int CommandTimeout
		{
			get { return _inner.CommandTimeout; }
			set { _inner.CommandTimeout = value; }
		}

		public override CommandType CommandType
		{
			get { return _inner.CommandType; }
			set { _inner.CommandType = value; }
		}

		public override bool DesignTimeVisible { get; set; }

		public override UpdateRowSource UpdatedRowSource
		{
			get { return _inner.UpdatedRowSource; }
			set { _inner.UpdatedRowSource = value; }
		}

		protected override DbConnection DbConnection
		{
			get { return _connection; }
			set
			{
				_connection = (SqlServerConnection)value;
				_inner.Connection = _connection == null ? null : _connection.Inner;
			}
		}

		protected override DbTransaction DbTransaction
		{
			get { return _transaction; }
			set
			{
				_transaction = (SqlServerTransaction)value;
				_inner.Transaction = _transaction == null ? null : _transaction.Inner;
			}
		}

		public new SqlServerParameterCollection Parameters
		{
			get { return _parameters; }
		}

		protected override DbParameterCollection DbParameterCollection
		{
			get { return _parameters; }
		}

		protected override DbParameter CreateDbParameter()
		{
			return new SqlServerParameter();
		}

		/// <summary>
		/// Does nothing, unlike SqlCommand, which prepares the statement on the server.
		/// </summary>
		public override void Prepare()
		{
		}

		public override void Cancel()
		{
			_inner.Cancel();
		}

		public override int ExecuteNonQuery()
		{
			return Ready().ExecuteNonQuery();
		}

		public override object ExecuteScalar()
		{
			return Ready().ExecuteScalar();
		}

		protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
		{
			return Ready().ExecuteReader(behavior);
		}

		private MySqlCommand Ready()
		{
			_inner.CommandText = CommandType == CommandType.Text ? TSql.ToMariaDb(CommandText) : CommandText;
			_inner.Parameters.Clear();
			foreach (var parameter in _parameters.Items)
			{
				_inner.Parameters.Add(parameter.Inner);
			}
			return _inner;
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
