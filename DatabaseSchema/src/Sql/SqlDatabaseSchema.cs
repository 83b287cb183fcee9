/*
 * Specialises schema loading for SQL Server. PreLoad reads every key constraint with a custom
 * query and links each foreign key to the column it references. Column lists come from a custom
 * INFORMATION_SCHEMA query instead of GetSchema, adding an identity flag. PostLoad then marks each
 * column as a primary or foreign key from the loaded constraints.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Linq;

namespace DatabaseSchema.Sql
{
	public class SqlDatabaseSchema : DatabaseSchema<SqlTable, SqlColumn, SqlConstraint>
	{
		public SqlDatabaseSchema(string providerName, DbConnectionStringBuilder dbConnectionStringBuilder)
			: base(providerName, dbConnectionStringBuilder)
		{
		}

		protected override DataTable GetDataTable(Enum schema, string[] restrictions)
		{
			// Only the Columns collection is replaced; restrictions[2] is the table name that Load
			// places there.
			if (schema is MetaDataCollectionNames && 
                (MetaDataCollectionNames)schema == MetaDataCollectionNames.Columns)
			{
				using (DbConnection connection = InnerDbProviderFactory.CreateConnection())
				{
					connection.ConnectionString = ConnectionString;
					connection.Open();

					DbCommand dbCommand = InnerDbProviderFactory.CreateCommand();
					dbCommand.CommandText = SqlCommands.GET_SELECT_COLUMNS(restrictions[2]);
					dbCommand.Connection = connection;

					using (var dataReader = dbCommand.ExecuteReader())
					{
						var dataTable = new DataTable();
						// The result's column names, including the IS_IDENTITY alias, become the
						// Properties keys SqlColumn reads.
						dataTable.Load(dataReader);
						
						return dataTable;
					}
				}
			}

			return base.GetDataTable(schema, restrictions);
		}

		protected override void PreLoad()
		{
			using (DbConnection connection = InnerDbProviderFactory.CreateConnection())
			{
				connection.ConnectionString = ConnectionString;
				connection.Open();

				DbCommand dbCommand = InnerDbProviderFactory.CreateCommand();
				dbCommand.CommandText = SqlCommands.SELECT_CONSTRAINTS_KEYS;
				dbCommand.Connection = connection;

				using (var dataReader = dbCommand.ExecuteReader())
				{
					var dataTable = new DataTable();
					dataTable.Load(dataReader);

					foreach (DataRow dataRow in dataTable.Rows)
					{
						Constraints.Add(Fill<SqlConstraint>(dataRow));
					}
				}
			}

			// Each foreign key finds the constraint whose name equals its UNIQUE_CONSTRAINT_NAME,
			// the key it references, and copies that row's table and column. For example, a key
			// referencing PK_Customers gets ForeignTableName Customers, and the first matching row
			// wins.
			foreach (SqlConstraint constraint in  Constraints)
			{
				if (constraint.IsForeignKey)
				{
					foreach (SqlConstraint c in Constraints)
					{
						if (c.FullName == constraint.UniqueConstraintName)
						{
							constraint.ForeignTableName = c.TableName;
							constraint.ForeignColumnName = c.ColumnName;
							break; // this foreach.
						}
					}
				}
			}


		}

        /// <summary>
        /// Every constraint on a column counts, so a column that is both primary and foreign key
        /// gets both flags.
        /// </summary>
        protected override void PostLoad(SqlColumn column)
        {
			foreach (var constraint in Constraints.Where(c =>
				c.TableName == column.TableName &&
				c.ColumnName == column.ColumnName
			))
            {
                // The OR only turns flags on, so any matching constraint sets them; names are
                // matched with case-sensitive equality.
                column.IsPrimaryKey |= constraint.IsPrimaryKey;
                column.IsForeignKey |= constraint.IsForeignKey;
            }
        }

	}

	/// <summary>
	/// Column aliases used in SqlCommands; they must equal the literal keys SqlColumn and
	/// SqlConstraint read from Properties.
	/// </summary>
	internal static class SqlMetaDataColumnNames
	{
		internal const string TableName = "TABLE_NAME";
		internal const string ColumnName = "COLUMN_NAME";
		internal const string DataType = "DATA_TYPE";
		internal const string IsNullable = "IS_NULLABLE";
		internal const string Length = "CHARACTER_MAXIMUM_LENGTH";
		internal const string Precision = "NUMERIC_PRECISION";
		internal const string Scale = "NUMERIC_SCALE";
		internal const string ConstraintName = "CONSTRAINT_NAME";
		internal const string ConstraintType = "CONTRAINT_TYPE";
		internal const string UniqueConstraintName = "UNIQUE_CONSTRAINT_NAME";
		internal const string IsPrimaryKey = "IS_PRIMARY_KEY";
		internal const string IsForeignKey = "IS_FOREIGN_KEY";
		internal const string IsIdentity = "IS_IDENTITY";
	}
}
