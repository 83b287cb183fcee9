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

		/// <summary>
		/// An update that fails (a note of a project that is gone keeps its foreign key from being
		/// made again) ends with an error code; once the note is deleted the next update makes it.
		/// </summary>
		[Fact]
		public void FailedUpdateEndsWithAnErrorCode()
		{
			Execute("ALTER TABLE [dbo].[Note] DROP CONSTRAINT [Project_Note]");
			Execute("INSERT INTO [dbo].[Note] ([ProjectId], [UserId], [UserName], [Time], [IsDeleted]) VALUES (99999, 1, N'admin', 0, 0)");
			try
			{
				Assert.StartsWith("Error updating database", DatabaseFixture.RunSchemaTool());
				Assert.Equal(1, System.Environment.ExitCode);
			}
			finally
			{
				System.Environment.ExitCode = 0;
				Execute("DELETE FROM [dbo].[Note] WHERE [ProjectId] = 99999");
			}

			Assert.Equal("Database updated", DatabaseFixture.RunSchemaTool());
			Assert.Contains(Schema().Constraints, c => c.FullName == "Project_Note" && c.IsForeignKey);
		}

		/// <summary>
		/// A link table's column that is in its primary key and is a foreign key reads as both.
		/// </summary>
		[Fact]
		public void ColumnOfALinkTableIsPrimaryAndForeignKey()
		{
			Execute("CREATE TABLE [dbo].[ProjectLink] ([ProjectId] [int] NOT NULL, [LinkedId] [int] NOT NULL, " +
				"CONSTRAINT [PK_ProjectLink] PRIMARY KEY ([ProjectId], [LinkedId]), " +
				"CONSTRAINT [FK_ProjectLink_Project] FOREIGN KEY ([ProjectId]) REFERENCES [dbo].[Project] ([ProjectId]))");
			try
			{
				SqlColumn column = Schema().Tables.Single(t => t.TableName == "ProjectLink").Columns.Single(c => c.ColumnName == "ProjectId");
				Assert.True(column.IsPrimaryKey);
				Assert.True(column.IsForeignKey);
			}
			finally
			{
				Execute("DROP TABLE [dbo].[ProjectLink]");
			}
		}
	}
}
