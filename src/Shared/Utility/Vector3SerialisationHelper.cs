using System.IO;
using TALLENEX.Shared.Geometry;

namespace TALLENEX.Shared.Utility
{
    /// <summary>
    /// Reads vectors stored as three single or double precision numbers.
    /// </summary>
    public static class Vector3SerialisationHelper
    {
        public static Vector3 ReadVector3Single(BinaryReader reader)
        {
            return new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
        }

        public static Vector3 ReadVector3Double(BinaryReader reader)
        {
            return new Vector3(reader.ReadDouble(), reader.ReadDouble(), reader.ReadDouble());
        }
    }
}
