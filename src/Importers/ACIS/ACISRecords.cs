using System;
using System.Drawing;
using System.Globalization;
using TALLENEX.Shared.Geometry;
using TALLENEX.Shared.Geometry.SolidModel;

namespace TALLENEX.Applications.StruWalker.Controls.Importers.ACIS
{
    /// <summary>
    /// Reads the tokens of one SAT record (ACIS 7.0 layout): strs[0] is the record index, strs[1]
    /// the type, strs[2] the attribute pointer and the record's own data from strs[3] on.
    /// </summary>
    internal static class ACISTokens
    {
        /// <summary>
        /// A pointer such as "$12" as the id the records are keyed by ("12"); "$-1" gives "-1".
        /// </summary>
        public static string Ref(string token)
        {
            return token.TrimStart('$');
        }

        /// <summary>
        /// The record index without its leading "-".
        /// </summary>
        public static string Index(string token)
        {
            return token.Replace("-", "").Trim();
        }

        public static double Number(string token)
        {
            return double.Parse(token, CultureInfo.InvariantCulture);
        }

        public static Vector3 Vector(string[] strs, int first)
        {
            return new Vector3(Number(strs[first]), Number(strs[first + 1]), Number(strs[first + 2]));
        }
    }

    /// <summary>
    /// A body record: its first lump.
    /// </summary>
    public class ACISBody
    {
        public ACISBody(string[] strs)
        {
            FirstLumpID = ACISTokens.Ref(strs[3]);
        }

        public string FirstLumpID { get; }
    }

    /// <summary>
    /// A lump record: the next lump of the body and the lump's first shell.
    /// </summary>
    public class ACISLump
    {
        public ACISLump(string[] strs)
        {
            NextLumpID = ACISTokens.Ref(strs[3]);
            FirstShellID = ACISTokens.Ref(strs[4]);
        }

        public string NextLumpID { get; }
        public string FirstShellID { get; }
    }

    /// <summary>
    /// A shell record: its first face.
    /// </summary>
    public class ACISShell
    {
        public ACISShell(string[] strs)
        {
            FirstFaceID = ACISTokens.Ref(strs[5]);
        }

        public string FirstFaceID { get; }
    }

    /// <summary>
    /// A face record: the next face of the shell, the face's first loop and its surface.
    /// </summary>
    public class ACISFace
    {
        public ACISFace(string[] strs)
        {
            NextFaceInSequence = ACISTokens.Ref(strs[3]);
            FirstLoopID = ACISTokens.Ref(strs[4]);
            SurfaceID = ACISTokens.Ref(strs[7]);
        }

        public string NextFaceInSequence { get; }
        public string FirstLoopID { get; }
        public string SurfaceID { get; }
    }

    /// <summary>
    /// A loop record: the next loop of the face and the loop's first coedge.
    /// </summary>
    public class ACISLoop
    {
        public ACISLoop(string[] strs)
        {
            NextLoopID = ACISTokens.Ref(strs[3]);
            CoEdgeID = ACISTokens.Ref(strs[4]);
        }

        public string NextLoopID { get; }
        public string CoEdgeID { get; }
    }

    /// <summary>
    /// A coedge record: its neighbours in the loop, its partner on the other face, its edge and
    /// whether it runs with the edge ("forward") or against it.
    /// </summary>
    public class ACISCoEdge
    {
        public ACISCoEdge(string[] strs)
        {
            ID = ACISTokens.Index(strs[0]);
            NextCoEdgeID = ACISTokens.Ref(strs[3]);
            PreviousCoEdgeID = ACISTokens.Ref(strs[4]);
            PartnerID = ACISTokens.Ref(strs[5]);
            EdgeID = ACISTokens.Ref(strs[6]);
            Direction = strs[7].Trim().ToLower() == "forward" ? Coedge.Direction.Forward : Coedge.Direction.Reversed;
        }

        public string ID { get; }
        public string NextCoEdgeID { get; }
        public string PreviousCoEdgeID { get; }
        public string PartnerID { get; }
        public string EdgeID { get; }
        public Coedge.Direction Direction { get; }
    }

    /// <summary>
    /// An edge record: its start and end vertex, its curve ("-1" for none) and its sense as
    /// written ("forward" or "reversed").
    /// </summary>
    public class ACISEdge
    {
        public ACISEdge(string[] strs)
        {
            ID = ACISTokens.Index(strs[0]);
            StartPointID = ACISTokens.Ref(strs[3]);
            EndPointID = ACISTokens.Ref(strs[4]);
            CurveID = ACISTokens.Ref(strs[6]);
            Direction = strs[7];
        }

        public string ID { get; }
        public string StartPointID { get; }
        public string EndPointID { get; }
        public string CurveID { get; }
        public string Direction { get; }
    }

    /// <summary>
    /// A vertex record: its point.
    /// </summary>
    public class ACISVertice
    {
        public ACISVertice(string[] strs)
        {
            PointID = ACISTokens.Ref(strs[4]);
        }

        public string PointID { get; }
    }

    /// <summary>
    /// A point record: its position.
    /// </summary>
    public class ACISPoint
    {
        public ACISPoint(string[] strs)
        {
            PointPos = ACISTokens.Vector(strs, 3);
        }

        public Vector3 PointPos { get; }
    }

    /// <summary>
    /// A plane-surface record: the plane through its root point with its normal.
    /// </summary>
    public class ACISSurface
    {
        public ACISSurface(string[] strs)
        {
            SurfacePlane = new Plane(ACISTokens.Vector(strs, 3), ACISTokens.Vector(strs, 6));
        }

        public Plane SurfacePlane { get; }
    }

    /// <summary>
    /// A straight-curve record: the line through its root point along its direction.
    /// </summary>
    public class ACISStraightCurve
    {
        public ACISStraightCurve(string[] strs)
        {
            LineCurve = new Line(ACISTokens.Vector(strs, 3), ACISTokens.Vector(strs, 6));
        }

        public Line LineCurve { get; }
    }

    /// <summary>
    /// A cone-surface record: the centre, axis (normal) and major axis of its base ellipse (the
    /// major axis is as long as the radius) and the sine of the cone's half angle (0 for a
    /// cylinder). The ratio of the ellipse's axes, token 12, is not kept. Version 7.0 writes an
    /// unbounded parameter range "I I" after the ratio, older versions do not, which moves the
    /// sine from token 13 to 15.
    /// </summary>
    public class ACISConeSurface
    {
        public ACISConeSurface(string[] strs)
        {
            Center = ACISTokens.Vector(strs, 3);
            Axis = ACISTokens.Vector(strs, 6);
            MajorAxis = ACISTokens.Vector(strs, 9);
            SINAngle = ACISTokens.Number(strs[strs[13] == "I" ? 15 : 13]);
        }

        public Vector3 Center { get; }
        public Vector3 Axis { get; }
        public Vector3 MajorAxis { get; }
        public double SINAngle { get; }
    }

    /// <summary>
    /// A color-adesk-attrib record: the AutoCAD colour index as a colour. Indices 1 to 7 give the
    /// named colours red, yellow, green, cyan, blue, magenta and white; 8 and 9 greys; 10 to 249
    /// run round the colour wheel in steps of 15 degrees, ten shades each (full and half
    /// saturation at five brightnesses); 250 to 255 are greys from dark to white.
    /// </summary>
    public class ACISColour
    {
        private static readonly Color[] StandardColours =
            { Color.Black, Color.Red, Color.Yellow, Color.Lime, Color.Cyan, Color.Blue, Color.Magenta, Color.White, Color.FromArgb(128, 128, 128), Color.FromArgb(192, 192, 192) };

        private static readonly int[] Brightness = { 255, 165, 127, 76, 38 };

        public ACISColour(string[] strs)
        {
            int index = (int)ACISTokens.Number(strs[6]);
            if (index >= 0 && index < StandardColours.Length)
            {
                Colour = StandardColours[index];
            }
            else if (index >= 250 && index <= 255)
            {
                int grey = 51 + (index - 250) * 204 / 5;
                Colour = Color.FromArgb(grey, grey, grey);
            }
            else
            {
                double hue = (index / 10 - 1) * 15;
                int value = Brightness[(index % 10) / 2];
                int low = index % 2 == 0 ? 0 : value / 2;
                Colour = FromHue(hue, value, low);
            }
        }

        public Color Colour { get; }

        /// <summary>
        /// The colour of the hue (degrees) whose strongest channel is high and weakest is low.
        /// </summary>
        private static Color FromHue(double hue, int high, int low)
        {
            double sector = hue / 60;
            int rising = (int)(low + (high - low) * (sector - Math.Floor(sector)));
            int falling = high + low - rising;
            switch ((int)sector % 6)
            {
                case 0: return Color.FromArgb(high, rising, low);
                case 1: return Color.FromArgb(falling, high, low);
                case 2: return Color.FromArgb(low, high, rising);
                case 3: return Color.FromArgb(low, falling, high);
                case 4: return Color.FromArgb(rising, low, high);
                default: return Color.FromArgb(high, low, falling);
            }
        }
    }
}
