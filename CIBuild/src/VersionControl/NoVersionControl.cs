/*
 * Version control that fetches nothing: it empties the work directory by deleting and recreating
 * it, and reports false.
 */
using System.IO;

namespace CI.Build.VersionControl
{
    public class NoVersionControl : VersionControl
    {
        public override bool Checkout(string localPath, string url)
        {
            if (Directory.Exists(localPath))
            {
                FileSystem.DeleteDirectory(localPath);
            }
            Directory.CreateDirectory(localPath);

            return false;
        }
        /// <summary>
        /// Credentials are ignored.
        /// </summary>
        public override bool Checkout(string localPath, string url, string userName, string password)
        {
            return Checkout(localPath, url);
        }
    }
}
