/*
 * Loads a database's tables and their columns into typed metadata objects through ADO.NET
 * provider-independent schema reads. Load runs PreLoad first. For each Tables row it builds a
 * table with Fill and calls PostLoad on it. It then reads that table's columns and builds and
 * post-processes each one. Every read opens its own connection from the stored factory and
 * connection string, and subclasses reshape loading through the GetDataTable, PreLoad and PostLoad
 * hooks.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace DatabaseSchema
{
	/// <summary>
	/// The new() constraints let Fill construct each item type from a data row.
	/// </summary>
	public abstract class DatabaseSchema<Table, Column, Constraint>
		where Table : DatabaseSchema.Table<Column>, new()
		where Column : DatabaseSchema.Column, new()
		where Constraint : DatabaseSchema.Constraint, new()
	{
		private DbProviderFactory _dbProviderFactory;
		private List<Table> _tables;
		private List<Constraint> constraints;
		
		private string _connectionString = String.Empty;

		protected DatabaseSchema(string providerName, DbConnectionStringBuilder dbConnectionStringBuilder)
		{
			_dbProviderFactory = DbProviderFactories.GetFactory(providerName);
			_connectionString = dbConnectionStringBuilder.ConnectionString;
		}

		public string Name
		{
			get
			{
				// The connection is never opened, so Database reflects what the provider reads
				// from the connection string.
				DbConnection dbConnection = _dbProviderFactory.CreateConnection();
				dbConnection.ConnectionString = _connectionString;

				return dbConnection.Database;
			}
		}

		public List<Table> Tables
		{
			get
			{
				if (_tables == null)
				{
					_tables = new List<Table>();
				}

				return _tables;
			}
		}

		public List<Constraint> Constraints
		{
			get
			{
				if (constraints == null)
				{
					constraints = new List<Constraint>();
				}

				return constraints;
			}
		}

		public string ConnectionString
		{
			get
			{
				return _connectionString;
			}
		}

		protected DbProviderFactory InnerDbProviderFactory
		{
			get
			{
				return _dbProviderFactory;
			}
		}

		protected virtual DataTable GetDataTable(string schemaName)
		{
			using (DbConnection connection = _dbProviderFactory.CreateConnection())
			{
				connection.ConnectionString = _connectionString;
				connection.Open();

				// The returned DataTable holds its rows in memory, so it stays usable after the
				// connection is disposed.
				return connection.GetSchema(schemaName);
			}
		}

		protected virtual DataTable GetDataTable(string schemaName, string[] restrictions)
		{
			using (DbConnection connection = _dbProviderFactory.CreateConnection())
			{
				connection.ConnectionString = _connectionString;
				connection.Open();
				
				return connection.GetSchema(schemaName, restrictions);
			}
		}

        protected virtual DataTable GetDataTable(Enum schema)
        {
            // The enum member's name is the collection name, so MetaDataCollectionNames.Columns
            // requests the Columns collection.
            return GetDataTable(schema.ToString());
        }

        protected virtual DataTable GetDataTable(Enum schema, string[] restrictions)
        {
            return GetDataTable(schema.ToString(), restrictions);
        }

		protected virtual void PreLoad()
		{
		}

		protected T Fill<T>(DataRow dataRow) where T : MetaItem, new()
		{
			var item = new T();

			// Every column of the row becomes one Properties entry keyed by its column name,
			// DBNull values included.
			foreach (DataColumn dataColumn in dataRow.Table.Columns)
			{
				item.Properties.Add(dataColumn.ColumnName, dataRow[dataColumn]);
			}
			return item;
		}

		public void Load()
		{
			// PreLoad runs first so whatever it gathers, such as constraints, is ready when the
			// PostLoad hooks run; Tables is not cleared, so a second Load appends.
			PreLoad();
			
			var tablesTable = GetDataTable(MetaDataCollectionNames.Tables);
			
			foreach (DataRow dataRow in tablesTable.Rows)
			{
				var table = Fill<Table>(dataRow);
				Tables.Add(table);

				PostLoad(table);

				// Only the third restriction, the table name, is set.
				var columnsTable = GetDataTable(MetaDataCollectionNames.Columns, 
                                                new string[] { null, null, table.TableName, null });
                
                foreach (DataRow columnsRow in columnsTable.Rows)
                {
                    var column = Fill<Column>(columnsRow);

                    table.Columns.Add(column);                    
                    PostLoad(column);
                }
			}
		}


		protected virtual void PostLoad(Table table)
		{
		}

		protected virtual void PostLoad(Column column)
		{
		}

	}
}
