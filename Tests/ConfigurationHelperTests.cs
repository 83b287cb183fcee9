using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The installer's configuration helper (CIConfigurationHelper), run as a program on a copy of a shipped config.
	/// </summary>
	public class ConfigurationHelperTests
	{
		private static string Setting(string config, string name)
		{
			return XDocument.Load(config).Root.Element("applicationSettings").Element("CI.Build.Properties.Settings").Elements("setting")
				.Single(s => (string)s.Attribute("name") == name).Element("value").Value;
		}

		/// <summary>
		/// -build without the NUnit folder (-p3:) or without the NAnt folder (-p5:) writes the other
		/// settings and leaves that folder as shipped.
		/// </summary>
		[Fact]
		public void BuildServerSettingsAreWrittenWithoutAToolFolder()
		{
			string helper = Path.Combine(Checkout.Root, "CIConfigurationHelper", "bin", new DirectoryInfo(System.AppDomain.CurrentDomain.BaseDirectory).Parent.Name, "net48", "CIConfigurationHelper.exe");
			string config = Path.GetTempFileName();
			try
			{
				foreach (string missing in new[] { "-p3:", "-p5:" })
				{
					File.Copy(Path.Combine(Checkout.Root, "CIBuild", "App.config"), config, true);
					string[] args = { "-build", "-f:" + CIServiceFixture.Quote(config), "-p1:/srv/work", "-p2:/srv/artifacts", "-p3:/srv/nunit", "-p4:build-host", "-p5:/srv/nant" };
					CIServiceFixture.Run("mono", CIServiceFixture.Quote(helper) + " " + string.Join(" ", args.Where(a => !a.StartsWith(missing))));

					Assert.Equal("/srv/work", Setting(config, "WorkingDir"));
					Assert.Equal("/srv/artifacts", Setting(config, "ArtifactDir"));
					Assert.Equal("net.tcp://build-host:25600/CISystem/CISystemWCF", Setting(config, "CISystemServerUrl"));
					Assert.Equal(missing == "-p3:" ? "NUnit" : "/srv/nunit", Setting(config, "NUnitInstallationDir"));
					Assert.Equal(missing == "-p5:" ? "NAnt" : "/srv/nant", Setting(config, "NAntInstallationDir"));
				}
			}
			finally
			{
				File.Delete(config);
			}
		}
	}
}
