/*
 * SQL Server key constraint built from one row of the constraint query, one row per constrained
 * column.
 */
namespace DatabaseSchema.Sql
{
	public class SqlConstraint : Constraint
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

		public override bool IsPrimaryKey
		{
			get
			{
				// The enum name matches because the query replaced the type's space with an
				// underscore.
				var constraintType = (string)this["CONTRAINT_TYPE"];
				return (constraintType == SqlConstraintType.PRIMARY_KEY.ToString());
			}
		}

		public override bool IsForeignKey
		{
			get
			{
				var constraintType = (string)this["CONTRAINT_TYPE"];
				return (constraintType == SqlConstraintType.FOREIGN_KEY.ToString());
			}
		}

		public override string FullName
		{
			get
			{
				return (string)this["CONSTRAINT_NAME"];
			}
		}

		public string UniqueConstraintName
		{
			get
			{
				// Read this only for foreign keys; other rows hold DBNull, which this cast
				// rejects.
				return (string)this["UNIQUE_CONSTRAINT_NAME"];
			}
		}
		
	}
}
