using System;

namespace TALLENEX.Applications.StruWalker.Controls.BIMShare
{
    /// <summary>
    /// A shared BIM project: the folder that holds it and the document read from it.
    /// </summary>
    [Serializable]
    public class BIMShareProject
    {
        /// <summary>
        /// The three flags are options of the project that nothing here reads.
        /// </summary>
        public BIMShareProject(string folder, bool flag1, bool flag2, bool flag3, StruWalkerDocument document)
        {
            Folder = folder;
            Document = document;
        }

        public string Folder { get; private set; }
        public StruWalkerDocument Document { get; private set; }
    }
}
