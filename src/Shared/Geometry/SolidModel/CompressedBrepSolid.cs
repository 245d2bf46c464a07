using System;
using System.IO;
using System.IO.Compression;
using System.Runtime.Serialization.Formatters.Binary;

namespace TALLENEX.Shared.Geometry.SolidModel
{
    /// <summary>
    /// A solid kept as compressed serialised bytes until it is needed.
    /// </summary>
    [Serializable]
    public class CompressedBrepSolid
    {
        byte[] mData;

        internal CompressedBrepSolid(BrepSolid solid)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                using (GZipStream zip = new GZipStream(stream, CompressionMode.Compress))
                    new BinaryFormatter().Serialize(zip, solid);
                mData = stream.ToArray();
            }
        }

        /// <summary>
        /// A new copy of the stored solid. The level (callers pass 3 and 16) would choose how
        /// finely curves are kept; the solid is stored exactly, so every level gives the same.
        /// </summary>
        public BrepSolid ExtractBrepSolid(int level)
        {
            using (GZipStream zip = new GZipStream(new MemoryStream(mData), CompressionMode.Decompress))
                return (BrepSolid)new BinaryFormatter().Deserialize(zip);
        }
    }
}
