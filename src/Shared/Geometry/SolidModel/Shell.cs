/*
 * Holds a shell's faces in the order given; Clone copies each face through one map that is shared
 * across the whole copy.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TALLENEX.Shared.Geometry.SolidModel
{
    /// <summary>
    /// A set of connected faces.
    /// </summary>
    [Serializable]
    public class Shell
    {
        internal List<Face> FaceList { get; } = new List<Face>();

        /// <summary>
        /// Faces are taken as passed, with no check for duplicates or nulls.
        /// </summary>
        public Shell(params Face[] faces)
        {
            FaceList.AddRange(faces);
        }

        internal Shell Clone(Dictionary<object, object> map) => new Shell(FaceList.Select(f => f.Clone(map)).ToArray());
    }
}
