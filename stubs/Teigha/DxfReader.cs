// Stand-in for the Teigha drawing library: reads an ASCII DXF file (group code and value line pairs) into a drawing database.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Teigha.Core;

namespace Teigha.TD
{
    /// <summary>
    /// Reads the BLOCKS and ENTITIES sections of an ASCII DXF file; the other sections are skipped.
    /// Entities read: LINE, LWPOLYLINE, ARC, CIRCLE, ELLIPSE, SPLINE (by control points), INSERT,
    /// POLYLINE (2D, 3D and polyface), TEXT, MTEXT, HATCH and DIMENSION; others are left out. Extrusion
    /// directions (210) are not read: every entity lies in the XY plane of its block.
    /// </summary>
    internal sealed class DxfReader
    {
        private readonly List<KeyValuePair<int, string>> mPairs = new List<KeyValuePair<int, string>>();
        private readonly OdDbDatabase mDatabase = new OdDbDatabase();
        private int mPosition;

        internal static OdDbDatabase Read(string fileName)
        {
            DxfReader reader = new DxfReader();
            string[] lines = File.ReadAllLines(fileName);
            for (int i = 0; i < lines.Length; i += 2)
            {
                int code;
                if (!int.TryParse(lines[i].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out code))
                {
                    // Any line of a pair's first half that is not an integer group code ends the
                    // read with this exception, so a DWG file fails here in this stub, whereas the
                    // Teigha library opens DWG files.
                    throw new InvalidDataException(string.Format("{0} is not an ASCII DXF file (line {1}); a DWG file needs the real drawing library", fileName, i + 1));
                }
                reader.mPairs.Add(new KeyValuePair<int, string>(code, i + 1 < lines.Length ? lines[i + 1] : ""));
            }
            reader.ReadSections();
            return reader.mDatabase;
        }

        private bool At(int code, string value)
        {
            return mPosition < mPairs.Count && mPairs[mPosition].Key == code && mPairs[mPosition].Value.Trim() == value;
        }

        private void ReadSections()
        {
            while (mPosition < mPairs.Count && !At(0, "EOF"))
            {
                if (At(0, "SECTION") && mPosition + 1 < mPairs.Count)
                {
                    string name = mPairs[mPosition + 1].Value.Trim();
                    mPosition += 2;
                    if (name == "BLOCKS")
                    {
                        ReadBlocks();
                    }
                    else if (name == "ENTITIES")
                    {
                        ReadEntities("ENDSEC", mDatabase.mModelSpace, mDatabase.mPaperSpace);
                    }
                }
                mPosition++;
            }
        }

        private void ReadBlocks()
        {
            while (mPosition < mPairs.Count && !At(0, "ENDSEC"))
            {
                if (At(0, "BLOCK"))
                {
                    List<KeyValuePair<int, string>> groups = ReadRecord();
                    OdDbBlockTableRecord block = new OdDbBlockTableRecord { mBasePoint = Point(groups, 10) };
                    mDatabase.mBlocks[Text(groups, 2) ?? ""] = block;
                    ReadEntities("ENDBLK", block, block);
                }
                else
                {
                    mPosition++;
                }
            }
        }

        /// <summary>
        /// Reads entity records up to the record named end; entities with group 67 = 1 go to paper space.
        /// </summary>
        private void ReadEntities(string end, OdDbBlockTableRecord target, OdDbBlockTableRecord paperSpace)
        {
            while (mPosition < mPairs.Count && !At(0, end))
            {
                string type = mPairs[mPosition].Value.Trim();
                List<KeyValuePair<int, string>> groups = ReadRecord();
                OdDbEntity entity = CreateEntity(type, groups);
                if (entity != null)
                {
                    entity.mClassName = type;
                    entity.mLayer = Text(groups, 8) ?? "0";
                    (Number(groups, 67, 0) == 1 ? paperSpace : target).mEntities.Add(entity);
                }
            }
        }

        /// <summary>
        /// The groups of the record at the current 0 pair, up to the next 0 pair.
        /// </summary>
        private List<KeyValuePair<int, string>> ReadRecord()
        {
            int start = ++mPosition;
            while (mPosition < mPairs.Count && mPairs[mPosition].Key != 0)
            {
                mPosition++;
            }
            return mPairs.GetRange(start, mPosition - start);
        }

        /// <summary>
        /// The VERTEX or ATTRIB records that follow a POLYLINE or INSERT, and their SEQEND.
        /// </summary>
        private List<List<KeyValuePair<int, string>>> ReadSequence()
        {
            List<List<KeyValuePair<int, string>>> records = new List<List<KeyValuePair<int, string>>>();
            while (At(0, "VERTEX") || At(0, "ATTRIB"))
            {
                records.Add(ReadRecord());
            }
            if (At(0, "SEQEND"))
            {
                ReadRecord();
            }
            return records;
        }

        private OdDbEntity CreateEntity(string type, List<KeyValuePair<int, string>> g)
        {
            switch (type)
            {
                case "LINE":
                    double[] start = Point(g, 10), end = Point(g, 11);
                    return new OdDbLine { mEndParam = 1, mEvaluate = t => Lerp(start, end, t) };
                case "LWPOLYLINE":
                    double elevation = Number(g, 38, 0);
                    OdDbPolyline polyline = new OdDbPolyline { mClosed = ((int)Number(g, 70, 0) & 1) != 0 };
                    // Vertex bulges (group 42) are not read, so every segment of the polyline is
                    // straight in this stub, while Teigha's lightweight polyline follows the arc
                    // that a nonzero bulge gives.
                    polyline.mVertices.AddRange(Points(g, 10).Select(p => new[] { p[0], p[1], elevation }));
                    List<double[]> v = polyline.mVertices;
                    polyline.mEndParam = polyline.mClosed ? v.Count : v.Count - 1;
                    polyline.mEvaluate = t =>
                    {
                        int i = Math.Min((int)t, (int)polyline.mEndParam - 1);
                        return Lerp(v[i], v[(i + 1) % v.Count], t - i);
                    };
                    return polyline;
                case "ARC":
                case "CIRCLE":
                    double r = Number(g, 40, 0);
                    return Turn(type == "ARC" ? new OdDbArc() : (OdDbCurve)new OdDbCircle(), Conic(Point(g, 10), new[] { r, 0, 0 }, new[] { 0, r, 0 }),
                        type == "ARC" ? Radians(Number(g, 50, 0)) : 0, type == "ARC" ? Radians(Number(g, 51, 0)) : 2 * Math.PI);
                case "ELLIPSE":
                    double[] major = Point(g, 11);
                    double ratio = Number(g, 40, 1);
                    return Turn(new OdDbEllipse(), Conic(Point(g, 10), major, new[] { -major[1] * ratio, major[0] * ratio, 0 }),
                        Number(g, 41, 0), Number(g, 42, 2 * Math.PI));
                case "SPLINE":
                    int degree = (int)Number(g, 71, 3);
                    double[] knots = All(g, 40);
                    List<double[]> controlPoints = Points(g, 10);
                    if (controlPoints.Count == 0)
                    {
                        return null;
                    }
                    return new OdDbSpline
                    {
                        mClosed = ((int)Number(g, 70, 0) & 1) != 0,
                        mStartParam = knots[degree],
                        mEndParam = knots[controlPoints.Count],
                        mEvaluate = Nurbs(degree, knots, controlPoints, All(g, 41)),
                    };
                case "INSERT":
                    ReadSequence();
                    return new OdDbBlockReference
                    {
                        mDatabase = mDatabase,
                        mBlockName = Text(g, 2),
                        mPosition = Point(g, 10),
                        mScale = new[] { Number(g, 41, 1), Number(g, 42, 1), Number(g, 43, 1) },
                        mRotation = Radians(Number(g, 50, 0)),
                    };
                case "POLYLINE":
                    return PolyFaceMesh((int)Number(g, 70, 0), ReadSequence());
                case "TEXT":
                    return new OdDbText { mText = Text(g, 1) ?? "", mHeight = Number(g, 40, 0), mRotation = Radians(Number(g, 50, 0)), mPosition = Point(g, 10) };
                case "MTEXT":
                    int attachment = (int)Number(g, 71, 1) - 1;
                    double[] direction = Point(g, 11);
                    return new OdDbMText
                    {
                        mContents = string.Concat(g.Where(x => x.Key == 3).Select(x => x.Value)) + Text(g, 1),
                        mWidth = Number(g, 42, Number(g, 41, 0)),
                        mHeight = Number(g, 43, Number(g, 40, 0)),
                        mHorizontal = (TextHorzMode)(attachment % 3),
                        mVertical = (TextVertMode)(3 - attachment / 3),
                        mLocation = Point(g, 10),
                        mRotation = g.Any(x => x.Key == 11) ? Math.Atan2(direction[1], direction[0]) : Radians(Number(g, 50, 0)),
                    };
                case "HATCH":
                    return Hatch(g);
                case "DIMENSION":
                    return new OdDbDimension { mDatabase = mDatabase, mBlockName = Text(g, 2) };
                default:
                    return null;
            }
        }

        /// <summary>
        /// A polyface mesh (flag 64) from its VERTEX records: flag 64 marks a vertex (10/20/30), the
        /// others are face records (71-74). Other polylines are 3D (flag 8) or 2D polylines through
        /// their vertices, their parameter the vertex index, closed by flag 1; polygon meshes (flag
        /// 16) are not read.
        /// </summary>
        private static OdDbEntity PolyFaceMesh(int flags, List<List<KeyValuePair<int, string>>> records)
        {
            if ((flags & 64) == 0)
            {
                if ((flags & 16) != 0)
                {
                    return null;
                }
                OdDbCurve polyline = (flags & 8) != 0 ? new OdDb3dPolyline() : (OdDbCurve)new OdDb2dPolyline();
                // Vertex bulges are not read here either, so a 2D polyline's segments are all
                // straight in this stub, unlike Teigha, where a bulged vertex starts an arc
                // segment.
                List<double[]> v = records.Select(x => Point(x, 10)).ToList();
                polyline.mClosed = (flags & 1) != 0;
                polyline.mEndParam = polyline.mClosed ? v.Count : v.Count - 1;
                polyline.mEvaluate = t =>
                {
                    int i = Math.Min((int)t, (int)polyline.mEndParam - 1);
                    return Lerp(v[i], v[(i + 1) % v.Count], t - i);
                };
                return polyline;
            }
            OdDbPolyFaceMesh mesh = new OdDbPolyFaceMesh();
            foreach (List<KeyValuePair<int, string>> record in records)
            {
                if (((int)Number(record, 70, 0) & 64) != 0)
                {
                    mesh.mRecords.Add(new OdDbPolyFaceMeshVertex { mPosition = Point(record, 10) });
                }
                else
                {
                    OdDbFaceRecord face = new OdDbFaceRecord();
                    for (int i = 0; i < 4; ++i)
                    {
                        face.mVertices[i] = (short)Number(record, 71 + i, 0);
                    }
                    mesh.mRecords.Add(face);
                }
            }
            return mesh;
        }

        /// <summary>
        /// A hatch's boundary loops, read in file order from group 91 (the loop count) on:
        /// polyline loops (flag 2) and edge loops of lines, circular and elliptic arcs and splines.
        /// </summary>
        private static OdDbHatch Hatch(List<KeyValuePair<int, string>> g)
        {
            OdDbHatch hatch = new OdDbHatch();
            int j = g.FindIndex(x => x.Key == 91);
            int loops = j < 0 ? 0 : (int)Parse(g[j].Value);
            Func<int, double> next = code =>
            {
                while (g[++j].Key != code)
                {
                }
                return Parse(g[j].Value);
            };
            for (int i = 0; i < loops; ++i)
            {
                int flags = (int)next(92);
                OdGePoint2dArray vertices = new OdGePoint2dArray();
                OdGeDoubleArray bulges = new OdGeDoubleArray();
                EdgeArray edges = new EdgeArray();
                if ((flags & (int)HatchLoopType.kPolyline) != 0)
                {
                    bool hasBulges = next(72) != 0;
                    next(73);
                    for (int k = (int)next(93); k > 0; --k)
                    {
                        vertices.Add(new OdGePoint2d { x = next(10), y = next(20) });
                        bulges.Add(hasBulges ? next(42) : 0);
                    }
                }
                else
                {
                    for (int k = (int)next(93); k > 0; --k)
                    {
                        edges.Add(Edge((int)next(72), next));
                    }
                }
                hatch.mLoopTypes.Add(flags);
                hatch.mLoopVertices.Add(vertices);
                hatch.mLoopBulges.Add(bulges);
                hatch.mLoopEdges.Add(edges);
            }
            return hatch;
        }

        /// <summary>
        /// A hatch edge of the given type (1 line, 2 circular arc, 3 elliptic arc, 4 spline); arcs
        /// with flag 73 = 0 run clockwise.
        /// </summary>
        private static OdGeCurve2d Edge(int type, Func<int, double> next)
        {
            if (type == 4)
            {
                int degree = (int)next(94);
                bool rational = next(73) != 0;
                double[] knots = new double[(int)next(95)];
                int count = (int)next(96);
                for (int i = 0; i < knots.Length; ++i)
                {
                    knots[i] = next(40);
                }
                List<double[]> points = new List<double[]>();
                double[] weights = new double[count];
                for (int i = 0; i < count; ++i)
                {
                    points.Add(new[] { next(10), next(20), 0 });
                    weights[i] = rational ? next(42) : 1;
                }
                return new OdGeCurve2d(OdGe.EntityId.kNurbCurve2d, knots[degree], knots[count], Nurbs(degree, knots, points, weights));
            }
            double[] centre = { next(10), next(20), 0 };
            if (type == 1)
            {
                double[] end = { next(11), next(21), 0 };
                return new OdGeCurve2d(OdGe.EntityId.kLineSeg2d, 0, 1, t => Lerp(centre, end, t));
            }
            double[] major = type == 3 ? new[] { next(11), next(21), 0 } : null;
            double ratio = next(40);
            if (type == 2)
            {
                major = new[] { ratio, 0, 0 };
                ratio = 1;
            }
            double from = Radians(next(50)), to = Radians(next(51));
            double turn = next(73) != 0 ? ratio : -ratio;
            return new OdGeCurve2d(type == 2 ? OdGe.EntityId.kCircArc2d : OdGe.EntityId.kEllipArc2d, from, to < from ? to + 2 * Math.PI : to,
                Conic(centre, major, new[] { -major[1] * turn, major[0] * turn, 0 }));
        }

        /// <summary>
        /// Gives the curve its angle range [start, end], end a turn on when below start; closed
        /// when it spans a whole turn.
        /// </summary>
        private static OdDbCurve Turn(OdDbCurve curve, Func<double, double[]> evaluate, double start, double end)
        {
            curve.mStartParam = start;
            curve.mEndParam = end < start ? end + 2 * Math.PI : end;
            curve.mClosed = Math.Abs(curve.mEndParam - start - 2 * Math.PI) < 1e-9;
            curve.mEvaluate = evaluate;
            return curve;
        }

        /// <summary>
        /// centre + cos t * u + sin t * v.
        /// </summary>
        private static Func<double, double[]> Conic(double[] centre, double[] u, double[] v)
        {
            return t => Enumerable.Range(0, 3).Select(i => centre[i] + Math.Cos(t) * u[i] + Math.Sin(t) * v[i]).ToArray();
        }

        /// <summary>
        /// A rational B-spline by de Boor's algorithm on weighted points; weights default to 1.
        /// </summary>
        private static Func<double, double[]> Nurbs(int degree, double[] knots, List<double[]> points, double[] weights)
        {
            return t =>
            {
                int span = degree;
                while (span < points.Count - 1 && t >= knots[span + 1])
                {
                    span++;
                }
                double[][] d = new double[degree + 1][];
                for (int j = 0; j <= degree; ++j)
                {
                    double w = weights.Length == points.Count ? weights[j + span - degree] : 1;
                    double[] p = points[j + span - degree];
                    d[j] = new[] { p[0] * w, p[1] * w, p[2] * w, w };
                }
                for (int r = 1; r <= degree; ++r)
                {
                    for (int j = degree; j >= r; --j)
                    {
                        double alpha = (t - knots[j + span - degree]) / (knots[j + 1 + span - r] - knots[j + span - degree]);
                        d[j] = Lerp(d[j - 1], d[j], alpha);
                    }
                }
                return new[] { d[degree][0] / d[degree][3], d[degree][1] / d[degree][3], d[degree][2] / d[degree][3] };
            };
        }

        private static double[] Lerp(double[] a, double[] b, double t)
        {
            return a.Select((x, i) => x + t * (b[i] - x)).ToArray();
        }

        private static double Radians(double degrees)
        {
            return degrees * Math.PI / 180.0;
        }

        private static double Parse(string value)
        {
            return double.Parse(value, NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        private static string Text(List<KeyValuePair<int, string>> g, int code)
        {
            return g.Where(x => x.Key == code).Select(x => x.Value).FirstOrDefault();
        }

        private static double Number(List<KeyValuePair<int, string>> g, int code, double fallback)
        {
            string value = Text(g, code);
            return value == null ? fallback : Parse(value);
        }

        private static double[] All(List<KeyValuePair<int, string>> g, int code)
        {
            return g.Where(x => x.Key == code).Select(x => Parse(x.Value)).ToArray();
        }

        /// <summary>
        /// The points of groups code, code + 10 and code + 20 (x, y, z) in file order.
        /// </summary>
        private static List<double[]> Points(List<KeyValuePair<int, string>> g, int code)
        {
            List<double[]> points = new List<double[]>();
            foreach (KeyValuePair<int, string> pair in g)
            {
                if (pair.Key == code)
                {
                    points.Add(new[] { Parse(pair.Value), 0, 0 });
                }
                else if (points.Count > 0 && (pair.Key == code + 10 || pair.Key == code + 20))
                {
                    points[points.Count - 1][(pair.Key - code) / 10] = Parse(pair.Value);
                }
            }
            return points;
        }

        private static double[] Point(List<KeyValuePair<int, string>> g, int code)
        {
            return Points(g, code).FirstOrDefault() ?? new double[3];
        }
    }
}
