/*
 * Brings the configured database's schema in line with the one the CIContext model defines.
 * UpdateSchema first creates a scratch database from the model. It then loads the schemas of both
 * databases through SqlDatabaseSchema and compares them table by table, column by column, and then
 * constraint by constraint. It issues CREATE TABLE, ALTER TABLE and ADD or DROP CONSTRAINT
 * statements on one CIContext connection inside a single transaction scope, so the changes commit
 * only if every statement succeeds. Once the scratch database exists, the finally block drops it
 * whether or not the update succeeded.
 */
using System;
using System.Data.Linq;
using System.Text;
using System.Linq;

namespace GALVENO.CISystem
{
    using System.Data;
    using System.Data.SqlClient;

    using CI.DAL;

    using DatabaseSchema.Sql;

    public static class DataContextExtender
    {
        public static void UpdateSchema(this DataContext dataContext)
        {
            // Two separate builders are parsed from the same connection string: this one keeps the
            // configured catalog, while the second has its catalog replaced, so they cannot share
            // an instance.
            var connOriginalDatabaseBuilder = new SqlConnectionStringBuilder(System.Configuration.ConfigurationManager.ConnectionStrings["CI.DAL.Properties.Settings.CISystemConnectionString"].ConnectionString);
            var connNewDatabaseBuilder = new SqlConnectionStringBuilder(System.Configuration.ConfigurationManager.ConnectionStrings["CI.DAL.Properties.Settings.CISystemConnectionString"].ConnectionString);
            // Gives a scratch catalog name such as CISystem_4217; Next(10000) returns 0 to 9999,
            // so the suffix has one to four digits.
            connNewDatabaseBuilder.InitialCatalog = string.Format("CISystem_{0}", new System.Random().Next(10000));

            // Create a temp DB so we can work out what the changes will be

            using (var tempdb = new CIContext(connNewDatabaseBuilder.ToString()))
            {
                // This runs before the try, so if creation fails there is no scratch database for
                // the finally block to drop.
                tempdb.CreateDatabase();
            }

            try
            {
                // Get the schema's of the original and the temp DB

                var originalDatabase = new SqlDatabaseSchema("System.Data.SqlClient", connOriginalDatabaseBuilder);
                // Both schemas are loaded before any statement runs, so every comparison below
                // works from a snapshot of the original taken before this run's changes.
                originalDatabase.Load();

                var newDatabase = new SqlDatabaseSchema("System.Data.SqlClient", connNewDatabaseBuilder);
                newDatabase.Load();

                // Opened before the TransactionScope, so the connection is enlisted in the scope
                // explicitly.
                using (var db = new CIContext())
                {
                    // The connection is opened only if it is closed, and it then stays open across
                    // every command issued below.
                    if (db.Connection.State == ConnectionState.Closed)
                    {
                        db.Connection.Open();
                    }

                    using (var tran = new System.Transactions.TransactionScope())
                    {
                        // From here, statements on this connection join the ambient transaction;
                        // if Complete is never reached, they are rolled back when the scope is
                        // disposed.
                        db.Connection.EnlistTransaction(System.Transactions.Transaction.Current);
                        // Find missing tables
                        foreach (var refTable in newDatabase.Tables)
                        {
                            // Tables are matched by name only, and only the model's tables are
                            // walked, so a table that exists only in the original is left
                            // untouched.
                            var table = originalDatabase.Tables.Where(t => t.TableName == refTable.TableName).FirstOrDefault();
                            if (table == null)
                            {
                                // Table missing, create it
                                var builder = new StringBuilder();
                                builder.AppendFormat("CREATE TABLE {0}(\n", refTable.TableName);
                                // A comma goes before every column except the first, so the column
                                // list never ends with a comma.
                                var isFirst = true;
                                foreach (var refColumn in refTable.Columns)
                                {
                                    if (!isFirst)
                                    {
                                        builder.Append(",\n");
                                    }
                                    isFirst = false;

                                    // A non-nullable identity column Id with a FullSqlType of int
                                    // yields "Id int IDENTITY NOT NULL". A null IsIdentity or
                                    // IsNullable counts as false, so unknown nullability becomes
                                    // NOT NULL.
                                    builder.AppendFormat("{0} {1} {2} {3}", refColumn.ColumnName, refColumn.FullSqlType, refColumn.IsIdentity ?? false ? "IDENTITY" : string.Empty, refColumn.IsNullable ?? false ? "NULL" : "NOT NULL");
                                }
                                builder.Append(")");

                                // No primary or foreign keys are scripted here; the constraint
                                // pass below adds them to the new table.
                                var createTableCmd = db.Connection.CreateCommand();
                                createTableCmd.CommandText = builder.ToString();
                                createTableCmd.ExecuteNonQuery();
                            }
                            else
                            {
                                // Table exists, check for missing columns
                                foreach (var refColumn in refTable.Columns)
                                {
                                    var column = table.Columns.Where(c => c.ColumnName == refColumn.ColumnName).FirstOrDefault();
                                    if (column == null)
                                    {
                                        // Column doesn't exist create it
                                        var addColCmd = db.Connection.CreateCommand();
                                        // A null IsNullable is treated as not nullable.
                                        if (refColumn.IsNullable ?? false)
                                        {
                                            addColCmd.CommandText = string.Format("ALTER TABLE {0} ADD {1} {2} NULL", refColumn.TableName, refColumn.ColumnName, refColumn.FullSqlType);
                                        }
                                        else
                                        {
                                            // A NOT NULL column added to a table that may already
                                            // hold rows needs a default, so one named
                                            // DF_<table>_<column> is attached. Its value is 0 when
                                            // the model column has no Length and an empty string
                                            // when it has one; for example, a Length-less column
                                            // Count on Orders gets DF_Orders_Count DEFAULT 0.
                                            addColCmd.CommandText = string.Format("ALTER TABLE {0} ADD {1} {2} NOT NULL CONSTRAINT DF_{0}_{1} DEFAULT {3}", refColumn.TableName, refColumn.ColumnName, refColumn.FullSqlType, refColumn.Length == null ? "0" : "''");
                                        }
                                        addColCmd.ExecuteNonQuery();
                                    }
                                    else
                                    {
                                        // column exists, check it's correct
                                        if (refColumn.SqlDbType != column.SqlDbType || refColumn.Length != column.Length || refColumn.IsNullable != column.IsNullable)
                                        {
                                            // Update column
                                            var alterColCmd = db.Connection.CreateCommand();
                                            // This runs when type, length or nullability differ;
                                            // the statement restates the full type and
                                            // nullability, and unlike the ADD path it attaches no
                                            // default.
                                            alterColCmd.CommandText = string.Format("ALTER TABLE {0} ALTER COLUMN {1} {2} {3}", refColumn.TableName, refColumn.ColumnName, refColumn.FullSqlType, refColumn.IsNullable ?? false ? "NULL" : "NOT NULL");
                                            alterColCmd.ExecuteNonQuery();
                                        }
                                    }
                                }
                            }
                        }

                        // Find missing constraints
                        foreach (var refConstraint in newDatabase.Constraints)
                        {
                            // Constraints are matched on FullName. A missing one is created, and
                            // an existing foreign key is recreated only when its referenced table
                            // or column has changed; an existing primary key is never altered.
                            var constraint = originalDatabase.Constraints.Where(c => c.FullName == refConstraint.FullName).FirstOrDefault();

                            var updateConstraint = false;
                            if (constraint == null)
                            {
                                updateConstraint = true;
                            }
                            else if (refConstraint.IsForeignKey)
                            {
                                // Need to check if the reference table&column match and if not remove the constraint and add the new one

                                if (refConstraint.ForeignTableName != constraint.ForeignTableName || refConstraint.ForeignColumnName != constraint.ForeignColumnName)
                                {
                                    updateConstraint = true;

                                    // Drop the existing constraint
                                    var dropConstCmd = db.Connection.CreateCommand();
                                    // The old constraint is dropped first because the replacement
                                    // is added below under the same FullName.
                                    dropConstCmd.CommandText = string.Format("ALTER TABLE {0} DROP CONSTRAINT {1}", refConstraint.TableName, refConstraint.FullName);
                                    dropConstCmd.ExecuteNonQuery();
                                }
                            }

                            if (updateConstraint)
                            {
                                var createConstraintCmd = db.Connection.CreateCommand();
                                // Any constraint that is not a primary key is scripted as a
                                // foreign key.
                                if (refConstraint.IsPrimaryKey)
                                {
                                    // Creates a single-column clustered primary key on the PRIMARY
                                    // filegroup.
                                    createConstraintCmd.CommandText = string.Format("ALTER TABLE {0} ADD CONSTRAINT [{1}] PRIMARY KEY CLUSTERED ( {2} ASC ) ON [PRIMARY]", refConstraint.TableName, refConstraint.FullName, refConstraint.ColumnName);
                                }
                                else
                                {
                                    // WITH CHECK makes SQL Server validate existing rows against
                                    // the new key, so rows without a match make the statement fail
                                    // and the whole transaction roll back.
                                    createConstraintCmd.CommandText = string.Format(@"ALTER TABLE {0} WITH CHECK ADD CONSTRAINT {1} FOREIGN KEY({2})
								REFERENCES {3} ({4})", refConstraint.TableName, refConstraint.FullName, refConstraint.ColumnName, refConstraint.ForeignTableName, refConstraint.ForeignColumnName);
                                }
                                createConstraintCmd.ExecuteNonQuery();
                            }
                        }

                        // This marks the scope for commit; the commit itself happens when the
                        // scope is disposed at the end of this using block.
                        tran.Complete();
                    }
                }
            }
            catch
            {
                throw;
            }
            finally
            {
                // Drop the temp db

                using (var db = new CIContext(new SqlConnectionStringBuilder(connNewDatabaseBuilder.ToString()) { InitialCatalog = "master" }.ToString()))
                {
                    // The connection points at master because a database cannot be dropped by a
                    // session that is using it.
                    if (db.Connection.State == ConnectionState.Closed)
                    {
                        db.Connection.Open();
                    }

                    var cmd = db.Connection.CreateCommand();

                    // SINGLE_USER WITH ROLLBACK IMMEDIATE ends other sessions on the scratch
                    // database, such as pooled connections left from loading its schema, which
                    // would otherwise block the DROP.
                    cmd.CommandText = string.Format("ALTER DATABASE {0} SET  SINGLE_USER WITH ROLLBACK IMMEDIATE", connNewDatabaseBuilder.InitialCatalog);
                    cmd.ExecuteNonQuery();
                    cmd = db.Connection.CreateCommand();
                    cmd.CommandText = string.Format("DROP DATABASE {0}", connNewDatabaseBuilder.InitialCatalog);
                    cmd.ExecuteNonQuery();
                }
            }
        }
    }
}
