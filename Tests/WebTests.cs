/*
 * Checks parts of the web site and its installer from the outside, each test standing alone. They
 * cover stripping a query key, reading the service's status into the site's type, showing stored
 * statuses and an NUnit report, filling the transformation cache from several threads, and the
 * installer's and start code's use of web.config. The site's types are reached through the web
 * alias. Tests that change shared state undo it in finally: the request context, the static
 * transformation cache and the temporary files.
 */
extern alias web;

using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Xml.Linq;
using SignIn;
using Xunit;
using SiteStatus = web::CISystem.CISystemStatus;

namespace Tests
{
	public class WebTests
	{
		[Fact]
		public void LanguageSwitchTakesOnlyTheLangKeyOutOfTheAddress()
		{
			// Only the exact lang key goes; language=x, which shares its first letters, must stay.
			Assert.Equal("http://h/ProjectDetails.aspx?projectid=2&language=x",
				web::Types.Url.RemoveFromQueryString("http://h/ProjectDetails.aspx?projectid=2&lang=en-US&language=x", "lang"));
			// When lang was the only parameter, the question mark goes with it and the bare page
			// address is left.
			Assert.Equal("http://h/ProjectList.aspx", web::Types.Url.RemoveFromQueryString("http://h/ProjectList.aspx?lang=en-GB", "lang"));
		}

		/// <summary>
		/// The service's status as it travels, read by the site's client: an idle service is shown as
		/// Failing (servers answer), a building one as Working.
		/// </summary>
		[Theory]
		[InlineData(CI.CISystem.CISystemStatus.CISystemStatusEnum.Idle, SiteStatus.CISystemStatusEnum.Failing)]
		[InlineData(CI.CISystem.CISystemStatus.CISystemStatusEnum.Working, SiteStatus.CISystemStatusEnum.Working)]
		[InlineData(CI.CISystem.CISystemStatus.CISystemStatusEnum.NotAvailable, SiteStatus.CISystemStatusEnum.NotAvailable)]
		public void ServiceStatusReadsAsTheSiteStatus(CI.CISystem.CISystemStatus.CISystemStatusEnum sent, SiteStatus.CISystemStatusEnum shown)
		{
			// The status is written with the service's own type and read back with the site's
			// type, so the test passes only while both data contracts agree on name and namespace.
			var stream = new MemoryStream();
			new DataContractSerializer(typeof(CI.CISystem.CISystemStatus)).WriteObject(stream,
				new CI.CISystem.CISystemStatus { Status = sent, BuildServers = 3, WorkingBuildServers = 1 });
			// The stream is rewound after writing, because ReadObject reads from the current
			// position.
			stream.Position = 0;

			var read = (SiteStatus)new DataContractSerializer(typeof(SiteStatus)).ReadObject(stream);

			// Failing and Idle are the same enum value (0), so the Idle row passes when Idle comes
			// through unchanged.
			Assert.Equal(shown, read.Status);
			Assert.Equal(3, read.BuildServers);
			Assert.Equal(1, read.WorkingBuildServers);
		}

		/// <summary>
		/// A project's status is shown by its stored name, the service's (Success, not the data
		/// layer's older Successful).
		/// </summary>
		[Theory]
		[InlineData("Success", "Successful")]
		[InlineData("BuildQueued", "Queued")]
		[InlineData("Exception", "Exception")]
		public void StoredStatusShowsItsText(string stored, string text)
		{
			Assert.Equal(text, web::Types.IntegrationStatus.Display((object)stored));
		}

		/// <summary>
		/// A failed NUnit suite whose ignored test case has no success attribute: the section is shown,
		/// with the failing case.
		/// </summary>
		[Fact]
		public void NUnitSectionOfAFailedSuiteWithAnIgnoredTest()
		{
			// The suite has three cases: one passes, one fails with a message and stack trace, and
			// one was not executed and has no success attribute.
			XDocument output = XDocument.Parse(@"<root><Build><NUnit>
				<test-results name='Lib.Tests.dll' total='3' failures='1' not-run='1'><test-suite name='Lib.Tests' success='False' time='0.2'><results>
					<test-case name='Lib.Tests.Adds' executed='True' success='True' />
					<test-case name='Lib.Tests.Fails' executed='True' success='False'><failure><message>expected 2</message><stack-trace>at Fails()</stack-trace></failure></test-case>
					<test-case name='Lib.Tests.Later' executed='False'><reason><message>ignored</message></reason></test-case>
				</results></test-suite></test-results></NUnit></Build></root>");
			List<Control> controls = Checkout.KeepingConfiguration(() => {
				// The request context is set only for the Transform call and is cleared in
				// finally, so it doesn't outlive the call even when Transform throws.
				HttpContext.Current = new HttpContext(new HttpRequest("IntegrationDetails.aspx", "http://localhost/IntegrationDetails.aspx", string.Empty), new HttpResponse(TextWriter.Null));
				try
				{
					return new web::Types.NUnitTransformation().Transform(output, true);
				}
				finally
				{
					HttpContext.Current = null;
				}
			});

			// Cast throws if any returned control is not a LiteralControl, so the test also
			// requires that every control is a literal.
			string text = string.Concat(controls.Cast<LiteralControl>().Select(c => c.Text));
			Assert.Contains(web::Resources.Resource.NUnitTestResults, text);
			Assert.Contains("1. Lib.Tests.Fails", text);
			// The ignored case must not appear in the list at all.
			Assert.DoesNotContain("Lib.Tests.Later", text);
		}

		/// <summary>
		/// Requests that ask for the details page's transformations at the same time, right after the
		/// start, each get the whole configured list.
		/// </summary>
		[Fact]
		public void TransformationsAskedForAtOnceAreEachComplete()
		{
			// The private static cache is reached by reflection so that each round can empty it
			// and start cold.
			FieldInfo cached = typeof(web::Types.TransformationBase).GetField("transformations", BindingFlags.Static | BindingFlags.NonPublic);
			// The expected count is the number of comma-separated entries in the Transformations
			// setting; for example, "a,b,c" gives 3.
			int configured = ConfigurationManager.AppSettings["Transformations"].Split(',').Length;
			try
			{
				// A race is only likely, not certain, in any single round, so the cold start is
				// repeated 200 times.
				for (int round = 0; round < 200; round++)
				{
					cached.SetValue(null, null);
					// The barrier holds all four threads until each has arrived, so that their
					// GetTransformations calls overlap.
					var barrier = new Barrier(4);
					// Each thread writes only its own slot, and Join comes before the check, so no
					// lock is needed.
					var counts = new int[4];
					Thread[] threads = Enumerable.Range(0, 4).Select(i => new Thread(() => {
						barrier.SignalAndWait();
						// A fault here would end the test run; it counts as no list.
						try { counts[i] = web::Types.TransformationBase.GetTransformations().Count; }
						catch (Exception) { counts[i] = -1; }
					})).ToArray();
					Array.ForEach(threads, t => t.Start());
					Array.ForEach(threads, t => t.Join());

					// A thread that threw (-1) or saw a partly built list fails the round.
					Assert.All(counts, count => Assert.Equal(configured, count));
				}
			}
			finally
			{
				// The cache is emptied again so that later tests build it normally.
				cached.SetValue(null, null);
			}
		}

		/// <summary>
		/// The installer's -web step on the site's web.config: every value it writes has its place.
		/// </summary>
		[Fact]
		public void InstallerSetsTheWebConfig()
		{
			// The checked-in web.config is copied to a uniquely named temporary file, so the
			// installer step never changes the original.
			string file = Path.Combine(Path.GetTempPath(), "web-" + Guid.NewGuid().ToString("N") + ".config");
			File.Copy(Path.Combine(Checkout.WebFolder, "web.config"), file);
			try
			{
				new CI.ConfigurationHelper.ConfigurationHelper().ConfigureCISystemWeb(file, "127.0.0.1", "u", "p", "localhost", "localhost", "mailer", "secret", "/srv/site", "KEY", false);

				XElement config = XDocument.Load(file).Root;
				// Single throws when the named connection string is missing or appears twice, so
				// each lookup also checks uniqueness.
				Func<string, string> connection = name => config.Element("connectionStrings").Elements("add").Single(a => (string)a.Attribute("name") == name).Attribute("connectionString").Value;
				Assert.Equal("net.tcp://localhost:25600/CISystem/CISystemWCF", config.Element("appSettings").Elements("add").Single(a => (string)a.Attribute("key") == "CISystemServerUrl").Attribute("value").Value);
				Assert.Contains("Initial Catalog=aspnetdb", connection("LocalSqlServer"));
				Assert.Contains("Initial Catalog=CISystem;", connection("CI.DAL.Properties.Settings.CISystemConnectionString"));
				Assert.Contains("User ID=u", connection("CI.DAL.Properties.Settings.CISystemConnectionString"));
				XElement network = config.Element("system.net").Element("mailSettings").Element("smtp").Element("network");
				// The three smtp attributes are compared in order: host, userName, password.
				Assert.Equal(new[] { "localhost", "mailer", "secret" }, new[] { "host", "userName", "password" }.Select(a => network.Attribute(a).Value));
				Assert.Equal("KEY", config.Element("applicationSettings").Element("License.Properties.Settings").Element("setting").Element("value").Value);
			}
			finally
			{
				File.Delete(file);
			}
		}

		/// <summary>
		/// The site's start code creates admin with the AdminPassword setting, admin, through the
		/// membership provider web.config names.
		/// </summary>
		[Fact]
		public void WebConfigLetsTheStartCodeCreateAdmin()
		{
			XElement config = XDocument.Load(Path.Combine(Checkout.WebFolder, "web.config")).Root;
			string password = (string)config.Element("appSettings").Elements("add").Single(a => (string)a.Attribute("key") == "AdminPassword").Attribute("value");
			Assert.Equal("admin", password);
			// Element takes the first provider entry under membership, and the test reads that
			// one.
			XElement add = config.Element("system.web").Element("membership").Element("providers").Element("add");
			var settings = new NameValueCollection();
			// Initialize takes the name as a separate argument; type is passed on neither way.
			foreach (XAttribute attribute in add.Attributes().Where(a => a.Name != "name" && a.Name != "type"))
				settings[attribute.Name.LocalName] = attribute.Value;
			string file = Path.Combine(Path.GetTempPath(), "users-" + Guid.NewGuid().ToString("N") + ".xml");
			// userFile is pointed at a temporary file, so the user created here never reaches a
			// real user store.
			settings["userFile"] = file;
			var provider = new XmlMembershipProvider();
			provider.Initialize("SignIn", settings);
			try
			{
				MembershipCreateStatus status;
				provider.CreateUser("admin", password, null, null, null, true, null, out status);

				Assert.Equal(MembershipCreateStatus.Success, status);
				// The literal "admin" is used for validation, so this proves the setting's value
				// is the password that was stored.
				Assert.True(provider.ValidateUser("admin", "admin"));
			}
			finally
			{
				File.Delete(file);
			}
		}
	}
}
