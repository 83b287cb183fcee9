/*
 * Wraps a LINQ to SQL context over the CI tables so that it can be built from the configured
 * connection string, from any other connection string, or from a connection the caller already
 * holds. A string becomes a connection from the SqlClient provider factory that SqlClientFactory
 * finds in the configuration. Only a connection built that way is remembered in ownConnection and
 * disposed along with the context. The table properties give one typed query root for each entity
 * class.
 */
using System.Configuration;
using System.Data;
using System.Data.Common;
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace CI.DAL
{
	/// <summary>
	/// The LINQ to SQL context of the CI database. A connection string is opened through the
	/// provider registered as System.Data.SqlClient; a given connection is shared with its owner.
	/// </summary>
	public class CIContext : DataContext
	{
		/// <summary>
		/// The parameterless constructor looks up this key in the connectionStrings configuration,
		/// so the entry must be present there.
		/// </summary>
		public const string ConnectionStringName = "CI.DAL.Properties.Settings.CISystemConnectionString";

		/// <summary>
		/// A single attribute mapping source is shared by every instance, so the mapping attributes
		/// of each entity type are read from one place.
		/// </summary>
		private static readonly MappingSource mappingSource = new AttributeMappingSource();

		private readonly IDbConnection ownConnection;

		public CIContext()
			: this(ConfigurationManager.ConnectionStrings[ConnectionStringName].ConnectionString)
		{
		}

		public CIContext(string connection)
			: base(Connect(connection), mappingSource)
		{
			// Remembering the connection marks it as created here, so Dispose releases it once the
			// context is done.
			ownConnection = Connection;
		}

		/// <summary>
		/// ownConnection stays null on this path, so this class's Dispose leaves the given
		/// connection to its owner.
		/// </summary>
		public CIContext(IDbConnection connection)
			: base(connection, mappingSource)
		{
		}

		/// <summary>
		/// The provider that the configuration maps System.Data.SqlClient to, else SqlClient: Mono's
		/// DbProviderFactories.GetFactory(string) keeps its own SqlClient before a configured one.
		/// </summary>
		private static DbProviderFactory SqlClientFactory()
		{
			// The as cast gives null when the section is absent or is not a DataSet, and the code
			// then falls through to the lookup by invariant name.
			var config = ConfigurationManager.GetSection("system.data") as DataSet;
			if (config != null && config.Tables.Contains("DbProviderFactories"))
				foreach (DataRow row in config.Tables["DbProviderFactories"].Rows)
					if ("System.Data.SqlClient".Equals(row["InvariantName"]))
						return DbProviderFactories.GetFactory(row);
			return DbProviderFactories.GetFactory("System.Data.SqlClient");
		}

		private static IDbConnection Connect(string connectionString)
		{
			// The connection is only created and given its string here, not opened.
			DbConnection connection = SqlClientFactory().CreateConnection();
			connection.ConnectionString = connectionString;
			return connection;
		}

		/// <summary>
		/// The base context is disposed first, and then the connection that this instance made
		/// itself.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
			if (disposing && ownConnection != null)
				ownConnection.Dispose();
		}

		/// <summary>
		/// Each property calls GetTable on every access and returns the table for that entity type
		/// on this context.
		/// </summary>
		public Table<Entities.BuildServer> BuildServers { get { return GetTable<Entities.BuildServer>(); } }

		public Table<Entities.Project> Projects { get { return GetTable<Entities.Project>(); } }

		public Table<Entities.Branch> Branches { get { return GetTable<Entities.Branch>(); } }

		public Table<Entities.Note> Notes { get { return GetTable<Entities.Note>(); } }

		public Table<Entities.SubProjectHistory> SubProjectHistories { get { return GetTable<Entities.SubProjectHistory>(); } }

		public Table<Entities.BuildSettingsHistory> BuildSettingsHistories { get { return GetTable<Entities.BuildSettingsHistory>(); } }

		public Table<Entities.BuildTaskHistory> BuildTaskHistories { get { return GetTable<Entities.BuildTaskHistory>(); } }

		public Table<Entities.IntegrationHistory> IntegrationHistories { get { return GetTable<Entities.IntegrationHistory>(); } }

		public Table<Entities.IntegrationDependency> IntegrationDependencies { get { return GetTable<Entities.IntegrationDependency>(); } }

		public Table<Entities.SettingsHistory> SettingsHistories { get { return GetTable<Entities.SettingsHistory>(); } }
	}
}
