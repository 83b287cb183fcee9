// A stand-in for Microsoft's SQL Server client provider (SqlDataAdapter): fills through the
// stand-in's commands, so the T-SQL they hold is handed to MariaDB like any other.
using System.Data.Common;

namespace SqlServer
{
	public class SqlServerDataAdapter : DbDataAdapter
	{
		public SqlServerDataAdapter()
		{
		}

		public SqlServerDataAdapter(SqlServerCommand selectCommand)
		{
			SelectCommand = selectCommand;
		}
	}
}
