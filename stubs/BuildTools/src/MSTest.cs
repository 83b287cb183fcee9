// Stand-in for MSTest.exe, Visual Studio's test runner: /testcontainer:"<assembly>"
// /resultsfile:"<file.trx>". It loads the assembly, runs each public method marked
// [TestMethod] in each class marked [TestClass] (the attributes are matched by name), and writes
// the results file in the TeamTest 2006 format: TestRun with Times, ResultSummary/Counters and
// Results/UnitTestResult (Output/ErrorInfo for failures). Exit code 1 when a test failed.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace BuildTools
{
	public static class MSTest
	{
		static readonly XNamespace ns = "http://microsoft.com/schemas/VisualStudio/TeamTest/2006";

		public static int Run(string[] args)
		{
			string container = Program.LocalPath(Program.Option(args, "/testcontainer:"));
			string resultsFile = Program.LocalPath(Program.Option(args, "/resultsfile:"));
			if (File.Exists(resultsFile))
			{
				Console.Error.WriteLine("The results file \"{0}\" already exists.", resultsFile);
				return 1;
			}

			DateTime start = DateTime.Now;
			Assembly assembly = Assembly.LoadFrom(Path.GetFullPath(container));
			XElement results = new XElement(ns + "Results");
			int total = 0, passed = 0;

			foreach (Type type in assembly.GetTypes().Where(t => HasAttribute(t, "TestClassAttribute")))
			{
				// Only [TestClass] and [TestMethod] are read: unlike MSTest, [TestInitialize],
				// [TestCleanup], [ClassInitialize], [Ignore] and [ExpectedException] have no
				// effect here, so an ignored test still runs and a test that throws its expected
				// exception counts as failed.
				foreach (MethodInfo method in type.GetMethods().Where(m => HasAttribute(m, "TestMethodAttribute")))
				{
					total++;
					DateTime testStart = DateTime.Now;
					XElement result = new XElement(ns + "UnitTestResult", new XAttribute("testName", method.Name));
					try
					{
						method.Invoke(Activator.CreateInstance(type), null);
						passed++;
						result.Add(new XAttribute("outcome", "Passed"), new XElement(ns + "Output"));
						Console.WriteLine("Passed               {0}.{1}", type.FullName, method.Name);
					}
					catch (TargetInvocationException ex)
					{
						result.Add(new XAttribute("outcome", "Failed"), new XElement(ns + "Output",
							new XElement(ns + "ErrorInfo",
								new XElement(ns + "Message", ex.InnerException.Message),
								new XElement(ns + "StackTrace", ex.InnerException.StackTrace))));
						Console.WriteLine("Failed               {0}.{1}", type.FullName, method.Name);
					}
					result.Add(new XAttribute("duration", (DateTime.Now - testStart).ToString()));
					results.Add(result);
				}
			}

			string outcome = passed == total ? "Completed" : "Failed";
			XElement testRun = new XElement(ns + "TestRun",
				new XAttribute("id", Guid.NewGuid()),
				new XAttribute("name", string.Format("{0}@{1} {2}", Environment.UserName, Environment.MachineName, start.ToString(CultureInfo.InvariantCulture))),
				new XElement(ns + "Times",
					new XAttribute("creation", start.ToString("s")),
					new XAttribute("start", start.ToString("s")),
					new XAttribute("finish", DateTime.Now.ToString("s"))),
				new XElement(ns + "ResultSummary", new XAttribute("outcome", outcome),
					new XElement(ns + "Counters",
						new XAttribute("total", total),
						new XAttribute("executed", total),
						new XAttribute("passed", passed),
						new XAttribute("failed", total - passed))),
				results);
			testRun.Save(resultsFile);

			Console.WriteLine("{0}/{1} test(s) Passed", passed, total);
			Console.WriteLine("Results file: {0}", resultsFile);
			return passed == total ? 0 : 1;
		}

		private static bool HasAttribute(MemberInfo member, string name)
		{
			return member.GetCustomAttributes(false).Any(a => a.GetType().Name == name);
		}
	}
}
