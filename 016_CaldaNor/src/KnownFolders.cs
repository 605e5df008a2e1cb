using System;
using System.IO;

namespace CaldaNor
{
    /// <summary>
    /// Folders of the user that have a fixed meaning.
    /// </summary>
    public enum KnownFolder
    {
        Downloads
    }

    /// <summary>
    /// Paths of the user's known folders.
    /// </summary>
    public static class KnownFolders
    {
        /// <summary>
        /// The path of a known folder: the downloads are "Downloads" in the user's home folder.
        /// </summary>
        public static string GetPath(KnownFolder folder)
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), folder.ToString());
        }
    }
}
