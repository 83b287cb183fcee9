/*
 * Creates or removes a virtual directory under the root of IIS site 1 on the local machine through
 * the IIS directory provider. Creation first deletes any existing child with the same name, then
 * adds a new virtual directory with read and script access, sets its physical path, commits it and
 * registers it as an application.
 */
using System.DirectoryServices;
namespace CI.ConfigurationHelper {
	public class IIS {
		public static void CreateVDirAsApplication(string vDirName, string physical) {
			DirectoryEntry root = new DirectoryEntry("IIS://localhost/W3SVC/1/Root");
			foreach(DirectoryEntry deVDir in root.Children) {
				if(deVDir.Name == vDirName) {
					// remove vDir already exists
					root.Invoke("Delete", new object[] { deVDir.SchemaClassName, vDirName });
					root.CommitChanges();
					// Only the first child whose name matches is deleted, and the loop stops right
					// after the deletion.
					break;
				}
			}
			DirectoryEntry virtualDir = root.Children.Add(vDirName, "IIsWebVirtualDir");
			virtualDir.Properties["AccessRead"][0] = true;
			virtualDir.Properties["AccessWrite"][0] = false;
			virtualDir.Properties["AccessExecute"][0] = false;
			virtualDir.Properties["AccessScript"][0] = true;
			virtualDir.Properties["EnableDefaultDoc"][0] = true;
			virtualDir.Properties["EnableDirBrowsing"][0] = false;
			virtualDir.Properties["AppFriendlyName"][0] = vDirName;
			virtualDir.Properties["Path"][0] = physical;
			virtualDir.CommitChanges();
			virtualDir.RefreshCache();
			// The entry is committed and its cache refreshed before AppCreate so that the entry
			// exists when it is made an application.
			virtualDir.Invoke("AppCreate", new object[] { false });
		}

		/// <summary>
		/// Does nothing when no child has this name.
		/// </summary>
		public static void RemoveVDir(string vDirName) {
			DirectoryEntry root = new DirectoryEntry("IIS://localhost/W3SVC/1/Root");
			foreach(DirectoryEntry deVDir in root.Children) {
				if(deVDir.Name == vDirName) {
					root.Invoke("Delete", new object[] { deVDir.SchemaClassName, vDirName });
					root.CommitChanges();
					break;
				}
			}
		}
	}
}
