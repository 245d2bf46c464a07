using System;
using System.Collections.Generic;
using System.Linq;

namespace TALLENEX.Shared.Geometry.SolidModel
{
    /// <summary>
    /// One connected piece of a solid, bounded by shells.
    /// </summary>
    [Serializable]
    public class Lump
    {
        internal List<Shell> ShellList { get; } = new List<Shell>();

        public Lump(params Shell[] shells)
        {
            ShellList.AddRange(shells);
        }

        public Lump Clone() => Clone(new Dictionary<object, object>());

        internal Lump Clone(Dictionary<object, object> map) => new Lump(ShellList.Select(s => s.Clone(map)).ToArray());

        /// <summary>
        /// A closed box of six outward quad faces.
        /// </summary>
        public static Lump CreateFromBox(Box box)
        {
            Vector3 a = box.MinPoint, b = box.MaxPoint;
            List<Vector3> corners = new List<Vector3>();
            for (int i = 0; i < 8; i++)
                corners.Add(new Vector3((i & 1) == 0 ? a.X : b.X, (i & 2) == 0 ? a.Y : b.Y, (i & 4) == 0 ? a.Z : b.Z));
            // Corner i has bit 0 for X, 1 for Y, 2 for Z; each quad runs anticlockwise seen from outside.
            List<List<int>> quads = new List<List<int>>
            {
                new List<int> { 0, 2, 3, 1 }, new List<int> { 4, 5, 7, 6 }, new List<int> { 0, 1, 5, 4 },
                new List<int> { 2, 6, 7, 3 }, new List<int> { 0, 4, 6, 2 }, new List<int> { 1, 3, 7, 5 },
            };
            return new FacetedSolid(corners, quads).ConvertToBrepSolid(FacetedSolid.StitchAction.Merge).LumpList[0];
        }
    }
}
