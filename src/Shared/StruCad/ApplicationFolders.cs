using System;
using System.IO;

namespace TALLENEX.Shared.StruCad
{
    /// <summary>
    /// Folders the application keeps its files in, under the user's application data.
    /// </summary>
    public static class ApplicationFolders
    {
        internal static string GetSettingsFolder()
        {
            return Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "StruWalker")).FullName;
        }

        public static string GetTemporaryFolder()
        {
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "StruWalker")).FullName;
        }
    }
}
