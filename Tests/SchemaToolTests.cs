using System.Data.SqlClient;
using System.Linq;
using CI.DAL;
using DatabaseSchema.Sql;
using Xunit;

namespace Tests
{
	[Collection("Database")]
	public class SchemaToolTests
	{
		private static void Execute(string sql)
		{
			using (var db = new CIContext())
				db.ExecuteCommand(sql);
		}

		private static SqlDatabaseSchema Schema()
		{
			var builder = new SqlConnectionStringBuilder(System.Configuration.ConfigurationManager.ConnectionStrings[CIContext.ConnectionStringName].ConnectionString);
			var schema = new SqlDatabaseSchema("System.Data.SqlClient", builder);
			schema.Load();
			return schema;
		}

		[Fact]
		public void UpdateRestoresWhatWasDroppedAndLeavesNoScratchDatabase()
		{
			Execute("ALTER TABLE [dbo].[Note] DROP COLUMN [Text]");
			Execute("DROP TABLE [dbo].[SettingsHistory]");

			Assert.Equal("Database updated", DatabaseFixture.RunSchemaTool());

			SqlDatabaseSchema schema = Schema();
			Assert.Contains(schema.Tables.Single(t => t.TableName == "Note").Columns, c => c.ColumnName == "Text" && c.IsNullable == true);
			Assert.Contains(schema.Constraints, c => c.TableName == "SettingsHistory" && c.IsPrimaryKey);
			Settings.Save(Settings.Default);
			using (var db = new CIContext())
				Assert.DoesNotContain(db.ExecuteQuery<string>("SELECT SCHEMA_NAME FROM INFORMATION_SCHEMA.SCHEMATA"), name => name.StartsWith("CISystem_"));
		}
	}
}
