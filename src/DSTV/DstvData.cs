using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace TALLENEX.DSTV
{
    /// <summary>
    /// The face of a section a DSTV contour or hole lies on: v (web, the front), o (top flange), u (bottom flange),
    /// h (rear).
    /// </summary>
    public enum Face { Web, TopFlange, BottomFlange, Rear }

    /// <summary>
    /// One block of an NC1 file (its two-letter name and its lines as read). Blocks other than ST, AK and IK are kept
    /// in this form and written back unchanged.
    /// </summary>
    public class DstvBlock
    {
        public DstvBlock(string name)
        {
            Name = name;
            Lines = new List<string>();
        }

        public string Name { get; private set; }
        public List<string> Lines { get; private set; }

        /// <summary>
        /// The block's lines as they are written after its name.
        /// </summary>
        public virtual IEnumerable<string> GetLines()
        {
            return Lines;
        }
    }

    /// <summary>
    /// The ST block: one value per line (order, drawing, phase, piece, grade, quantity, profile, profile code, length,
    /// height, flange width and thickness, web thickness, radius, weight, paint area, cut angles, texts).
    /// </summary>
    public class DstvHeader : DstvBlock
    {
        public DstvHeader() : base("ST")
        {
        }

        /// <summary>
        /// The profile designation (line 7).
        /// </summary>
        public string ProfileName => Lines[6].Trim();

        /// <summary>
        /// The part's length (line 9).
        /// </summary>
        public double Length => double.Parse(Lines[8], CultureInfo.InvariantCulture);

        /// <summary>
        /// The section's height (line 10).
        /// </summary>
        public double ProfileHeight => double.Parse(Lines[9], CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// A point of an AK or IK contour: x, y with their reference letters, the signed radius of the arc from this point to
    /// the next (0 for a straight line; positive runs clockwise, negative counter-clockwise) and any further fields.
    /// </summary>
    public class DstvContourPoint
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double Radius { get; set; }
        public string XSuffix { get; set; } = "";
        public string YSuffix { get; set; } = "";
        public string[] Extra { get; set; } = new string[0];
    }

    /// <summary>
    /// A closed outer (AK) or inner (IK) contour on one face; its last point repeats its first.
    /// </summary>
    public class DstvContour : DstvBlock
    {
        public DstvContour(string name, Face face) : base(name)
        {
            Face = face;
            ContourPoints = new List<DstvContourPoint>();
        }

        public Face Face { get; set; }
        public List<DstvContourPoint> ContourPoints { get; private set; }

        internal bool IsClosed => ContourPoints.Count > 2 && ContourPoints[0].X == ContourPoints.Last().X && ContourPoints[0].Y == ContourPoints.Last().Y;

        /// <summary>
        /// The face letter starts the first point's line only.
        /// </summary>
        public override IEnumerable<string> GetLines()
        {
            return ContourPoints.Select((p, i) => DstvData.FormatLine(i == 0 ? DstvData.FaceLetters[(int)Face] : ' ', p));
        }
    }

    /// <summary>
    /// The contents of an NC1 (DSTV) file: the ST header, the outer and inner contours and the other blocks, in the
    /// order read.
    /// </summary>
    public class DstvData
    {
        internal const string FaceLetters = "vouh";

        private static readonly Regex sValue = new Regex(@"^([-+]?[0-9]*\.?[0-9]+(?:[eE][-+]?[0-9]+)?)([a-zA-Z]*)$");

        public DstvData()
        {
            Blocks = new List<DstvBlock>();
        }

        public DstvHeader Header => Blocks.OfType<DstvHeader>().First();
        public List<DstvBlock> Blocks { get; private set; }
        public IEnumerable<DstvContour> ExternalContours => Blocks.OfType<DstvContour>().Where(x => x.Name == "AK");
        public IEnumerable<DstvContour> InternalContours => Blocks.OfType<DstvContour>().Where(x => x.Name == "IK");

        /// <summary>
        /// Reads an NC1 file. Lines starting "**" are comments; a block runs from its two-letter name to the next;
        /// EN ends the file. An AK or IK block may hold several contours, each ending where it closes.
        /// </summary>
        public static DstvData Read(string path)
        {
            DstvData data = new DstvData();
            DstvBlock block = null;
            DstvContour contour = null;
            Face face = Face.Web;
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.TrimEnd();
                if (line.Length == 0 && block is DstvHeader)
                {
                    // An empty header line is an empty value.
                    block.Lines.Add(line);
                    continue;
                }
                if (line.Length == 0 || line.StartsWith("**"))
                {
                    continue;
                }
                if (!char.IsWhiteSpace(line[0]))
                {
                    string name = line.Substring(0, Math.Min(2, line.Length));
                    if (name == "EN")
                    {
                        break;
                    }
                    block = name == "ST" ? new DstvHeader() : new DstvBlock(name);
                    contour = null;
                    if (name != "AK" && name != "IK")
                    {
                        data.Blocks.Add(block);
                    }
                    continue;
                }
                if (block == null)
                {
                    throw new InvalidDataException("Data before the first block: " + line);
                }
                if (block.Name != "AK" && block.Name != "IK")
                {
                    block.Lines.Add(line);
                    continue;
                }
                DstvContourPoint point = ParseLine(line, ref face);
                if (contour == null || contour.IsClosed)
                {
                    contour = new DstvContour(block.Name, face);
                    data.Blocks.Add(contour);
                }
                contour.ContourPoints.Add(point);
            }
            if (!data.Blocks.OfType<DstvHeader>().Any())
            {
                throw new InvalidDataException("No ST block in " + path);
            }
            return data;
        }

        /// <summary>
        /// A contour or hole line: an optional face letter (else the face stays as it was), x and y with their
        /// reference letters, a third value (a contour point's radius, a hole's diameter) and any further fields.
        /// </summary>
        internal static DstvContourPoint ParseLine(string line, ref Face face)
        {
            List<string> fields = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            if (fields[0].Length == 1 && FaceLetters.Contains(fields[0]))
            {
                face = (Face)FaceLetters.IndexOf(fields[0]);
                fields.RemoveAt(0);
            }
            DstvContourPoint point = new DstvContourPoint();
            string suffix;
            point.X = ParseValue(fields[0], out suffix);
            point.XSuffix = suffix;
            point.Y = ParseValue(fields[1], out suffix);
            point.YSuffix = suffix;
            point.Radius = fields.Count > 2 ? ParseValue(fields[2], out suffix) : 0;
            point.Extra = fields.Skip(3).ToArray();
            return point;
        }

        /// <summary>
        /// The line ParseLine reads; a blank in place of the face letter leaves it out.
        /// </summary>
        internal static string FormatLine(char faceLetter, DstvContourPoint p)
        {
            return string.Format(CultureInfo.InvariantCulture, "  {0}{1,10:F2}{2}{3,10:F2}{4}{5,10:F2}{6}", faceLetter, p.X, p.XSuffix, p.Y,
                p.YSuffix, p.Radius, string.Concat(p.Extra.Select(x => " " + x)));
        }

        private static double ParseValue(string field, out string suffix)
        {
            Match match = sValue.Match(field);
            if (!match.Success)
            {
                throw new FormatException("Not a DSTV value: " + field);
            }
            suffix = match.Groups[2].Value;
            return double.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Writes the blocks in order, each contour as a block of its own, and EN.
        /// </summary>
        public void Write(string path)
        {
            List<string> lines = new List<string>();
            foreach (DstvBlock block in Blocks)
            {
                lines.Add(block.Name);
                lines.AddRange(block.GetLines());
            }
            lines.Add("EN");
            File.WriteAllLines(path, lines);
        }
    }

    /// <summary>
    /// Reading NC1 files by path.
    /// </summary>
    public static class DstvExtensions
    {
        /// <summary>
        /// The file's DSTV data, or null when it cannot be read.
        /// </summary>
        public static DstvData GetDstvData(this string path)
        {
            try
            {
                return DstvData.Read(path);
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
