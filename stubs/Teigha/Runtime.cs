// Stand-in for the Teigha drawing library (Teigha.Runtime): the host services that open a drawing, here an ASCII DXF file.
using Teigha.TD;

namespace Teigha.Runtime
{
    /// <summary>
    /// What the host application supplies to the library; it opens drawings.
    /// </summary>
    public class ExHostAppServices
    {
        /// <summary>
        /// Asked for the password of a protected drawing; false gives none.
        /// </summary>
        public virtual bool getPassword(string dwgName, bool isXref, ref string password)
        {
            return false;
        }

        /// <summary>
        /// The host product's name.
        /// </summary>
        public virtual string product()
        {
            return "";
        }

        /// <summary>
        /// Reads an ASCII DXF file into a database. A DWG file, or any file that is not ASCII
        /// DXF, needs the real library: it is refused with an InvalidDataException.
        /// </summary>
        public OdDbDatabase readFile(string fileName, bool allowCPConversion, bool partialLoad, FileShareMode shareMode, string password)
        {
            return DxfReader.Read(fileName);
        }
    }
}
