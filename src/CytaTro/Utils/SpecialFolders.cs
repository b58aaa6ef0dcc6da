using System;
using System.IO;

namespace CytaTro.Utils
{
    public static class SpecialFolders
    {
        public static string GetUserTempDirectory()
        {
            return Path.GetTempPath();
        }

        /// <summary>
        /// The product's app-data folder, created when missing; it ends with a separator.
        /// </summary>
        public static string GetAppDirectory()
        {
            string directory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "DraroTec");
            Directory.CreateDirectory(directory);
            return directory + Path.DirectorySeparatorChar;
        }
    }
}
