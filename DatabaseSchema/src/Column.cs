/*
 * Abstract column metadata whose FullName joins the table and column names with a dot, such as
 * Orders.Id.
 */
using System;
using System.Data;

namespace DatabaseSchema
{
	public abstract class Column : MetaItem
	{
		public abstract string ColumnName { get; }
		public abstract string TableName { get; }

		public abstract DbType DbType { get; }

		public override string FullName
		{
			get
			{
				return String.Format("{0}.{1}", TableName, ColumnName);
			}
		}
	}
}
