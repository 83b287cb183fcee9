/*
 * Abstract key constraint on one column; the settable Foreign names let a loader record the
 * referenced column.
 */
namespace DatabaseSchema
{
	public abstract class Constraint : MetaItem
	{
		public abstract bool IsPrimaryKey { get; }
		public abstract bool IsForeignKey { get; }
		public abstract string ColumnName { get; }
		public abstract string TableName { get; }

		public virtual string ForeignColumnName { get; set; }
		public virtual string ForeignTableName { get; set; }
	}
}
