/*
 * SQL Server column metadata read from one row of the custom columns query. Typed properties
 * convert raw values from Properties and map DBNull to null, while the key flags are plain fields
 * that SqlDatabaseSchema.PostLoad sets from constraints.
 */
using System;
using System.Data;

namespace DatabaseSchema.Sql
{
	public class SqlColumn : Column
	{
		public override string ColumnName
		{
			get
			{
				return (string)Properties["COLUMN_NAME"];
			}
		}

		public override string TableName
		{
			get
			{
				return (string)Properties["TABLE_NAME"];
			}
		}

		public override DbType DbType
		{
			get
			{
				return Utils.GetDbType(SqlDbType);
			}
		}

		public  SqlDbType SqlDbType
		{
			get
			{
				// Parsing is case-insensitive, so "nvarchar" maps to SqlDbType.NVarChar; numeric,
				// decimal's other name, has no member of its own; an unknown name throws.
				var dataType = (string)Properties["DATA_TYPE"];
				return (SqlDbType)Enum.Parse(typeof(SqlDbType), String.Equals(dataType, "numeric", StringComparison.OrdinalIgnoreCase) ? "Decimal" : dataType, true);
			}
		}

		public String FullSqlType
		{
			get
			{
				// The lowercased enum name is the SQL type name. With Length 50 a VarChar gives
				// varchar(50), with Length -1 an NVarChar gives nvarchar(max), and a type with no
				// length, such as int, stays bare.
				var fullSqlType = SqlDbType.ToString().ToLowerInvariant();

				// ntext, text, image and xml take no length, though one is reported for them.
				if (SqlDbType == SqlDbType.NText || SqlDbType == SqlDbType.Text || SqlDbType == SqlDbType.Image || SqlDbType == SqlDbType.Xml)
				{
					return fullSqlType;
				}

				if (Length == -1)
				{
					fullSqlType += "(max)";
				}
				else if (Length != null)
				{
					fullSqlType = String.Format("{0}({1})", fullSqlType, Length);
				}

				return fullSqlType;
			}
		}

		public bool? IsNullable
		{
			get
			{
				if (this["IS_NULLABLE"] is DBNull)
				{
					return null;
				}

				// Only the exact text YES counts as nullable; any other text gives false.
				return ((string)this["IS_NULLABLE"] == "YES");
			}
		}

		public int? Length
		{
			get
			{
				if (this["CHARACTER_MAXIMUM_LENGTH"] is DBNull)
				{
					return null;
				}

				// Convert accepts whatever numeric type the provider returns for the length.
				return Convert.ToInt32(this["CHARACTER_MAXIMUM_LENGTH"]);
			}
		}

		public byte? Precision
		{
			get
			{
				if (this["NUMERIC_PRECISION"] is DBNull)
				{
					return null;
				}

				return Convert.ToByte(this["NUMERIC_PRECISION"]);
			}
		}

		public int? Scale
		{
			get
			{
				if (this["NUMERIC_SCALE"] is DBNull)
				{
					return null;
				}

				return Convert.ToInt32(this["NUMERIC_SCALE"]);
			}
		}

		/// <summary>
		/// Set by SqlDatabaseSchema.PostLoad; false until then.
		/// </summary>
		private bool _isPrimaryKey;

		public bool IsPrimaryKey
		{
			get
			{
				return _isPrimaryKey;
			}
			set
			{
				_isPrimaryKey = value;
			}
		}

		private bool _isForeignKey;

		public bool IsForeignKey
		{
			get
			{
				return _isForeignKey;
			}
			set
			{
				_isForeignKey = value;
			}
		}

		public bool? IsIdentity
		{
			get
			{
				if (this["IS_IDENTITY"] is DBNull)
				{
					return null;
				}

				// IS_IDENTITY comes from COLUMNPROPERTY, which yields 1 or 0, read here as true or
				// false.
				return Convert.ToBoolean(this["IS_IDENTITY"]);
			}
		}
	}
}
