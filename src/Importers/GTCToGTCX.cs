using System.IO;
using System.IO.Compression;
using System.Linq;

namespace TALLENEX.Applications.StruWalker.Controls.Importers
{
    /// <summary>
    /// Unpacks a Graitec package: a zip archive holding the model description as its one file at
    /// the root and, for each part, a folder named by the part's GUID with its SAT geometry.
    /// </summary>
    public class GTCToGTCX
    {
        /// <summary>
        /// Extracts the model description to a new temporary file and gives its path.
        /// </summary>
        public void ExtractGTCFile(string package, out string modelFile)
        {
            using (ZipArchive archive = ZipFile.OpenRead(package))
            {
                ZipArchiveEntry entry = archive.Entries.FirstOrDefault(x => x.Name.Length > 0 && x.FullName == x.Name);
                if (entry == null)
                {
                    throw new InvalidDataException("no model description in " + package);
                }
                modelFile = Path.GetTempFileName();
                entry.ExtractToFile(modelFile, true);
            }
        }

        /// <summary>
        /// Extracts every part folder into the folder, each cleared first of what an earlier package left in it.
        /// </summary>
        public void ExtractWholePackage(string package, string folder)
        {
            using (ZipArchive archive = ZipFile.OpenRead(package))
            {
                ZipArchiveEntry[] entries = archive.Entries.Where(x => x.Name.Length > 0 && x.FullName != x.Name).ToArray();
                foreach (string partFolder in entries.Select(x => Path.Combine(folder, x.FullName.Substring(0, x.FullName.IndexOf('/')))).Distinct())
                {
                    if (Directory.Exists(partFolder))
                    {
                        Directory.Delete(partFolder, true);
                    }
                }
                foreach (ZipArchiveEntry entry in entries)
                {
                    Extract(entry, Path.Combine(folder, entry.FullName));
                }
            }
        }

        /// <summary>
        /// Extracts the files of one part folder (its GUID) straight into the folder.
        /// </summary>
        public void ExtractPackage(string package, string guid, string folder)
        {
            using (ZipArchive archive = ZipFile.OpenRead(package))
            {
                foreach (ZipArchiveEntry entry in archive.Entries.Where(x => x.Name.Length > 0 && x.FullName == guid + "/" + x.Name))
                {
                    Extract(entry, Path.Combine(folder, entry.Name));
                }
            }
        }

        private static void Extract(ZipArchiveEntry entry, string file)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            entry.ExtractToFile(file, true);
        }
    }
}
