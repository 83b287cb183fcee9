/*
 * Maps each VersionControlType to a new instance of its implementation and throws
 * ApplicationException for any other value, such as a value the calling side knows but this build
 * does not.
 */
using System;
using CI.DAL;

namespace CI.Build.VersionControl
{
    public class VersionControlFactory
    {
        public static CI.Build.VersionControl.VersionControl GetVersionControl(VersionControlType type)
        {
            if (type == VersionControlType.Subversion)
                return new SubVersion();
            else if (type == VersionControlType.WindowsShare)
                return new WindowsShare();
			else if (type == VersionControlType.TFS)
				return new TFSVersionControl();
			else if (type == VersionControlType.None)
				return new NoVersionControl();

			throw new ApplicationException(String.Format("Unknown version control type {0}. Possible version difference between CISystem and BuildServer", type));
        }
    }
}
