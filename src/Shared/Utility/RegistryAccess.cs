using System.IO;
using System.Linq;
using TALLENEX.Shared.StruCad;

namespace TALLENEX.Shared.Utility
{
    /// <summary>
    /// Settings that would live in the Windows registry, kept instead in a text file per root in the settings
    /// folder, one "key\name=value" line each.
    /// </summary>
    public static class RegistryAccess
    {
        public enum RegistryRoot { LocalMachine }

        /// <summary>
        /// Gives the value and true when the setting exists; createKey is not used, as the file needs no keys made.
        /// </summary>
        public static bool GetValue<T>(RegistryRoot root, string keyPath, string valueName, bool createKey, ref T value)
        {
            string file = Path.Combine(ApplicationFolders.GetSettingsFolder(), root + ".txt");
            string prefix = keyPath + "\\" + valueName + "=";
            string line = File.Exists(file) ? File.ReadLines(file).FirstOrDefault(x => x.StartsWith(prefix)) : null;
            if (line == null)
            {
                return false;
            }
            value = (T)System.Convert.ChangeType(line.Substring(prefix.Length), typeof(T));
            return true;
        }
    }
}
