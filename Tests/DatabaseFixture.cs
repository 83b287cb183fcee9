using System;
using System.IO;
using System.Reflection;
using CI.DAL;
using Xunit;

// The collections share process-wide state (the configuration that the web tests swap, the
// databases, the services' ports), so they run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
	/// <summary>
	/// The tests' own database (named in Tests.dll.config), made anew by the schema tool.
	/// </summary>
	public class DatabaseFixture
	{
		public DatabaseFixture()
		{
			using (var db = new CIContext())
				if (db.DatabaseExists())
					db.DeleteDatabase();
			Assert.Equal("Database created", RunSchemaTool());
		}

		/// <summary>
		/// Runs the schema tool's Main in this process, on this process's configuration, and
		/// returns what it printed.
		/// </summary>
		public static string RunSchemaTool()
		{
			var output = new StringWriter();
			TextWriter console = Console.Out;
			Console.SetOut(output);
			try
			{
				Assembly.Load("SchemaTool").EntryPoint.Invoke(null, new object[] { new string[0] });
			}
			finally
			{
				Console.SetOut(console);
			}
			return output.ToString().Trim();
		}
	}

	[CollectionDefinition("Database")]
	public class DatabaseCollection : ICollectionFixture<DatabaseFixture>
	{
	}
}
