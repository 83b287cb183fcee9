/*
 * Values matching CONSTRAINT_TYPE once the constraint query turns spaces into underscores.
 */
namespace DatabaseSchema.Sql
{
	public enum SqlConstraintType
	{
		PRIMARY_KEY,
		FOREIGN_KEY
	}
}
