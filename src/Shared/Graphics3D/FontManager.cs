using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using TALLENEX.Shared.Geometry;
using TALLENEX.Shared.Geometry.SolidModel;

namespace TALLENEX.Shared.Graphics3D
{
    /// <summary>
    /// Vector text: the glyph outlines of the system's sans-serif font as closed polylines (edge
    /// sections) of a FacetedSolid in the XY plane. "\n" starts a new line below.
    /// </summary>
    public static class FontManager
    {
        /// <summary>
        /// Text with its em square scaled to scale (X across, Y up); the first line's baseline
        /// runs along the X axis from the origin.
        /// </summary>
        public static FacetedSolid CreateVectorTextSolidUsingScale(string text, Vector2 scale)
        {
            FacetedSolid solid = CreateOutline(text);
            solid.Transform(Matrix4.ScaleMatrix(new Vector3(scale.X, scale.Y, 1)));
            return solid;
        }

        /// <summary>
        /// Text scaled evenly to fit within bounds (width, height) and centred on the origin.
        /// </summary>
        public static FacetedSolid CreateVectorTextSolidWithinBounds(string text, Vector2 bounds)
        {
            FacetedSolid solid = CreateOutline(text);
            Box box = solid.GetBoundingBox(Matrix4.Identity);
            if (box.IsDefined)
            {
                double scale = Math.Min(bounds.X / box.Size.X, bounds.Y / box.Size.Y);
                solid.Transform(Matrix4.ScaleMatrix(Vector3.One * scale) * Matrix4.TranslationMatrix(-(box.MinPoint + box.MaxPoint) / 2));
            }
            return solid;
        }

        /// <summary>
        /// The outlines in em units, flattened into straight segments; each closed figure repeats
        /// its first point at its end.
        /// </summary>
        private static FacetedSolid CreateOutline(string text)
        {
            const float em = 100;
            List<Vector3> points = new List<Vector3>();
            List<List<int>> sections = new List<List<int>>();
            using (FontFamily family = new FontFamily(GenericFontFamilies.SansSerif))
            using (GraphicsPath path = new GraphicsPath())
            {
                path.AddString(text, family, (int)FontStyle.Regular, em, new PointF(0, 0), StringFormat.GenericTypographic);
                path.Flatten();
                double ascent = em * family.GetCellAscent(FontStyle.Regular) / family.GetEmHeight(FontStyle.Regular);
                PointF[] corners = path.PointCount == 0 ? new PointF[0] : path.PathPoints;
                byte[] types = path.PointCount == 0 ? new byte[0] : path.PathTypes;
                for (int i = 0; i < corners.Length; ++i)
                {
                    if ((types[i] & (byte)PathPointType.PathTypeMask) == (byte)PathPointType.Start)
                    {
                        sections.Add(new List<int>());
                    }
                    sections[sections.Count - 1].Add(points.Count);
                    points.Add(new Vector3(corners[i].X / em, (ascent - corners[i].Y) / em, 0));
                    if ((types[i] & (byte)PathPointType.CloseSubpath) != 0)
                    {
                        sections[sections.Count - 1].Add(sections[sections.Count - 1][0]);
                    }
                }
            }
            return new FacetedSolid(points, null, sections);
        }
    }
}
