/*
 * SQL Server table named by the TABLE_NAME value of its schema row.
 */
namespace DatabaseSchema.Sql
{
	public class SqlTable : Table<SqlColumn>
	{
		public override string TableName
		{
			get
			{
				return (string)Properties["TABLE_NAME"];
			}
		}
	}
}
