using System.Collections.Generic;
using CI.DAL;
using CI.DAL.TaskSettings;
using Xunit;

namespace Tests
{
	public class TaskSettingsTests
	{
		/// <summary>
		/// One row per task type, each with settings of that type. DataLayerTests also stores these
		/// through the database.
		/// </summary>
		public static IEnumerable<object[]> EachTaskType()
		{
			yield return new object[] { BuildTaskTypeEnum.VS2003, new VS2003Settings { buildType = "Release", solutionName = "A.sln", projectName = "A.csproj", artifactSubDir = "bin" } };
			yield return new object[] { BuildTaskTypeEnum.VS2005, new VS2005Settings { buildType = "Debug", solutionName = "B.sln" } };
			yield return new object[] { BuildTaskTypeEnum.VS2008, new VS2008Settings { buildType = "Release", projectName = "C.csproj" } };
			yield return new object[] { BuildTaskTypeEnum.AspNet2_0, new AspNet2_0Settings { debug = true, deployType = AspNet2_0Settings.DeployTypeEnum.Merge, solutionSubDir = "web", artifactSubDir = "out" } };
			yield return new object[] { BuildTaskTypeEnum.StaticData, new StaticDataSettings { workSubDir = "data", artifactSubDir = "copy" } };
			yield return new object[] { BuildTaskTypeEnum.Custom, new CustomSettings { buildTool = CustomSettings.BuildToolEnum.MSBuild, buildScript = "build.proj", targetFileName = "x.css" } };
			yield return new object[] { BuildTaskTypeEnum.NUnit, new NUnitSettings { targetFileName = "T.dll" } };
			yield return new object[] { BuildTaskTypeEnum.MSTest, new MSTestSettings { targetFileName = "M.dll" } };
		}

		[Theory]
		[MemberData(nameof(EachTaskType))]
		public void SettingsOfEachTaskTypeReadBackAsWritten(BuildTaskTypeEnum type, TaskSettings settings)
		{
			// ToString gives the stored form; parsing it with the task type must give back the
			// same class and the same text.
			string stored = settings.ToString();

			TaskSettings read = TaskSettings.Parse(type, stored);

			Assert.IsType(settings.GetType(), read);
			Assert.Equal(stored, read.ToString());
		}

		[Fact]
		public void SettingsOfAnotherTypeAreRefused()
		{
			string nunit = new NUnitSettings { targetFileName = "T.dll" }.ToString();

			// Text written by another type's settings gives null rather than an object of the
			// wrong type.
			Assert.Null(TaskSettings.Parse(BuildTaskTypeEnum.MSTest, nunit));
		}

		[Fact]
		public void NoStoredSettingsGiveDefaults()
		{
			// Empty stored text gives a default object rather than null.
			var read = (CustomSettings)TaskSettings.Parse(BuildTaskTypeEnum.Custom, "");

			Assert.Null(read.buildScript);
		}

		[Fact]
		public void SubProjectDirectoriesReadBackFromTheirStoredText()
		{
			var settings = new BuildSettings { SubProjectsDirectories = new Dictionary<int, string> { { 3, @"src\a" }, { 7, "lib, x" } } };

			string stored = settings.SubProjectsDirectoriesText;
			var read = new BuildSettings { SubProjectsDirectoriesText = stored };

			// Each entry is written as [id, directory] with nothing between entries. A directory
			// holding ", " (7 -> "lib, x") must still read back whole.
			Assert.Equal("[3, src\\a][7, lib, x]", stored);
			Assert.Equal(settings.SubProjectsDirectories, read.SubProjectsDirectories);
		}
	}
}
