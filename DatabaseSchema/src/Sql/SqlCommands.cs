/*
 * Holds the SQL Server query texts the schema loader runs for columns and key constraints.
 */
using System;

namespace DatabaseSchema.Sql
{
	public static class SqlCommands
	{
		private static readonly string SELECT_COLUMNS = "SELECT COLUMNPROPERTY(OBJECT_ID(c.TABLE_NAME), c.COLUMN_NAME, 'IsIdentity') AS {0}, *\r\n" +
			"			FROM INFORMATION_SCHEMA.COLUMNS c\r\n" +
			"			WHERE TABLE_NAME = '{1}'";

		public static string GET_SELECT_COLUMNS(string tableName)
		{
			// Single quotes are doubled so a name such as O'Hara stays inside the string literal;
			// a null name formats as empty text.
			var escapedTableName = tableName == null ? null : tableName.Replace("'", "''");
 			return String.Format(SELECT_COLUMNS, SqlMetaDataColumnNames.IsIdentity, escapedTableName);
		}

		/// <summary>
		/// Placeholders follow the argument order, so {2} is the constraint type alias. The LEFT
		/// JOIN leaves UNIQUE_CONSTRAINT_NAME as DBNull except on foreign keys, and spaces become
		/// underscores so that PRIMARY KEY reads PRIMARY_KEY.
		/// </summary>
		public static readonly string SELECT_CONSTRAINTS_KEYS = String.Format
		(
			"SELECT tc.TABLE_NAME as [{0}], cu.COLUMN_NAME as [{1}], tc.CONSTRAINT_NAME as [{3}], \r\n" +
			"			rc.UNIQUE_CONSTRAINT_NAME as [{4}], Replace(tc.CONSTRAINT_TYPE,' ', '_') as [{2}]\r\n" +
			"			FROM INFORMATION_SCHEMA.TABLE_CONSTRAINTS tc\r\n" +
			"			JOIN INFORMATION_SCHEMA.KEY_COLUMN_USAGE cu ON tc.CONSTRAINT_NAME = cu.CONSTRAINT_NAME\r\n" +
			"			LEFT JOIN INFORMATION_SCHEMA.REFERENTIAL_CONSTRAINTS rc ON tc.CONSTRAINT_NAME = rc.CONSTRAINT_NAME\r\n" +
			"			WHERE tc.TABLE_NAME <> N'sysdiagrams'\r\n" + 
			"			ORDER BY tc.TABLE_NAME ASC",
		new object[]
		{
			SqlMetaDataColumnNames.TableName, 
			SqlMetaDataColumnNames.ColumnName, 
			SqlMetaDataColumnNames.ConstraintType, 
			SqlMetaDataColumnNames.ConstraintName, 
			SqlMetaDataColumnNames.UniqueConstraintName
		});
	}
}
