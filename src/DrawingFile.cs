using System;
using System.Collections.Generic;

namespace TALLENEX.Applications.StruWalker.Controls
{
    /// <summary>
    /// A drawing attached to a model.
    /// </summary>
    [Serializable]
    public class DrawingFile
    {
        public enum DrawingType { PhysicalModelDrawing, DetailFile, DetailAndShopFile, GeneralErectionArrangement }

        public string Path { get; set; }
        public DrawingType Type { get; set; }
    }

    /// <summary>
    /// A model's drawings by path.
    /// </summary>
    [Serializable]
    public class DrawingsContainer
    {
        private Dictionary<string, DrawingFile> mDrawings = new Dictionary<string, DrawingFile>();

        /// <summary>
        /// The drawing with the path, added with the type when new.
        /// </summary>
        public DrawingFile GetOrAddDrawingFile(string path, DrawingFile.DrawingType type)
        {
            DrawingFile drawing;
            if (!mDrawings.TryGetValue(path, out drawing))
            {
                drawing = mDrawings[path] = new DrawingFile { Path = path, Type = type };
            }
            return drawing;
        }
    }

    /// <summary>
    /// A model's CAM (DSTV) files: the folder each file name is in.
    /// </summary>
    [Serializable]
    public class CamFileContainer
    {
        private Dictionary<string, string> mFolders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public void AddCamFile(string folder, string fileName)
        {
            AddOrReplaceCamFile(folder, fileName);
        }

        /// <summary>
        /// Points the file name at the folder; true when it replaced an earlier entry.
        /// </summary>
        public bool AddOrReplaceCamFile(string folder, string fileName)
        {
            bool known = mFolders.ContainsKey(fileName);
            mFolders[fileName] = folder;
            return known;
        }

        internal string GetFolder(string fileName)
        {
            string folder;
            mFolders.TryGetValue(fileName, out folder);
            return folder;
        }
    }
}
