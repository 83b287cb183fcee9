/*
 * Abstract table metadata, named by TableName, owning a lazily created list of its columns that
 * Load fills after reading the table row.
 */
using System.Collections.Generic;

namespace DatabaseSchema
{
	public abstract class Table<Column> : MetaItem
		where Column : DatabaseSchema.Column
	{
		public abstract string TableName { get; }

		public override string FullName
		{
			get
			{
				return TableName;
			}
		}

		private List<Column> _columns;

		public List<Column> Columns
		{
			get
			{
				if (_columns == null)
				{
					_columns = new List<Column>();
				}

				return _columns;
			}
		}
	}
}
