// A stand-in for Microsoft's SQL Server client provider (SqlParameter): a MySqlConnector parameter
// under T-SQL's "@name"; MariaDB takes the same names.
using System.Data;
using System.Data.Common;
using MySqlConnector;

namespace SqlServer
{
	public class SqlServerParameter : DbParameter
	{
		/// <summary>
		/// Every property below reads and writes this MySqlConnector parameter, and there is no
		/// SqlDbType property, unlike SqlClient's SqlParameter, so a type can be set through DbType
		/// only.
		/// </summary>
		internal readonly MySqlParameter Inner = new MySqlParameter();

		public SqlServerParameter()
		{
		}

		public SqlServerParameter(string parameterName, object value)
		{
			ParameterName = parameterName;
			Value = value;
		}

		public override DbType DbType
		{
			get { return Inner.DbType; }
			set { Inner.DbType = value; }
		}

		public override ParameterDirection Direction
		{
			get { return Inner.Direction; }
			set { Inner.Direction = value; }
		}

		public override bool IsNullable
		{
			get { return Inner.IsNullable; }
			set { Inner.IsNullable = value; }
		}

		public override string ParameterName
		{
			get { return Inner.ParameterName; }
			set { Inner.ParameterName = value; }
		}

		public override int Size
		{
			get { return Inner.Size; }
			set { Inner.Size = value; }
		}

		public override byte Precision
		{
			get { return Inner.Precision; }
			set { Inner.Precision = value; }
		}

		public override byte Scale
		{
			get { return Inner.Scale; }
			set { Inner.Scale = value; }
		}

		public override string SourceColumn
		{
			get { return Inner.SourceColumn; }
			set { Inner.SourceColumn = value; }
		}

		public override bool SourceColumnNullMapping
		{
			get { return Inner.SourceColumnNullMapping; }
			set { Inner.SourceColumnNullMapping = value; }
		}

		public override DataRowVersion SourceVersion
		{
			get { return Inner.SourceVersion; }
			set { Inner.SourceVersion = value; }
		}

		public override object Value
		{
			get { return Inner.Value; }
			set { Inner.Value = value; }
		}

		public override void ResetDbType()
		{
			Inner.ResetDbType();
		}
	}
}
