using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace CI
{
	/// <summary>
	/// What each part of a version number is. The web's dropdowns hold the values 1 to 4, then 0.
	/// </summary>
	public enum VersionNumberType
	{
		/// <summary>Counts the builds of the whole branch tree: a branch goes on counting.</summary>
		UIDNumber = 0,
		/// <summary>Set by the user and kept.</summary>
		Fixed = 1,
		/// <summary>Set by the user; a new branch takes the highest of its tree plus one.</summary>
		Branch = 2,
		/// <summary>Counts the builds; a new branch starts again at 0.</summary>
		Build = 3,
		/// <summary>The version-control revision of the build. Only trailing parts are dynamic.</summary>
		Dynamic = 4
	}

	/// <summary>
	/// The form of a project's version number: one VersionNumberType for each of its four parts.
	/// Versions are written as the parts joined by dots. A project's version holds the parts before
	/// the dynamic ones (e.g. 1.2.17), a build's version all of them (e.g. 1.2.17.4711).
	/// </summary>
	[DataContract]
	public class VersionNumberPrototype
	{
		[DataMember]
		public VersionNumberType[] numberTypes = { VersionNumberType.Fixed, VersionNumberType.Branch, VersionNumberType.Build, VersionNumberType.Dynamic };

		public static VersionNumberPrototype Default
		{
			get { return new VersionNumberPrototype(); }
		}

		/// <summary>
		/// Reads the stored form, one digit for each part; an empty text gives the default.
		/// </summary>
		public static VersionNumberPrototype Parse(string prototype)
		{
			if (string.IsNullOrEmpty(prototype) || prototype.Trim().Length == 0)
				return Default;
			return new VersionNumberPrototype { numberTypes = prototype.Trim().Select(c => (VersionNumberType)(c - '0')).ToArray() };
		}

		public override string ToString()
		{
			return string.Concat(numberTypes.Select(t => ((int)t).ToString()).ToArray());
		}

		private string[] Parts(string version)
		{
			string[] given = (version ?? string.Empty).Trim().Split('.');
			return numberTypes.Select((t, i) => i < given.Length && given[i].Trim().Length > 0 ? given[i].Trim() : "0").ToArray();
		}

		private string Join(string[] parts, bool withDynamic)
		{
			return string.Join(".", parts.Where((p, i) => withDynamic || numberTypes[i] != VersionNumberType.Dynamic).ToArray());
		}

		/// <summary>
		/// The version of a new project (isNew, from the parts the user typed) or of a new build
		/// of a project at the given version: the counters go up by one, and the build's dynamic
		/// parts take the revision.
		/// </summary>
		public string NewVersion(string version, string revision, bool isNew)
		{
			string[] parts = Parts(version);
			for (int i = 0; i < parts.Length; i++)
			{
				if (numberTypes[i] == VersionNumberType.Dynamic && !string.IsNullOrEmpty(revision) && revision.Trim().Length > 0)
					parts[i] = revision.Trim();
				else if (!isNew && (numberTypes[i] == VersionNumberType.Build || numberTypes[i] == VersionNumberType.UIDNumber))
					parts[i] = (int.Parse(parts[i]) + 1).ToString();
			}
			return Join(parts, !isNew);
		}

		/// <summary>
		/// Takes a version reported by a build into the project's current one: the parts the user
		/// sets stay as they are now, the counters come from the build.
		/// </summary>
		public string SetVersion(string current, string reported)
		{
			string[] parts = Parts(current);
			string[] builtParts = Parts(reported);
			for (int i = 0; i < parts.Length; i++)
				if (numberTypes[i] != VersionNumberType.Fixed && numberTypes[i] != VersionNumberType.Branch)
					parts[i] = builtParts[i];
			return Join(parts, false);
		}

		/// <summary>
		/// The branch parts of a version, in order.
		/// </summary>
		public int[] GetBranchNumbers(string version)
		{
			string[] parts = Parts(version);
			return parts.Where((p, i) => numberTypes[i] == VersionNumberType.Branch).Select(p => int.Parse(p)).ToArray();
		}

		/// <summary>
		/// The highest value of each branch part over the given versions' branch numbers.
		/// </summary>
		public int[] GetHighestBranchNumbers(List<int[]> branchNumbers)
		{
			int[] highest = new int[numberTypes.Count(t => t == VersionNumberType.Branch)];
			foreach (int[] numbers in branchNumbers)
				for (int i = 0; i < highest.Length && i < numbers.Length; i++)
					highest[i] = Math.Max(highest[i], numbers[i]);
			return highest;
		}

		/// <summary>
		/// The first version of a branch: its branch parts are the given numbers and its build
		/// counter starts again.
		/// </summary>
		public string BranchOut(string version, int[] numbers)
		{
			string[] parts = Parts(version);
			int next = 0;
			for (int i = 0; i < parts.Length; i++)
			{
				if (numberTypes[i] == VersionNumberType.Branch && next < numbers.Length)
					parts[i] = numbers[next++].ToString();
				else if (numberTypes[i] == VersionNumberType.Build)
					parts[i] = "0";
			}
			return Join(parts, false);
		}
	}
}
