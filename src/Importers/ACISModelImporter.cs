/*
 * Reads a space-separated solid-model text file, stores each recognised record in a dictionary
 * keyed by its id, and then builds a BrepSolid from those records. LoadFile has to run before
 * anything else. It clears every dictionary, parses the lines, and calls GenerateBREPModel.
 * GenerateBREPModel starts at body "0" and follows id chains until "-1": from lumps to each lump's
 * first shell, then to faces, loops and coedges. One edge dictionary per shell means that faces
 * meeting at an edge reuse the same Edge object. Callers read the result through SolidModel,
 * IsValidModel and ModelColour, and the Find methods give access to the raw records.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TALLENEX.Shared.Geometry;
using TALLENEX.Shared.Geometry.SolidModel;
using System.IO;
using System.Drawing;

namespace TALLENEX.Applications.StruWalker.Controls.Importers
{
    /// <summary>
    /// Holds one parse of a file: the records stay in the dictionaries until the next LoadFile
    /// replaces them.
    /// </summary>
    public class ACISModelImporter
    {
        /// <summary>
        /// Each dictionary maps a record id, with any leading "-" removed, to its parsed record.
        /// Ids are either the file's own "-N" prefix or a running count given to unprefixed
        /// records.
        /// </summary>
        private Dictionary<string, Importers.ACIS.ACISBody> bodies;
        private Dictionary<string, Importers.ACIS.ACISLump> lumps;
        private Dictionary<string, Importers.ACIS.ACISShell> shells;
        private Dictionary<string, Importers.ACIS.ACISFace> faces;
        private Dictionary<string, Importers.ACIS.ACISLoop> loops;
        private Dictionary<string, Importers.ACIS.ACISEdge> edges;
        private Dictionary<string, Importers.ACIS.ACISCoEdge> coedges;
        private Dictionary<string, Importers.ACIS.ACISVertice> vertices;
        private Dictionary<string, Importers.ACIS.ACISPoint> points;
        private Dictionary<string, Importers.ACIS.ACISSurface> surfaces;
        private Dictionary<string, Importers.ACIS.ACISColour> colours;

        private Dictionary<string, Importers.ACIS.ACISStraightCurve> straightcurves;
        private Dictionary<string, Importers.ACIS.ACISConeSurface> conesurfaces;

        /// <summary>
        /// Null before a load, after a failed load, and after a load with too few record kinds. It
        /// is still set when the solid turns out not to be closed.
        /// </summary>
        private BrepSolid brepmodel;
        /// <summary>
        /// LoadFile does not reset this, so a load that stops before the colour step leaves the
        /// previous load's colour here.
        /// </summary>
        private System.Drawing.Color brepmodelcolour;

        /// <summary>
        /// True only when GenerateBREPModel built a closed solid with at least one lump.
        /// </summary>
        private bool validmodel;

        /// <summary>
        /// The dictionaries are created here as well as in LoadFile, so the Find methods return
        /// null instead of throwing when no file has been loaded yet.
        /// </summary>
        public ACISModelImporter()
        {
            bodies = new Dictionary<string, Importers.ACIS.ACISBody>();
            lumps = new Dictionary<string, Importers.ACIS.ACISLump>();
            shells = new Dictionary<string, Importers.ACIS.ACISShell>();
            faces = new Dictionary<string, Importers.ACIS.ACISFace>();
            loops = new Dictionary<string, Importers.ACIS.ACISLoop>();
            edges = new Dictionary<string, Importers.ACIS.ACISEdge>();
            coedges = new Dictionary<string, Importers.ACIS.ACISCoEdge>();
            vertices = new Dictionary<string, Importers.ACIS.ACISVertice>();
            points = new Dictionary<string, Importers.ACIS.ACISPoint>();
            surfaces = new Dictionary<string, Importers.ACIS.ACISSurface>();
            straightcurves = new Dictionary<string, Importers.ACIS.ACISStraightCurve>();
            conesurfaces = new Dictionary<string, Importers.ACIS.ACISConeSurface>();
            colours = new Dictionary<string, Importers.ACIS.ACISColour>();
        }
        /// <summary>
        /// Check IsValidModel before trusting this: an open solid is still returned here.
        /// </summary>
        public BrepSolid SolidModel { get { return brepmodel; } }
        public bool IsValidModel { get { return validmodel; } }
        public Color ModelColour { get { return brepmodelcolour; } }

        /// <summary>
        /// Returns false only when the file is missing or cannot be opened. Once parsing completes
        /// it returns true, even if GenerateBREPModel then marks the model invalid. A duplicate
        /// record id or a parse error inside a record constructor throws out of this method.
        /// </summary>
        public bool LoadFile(string filename)
        {
            // All previous state is dropped first, so records from an earlier file can never
            // resolve ids in this one.
            validmodel = false;
            brepmodel = null;
            surfaces = new Dictionary<string, Importers.ACIS.ACISSurface>();
            bodies = new Dictionary<string, Importers.ACIS.ACISBody>();
            lumps = new Dictionary<string, Importers.ACIS.ACISLump>();
            shells = new Dictionary<string, Importers.ACIS.ACISShell>();
            faces = new Dictionary<string, Importers.ACIS.ACISFace>();
            loops = new Dictionary<string, Importers.ACIS.ACISLoop>();
            edges = new Dictionary<string, Importers.ACIS.ACISEdge>();
            coedges = new Dictionary<string, Importers.ACIS.ACISCoEdge>();
            vertices = new Dictionary<string, Importers.ACIS.ACISVertice>();
            points = new Dictionary<string, Importers.ACIS.ACISPoint>();
            straightcurves = new Dictionary<string, Importers.ACIS.ACISStraightCurve>();
            conesurfaces = new Dictionary<string, Importers.ACIS.ACISConeSurface>();
            colours = new Dictionary<string, Importers.ACIS.ACISColour>();

            // A missing file returns false before any stream is opened.
            if (!File.Exists(filename))
            {
                return false;
            }
            FileStream fs;
            try
            {
                // An open failure (locked file, no access) is caught and reported as false, the
                // same as a missing file.
                fs = File.OpenRead(filename);
            }
            catch
            {
                return false;
            }
            // The reader closes itself and the stream after the loop, also when parsing throws.
            int linecount = 0;
            using (StreamReader sr = new StreamReader(fs))
            while (!sr.EndOfStream)
            {
                // Tokens are split on single spaces only. Two spaces in a row give an empty token
                // and shift every later index, so the length checks below count these empty
                // tokens.
                string[] strs = sr.ReadLine().Split(' ');
                string linetype;
                // A record may start with its id, such as "-12 face ...", and then the type is the
                // second token. Without an id the type is the first token, and an id is added
                // below.
                if (strs[0].StartsWith("-"))
                {
                    linetype = strs[1];
                }
                else
                {
                    linetype = strs[0];
                }

                // Type names are matched without regard to case or surrounding spaces. Lines of
                // any other type, including empty lines, are skipped and do not advance the
                // running count.
                switch (linetype.ToLower().Trim())
                {
                    case "body":
                        // An unprefixed record gets the running count as its id. For example, in a
                        // file without ids, "body", "lump" and "shell" lines become "0", "1" and
                        // "2", which is how body "0" exists for GenerateBREPModel.
                        if (!strs[0].StartsWith("-"))
                        {
                            strs = PrependLineNumber(strs, linecount);
                            linecount++;
                        }

                        // Each minimum length counts the id token. A body line needs at least four
                        // tokens after the id has been prepended. Shorter lines are dropped
                        // silently rather than rejected.
                        if (strs.Length > 3)
                        {
                            // Removing "-" turns "-12" into "12", which is the form the records'
                            // cross-reference ids are looked up with. Dictionary.Add throws if
                            // that id is already present.
                            bodies.Add(strs[0].Replace("-", "").Trim(), new Importers.ACIS.ACISBody(strs));
                        }
                        break;
                    case "lump":
                        if (!strs[0].StartsWith("-"))
                        {
                            strs = PrependLineNumber(strs, linecount);
                            linecount++;
                        }

                        if (strs.Length > 4)
                        {
                            lumps.Add(strs[0].Replace("-", "").Trim(), new Importers.ACIS.ACISLump(strs));
                        }
                        break;
                    case "shell":
                        if (!strs[0].StartsWith("-"))
                        {
                            strs = PrependLineNumber(strs, linecount);
                            linecount++;
                        }

                        if (strs.Length > 5)
                        {
                            shells.Add(strs[0].Replace("-", "").Trim(), new Importers.ACIS.ACISShell(strs));
                        }
                        break;
                    case "face":
                        if (!strs[0].StartsWith("-"))
                        {
                            strs = PrependLineNumber(strs, linecount);
                            linecount++;
                        }

                        // A face needs at least eight tokens including its id, because its
                        // surface, loop and next-face ids are read from fixed positions by
                        // ACISFace.
                        if (strs.Length > 7)
                        {
                            faces.Add(strs[0].Replace("-", "").Trim(), new Importers.ACIS.ACISFace(strs));
                        }
                        break;
                    case "loop":
                        if (!strs[0].StartsWith("-"))
                        {
                            strs = PrependLineNumber(strs, linecount);
                            linecount++;
                        }

                        if (strs.Length > 4)
                        {
                            loops.Add(strs[0].Replace("-", "").Trim(), new Importers.ACIS.ACISLoop(strs));
                        }
                        break;
                    case "edge":
                        if (!strs[0].StartsWith("-"))
                        {
                            strs = PrependLineNumber(strs, linecount);
                            linecount++;
                        }
                        // Edges and coedges both need at least nine tokens including the id before
                        // they are stored.
                        if (strs.Length > 8)
                        {
                            edges.Add(strs[0].Replace("-", "").Trim(), new Importers.ACIS.ACISEdge(strs));
                        }
                        break;
                    case "coedge":
                        if (!strs[0].StartsWith("-"))
                        {
                            strs = PrependLineNumber(strs, linecount);
                            linecount++;
                        }
                        if (strs.Length > 8)
                        {
                            coedges.Add(strs[0].Replace("-", "").Trim(), new Importers.ACIS.ACISCoEdge(strs));
                        }
                        break;
                    case "vertex":
                        if (!strs[0].StartsWith("-"))
                        {
                            strs = PrependLineNumber(strs, linecount);
                            linecount++;
                        }

                        if (strs.Length > 4)
                        {
                            vertices.Add(strs[0].Replace("-", "").Trim(), new Importers.ACIS.ACISVertice(strs));
                        }
                        break;
                    case "point":
                        if (!strs[0].StartsWith("-"))
                        {
                            strs = PrependLineNumber(strs, linecount);
                            linecount++;
                        }

                        if (strs.Length > 5)
                        {
                            points.Add(strs[0].Replace("-", "").Trim(), new Importers.ACIS.ACISPoint(strs));
                        }
                        break;
                    // Only plane surfaces go into the surfaces dictionary. Cone surfaces have
                    // their own dictionary, and CreateShell tries the planes first.
                    case "plane-surface":
                        if (!strs[0].StartsWith("-"))
                        {
                            strs = PrependLineNumber(strs, linecount);
                            linecount++;
                        }

                        // A plane surface needs thirteen or more tokens including the id.
                        if (strs.Length > 12)
                        {
                            surfaces.Add(strs[0].Replace("-", "").Trim(), new Importers.ACIS.ACISSurface(strs));
                        }
                        break;
                    case "straight-curve":
                        if (!strs[0].StartsWith("-"))
                        {
                            strs = PrependLineNumber(strs, linecount);
                            linecount++;
                        }

                        if (strs.Length > 8)
                        {
                            straightcurves.Add(strs[0].Replace("-", "").Trim(), new Importers.ACIS.ACISStraightCurve(strs));
                        }
                        break;
                    case "cone-surface":
                        if (!strs[0].StartsWith("-"))
                        {
                            strs = PrependLineNumber(strs, linecount);
                            linecount++;
                        }

                        // A cone surface needs fifteen or more tokens including the id.
                        if (strs.Length > 14)
                        {
                            conesurfaces.Add(strs[0].Replace("-", "").Trim(), new Importers.ACIS.ACISConeSurface(strs));
                        }
                        break;
                    // Colour attributes are collected here and only read when the model's colour
                    // is chosen at the end of GenerateBREPModel.
                    case "color-adesk-attrib":
                        if (!strs[0].StartsWith("-"))
                        {
                            strs = PrependLineNumber(strs, linecount);
                            linecount++;
                        }

                        if (strs.Length > 6)
                        {
                            colours.Add(strs[0].Replace("-", "").Trim(), new Importers.ACIS.ACISColour(strs));
                        }
                        break;

                }
            }
            // The reader has already closed the stream, so this only drops the reference.
            fs = null;

            // The model is built only after every line has been read, because records refer
            // forward and backward to ids that must already be in the dictionaries.
            GenerateBREPModel();
            return true;
        }

        #region Internal methods
        /// <summary>
        /// Returns a new array one slot longer with the id in front. For example, ["face","$3"]
        /// with 4 gives ["4","face","$3"], and the input array is left unchanged.
        /// </summary>
        private string[] PrependLineNumber(string[] input, int lineNumber)
        {
            string[] output = new string[input.Length + 1];
            Array.Copy(input, 0, output, 1, input.Length);
            output[0] = lineNumber.ToString();
            return output;
        }
        #endregion

        #region Find ACIS Geometry
        /// <summary>
        /// Each Find method returns the record stored under the given id, or null when no record of
        /// that kind has it. Ids must have their "-" already removed.
        /// </summary>
        public Importers.ACIS.ACISBody FindBody(string id)
        {
            if (bodies.ContainsKey(id))
                return bodies[id];
            return null;
        }

        public Importers.ACIS.ACISCoEdge FindCoEdge(string id)
        {
            if (coedges.ContainsKey(id))
                return coedges[id];
            else
                return null;
        }

        public Importers.ACIS.ACISEdge FindEdge(string id)
        {
            if (edges.ContainsKey(id))
                return edges[id];
            return null;
        }

        public Importers.ACIS.ACISFace FindFace(string id)
        {
            if (faces.ContainsKey(id))
                return faces[id];
            return null;
        }

        public Importers.ACIS.ACISLoop FindLoop(string id)
        {
            if (loops.ContainsKey(id))
                return loops[id];
            return null;
        }

        public Importers.ACIS.ACISLump FindLump(string id)
        {
            if (lumps.ContainsKey(id))
                return lumps[id];
            return null;
        }

        public Importers.ACIS.ACISPoint FindPoint(string id)
        {
            if (points.ContainsKey(id))
                return points[id];
            return null;
        }

        public Importers.ACIS.ACISShell FindShell(string id)
        {
            if (shells.ContainsKey(id))
                return shells[id];
            return null;
        }

        public Importers.ACIS.ACISVertice FindVertice(string id)
        {
            if (vertices.ContainsKey(id))
                return vertices[id];
            return null;
        }

        /// <summary>
        /// Only plane surfaces are found here. A cone surface id gives null, which is how
        /// CreateShell tells the two apart.
        /// </summary>
        public Importers.ACIS.ACISSurface FindSurface(string id)
        {
            if (surfaces.ContainsKey(id))
            {
                return surfaces[id];
            }
            return null;
        }

        public Importers.ACIS.ACISConeSurface FindConeSurface(string id)
        {
            if (conesurfaces.ContainsKey(id))
            {
                return conesurfaces[id];
            }
            return null;
        }

        /// <summary>
        /// Returns null for an id that is not a straight curve, including ids that belong to other
        /// kinds of curve. CreateNewCoedges relies on this to fall back to an edge without curve
        /// geometry.
        /// </summary>
        public Importers.ACIS.ACISStraightCurve FindStraightCurve(string id)
        {
            if (straightcurves.ContainsKey(id))
            {
                return straightcurves[id];
            }
            return null;
        }

        public Importers.ACIS.ACISColour FindColour(string id)
        {
            if(colours.ContainsKey(id))
            {
                return colours[id];
            }
            return null;
        }
        #endregion

        #region Create BREP
        /// <summary>
        /// Builds brepmodel from the parsed records and sets validmodel and brepmodelcolour. It is
        /// called once, at the end of LoadFile.
        /// </summary>
        private void GenerateBREPModel()
        {
            //Check we have needed ACIS items
            if (lumps.Count < 1 | bodies.Count < 1 | coedges.Count < 1 | edges.Count < 1 | loops.Count < 1 | faces.Count < 1)
            {
                // At least one lump, body, coedge, edge, loop and face is needed. Otherwise the
                // model is cleared and marked invalid, and the colour is left as it was.
                validmodel = false;
                brepmodel = null;
                return;
            }

            //Create Lumps
            List<Lump> t_lumps = new List<Lump>();

            //First Lump
            Importers.ACIS.ACISLump currentlump = FindLump(bodies["0"].FirstLumpID);
            // The body with id "0" is taken as the root, so a file whose body has another id fails
            // at the bodies["0"] lookup above.
            t_lumps.Add(CreateLump(currentlump));

            //Move through next lumps if they exist
            string nextlumpid = currentlump.NextLumpID;
            // Lumps form a chain through NextLumpID that ends at "-1". Each lump is turned into
            // one Lump in file order.
            while (nextlumpid != "-1")
            {
                Importers.ACIS.ACISLump nextlump = FindLump(nextlumpid);
                t_lumps.Add(CreateLump(nextlump));
                nextlumpid = nextlump.NextLumpID;

            }

            //Create the brep
            brepmodel = new BrepSolid(t_lumps.ToArray());

            //Check it is a closed brep
            if (!brepmodel.IsClosed)
            {
                // An open solid is kept in brepmodel but reported invalid.
                validmodel = false;
                return;
            }
            
            //Set colour of model
            if (brepmodel.LumpList.Count() > 0 )
            {
                validmodel = true;
                if (colours.Count > 0)
                {
                    // Starts from white and keeps overwriting with each non-white colour. The
                    // result is the last non-white attribute in enumeration order: white, red,
                    // blue gives blue, and all-white gives white.
                    brepmodelcolour = Color.White;
                    for (int i = 0; i < colours.Count(); i++)
                    {
                        if (colours.ElementAt(i).Value.Colour != Color.White)
                        {
                            brepmodelcolour = colours.ElementAt(i).Value.Colour;
                        }
                    }
                }
                else
                {
                    brepmodelcolour = Color.White;
                }
            }
            else
            {
                validmodel = false;
            }
        }

        /// <summary>
        /// Only the lump's first shell is read, so the Lump holds exactly one Shell.
        /// </summary>
        private Lump CreateLump(Importers.ACIS.ACISLump lump)
        {
            //First shell
            Importers.ACIS.ACISShell firstshell = FindShell(lump.FirstShellID);

            return new Lump(new Shell[] { CreateShell(firstshell) });
        }

        /// <summary>
        /// Walks the shell's faces through NextFaceInSequence until "-1". One edge dictionary,
        /// tedges, is passed to every face, so an edge used by two faces is built once. Both faces'
        /// coedges then point at the same Edge, which lets the solid join up.
        /// </summary>
        private Shell CreateShell(Importers.ACIS.ACISShell shell)
        {
            List<Face> t_faces = new List<Face>();
            Importers.ACIS.ACISFace currentface = FindFace(shell.FirstFaceID);
            Dictionary<string, Edge> tedges = new Dictionary<string, Edge>();
            while (true)
            {
                TALLENEX.Applications.StruWalker.Controls.Importers.ACIS.ACISSurface s = FindSurface(currentface.SurfaceID);
                // A surface id that is not a plane is assumed to be a cone; if it is neither, the
                // face is left out, so the shell is open and the model is not valid.
                if (s == null)
                {
                    var coneSurface = FindConeSurface(currentface.SurfaceID);
                    if (coneSurface != null)
                    {
                        // The cone gets its radius from the length of MajorAxis and its half-angle
                        // in degrees from asin(SINAngle). For example, SINAngle 0.5 gives 30
                        // degrees and SINAngle 0 gives 0 degrees.
                        TALLENEX.Shared.Geometry.SolidModel.Cone cone = new Cone(
                            coneSurface.Center,
                            coneSurface.Axis,
                            coneSurface.MajorAxis.Length(),
                            Math.Asin(coneSurface.SINAngle) * 180 / Math.PI);
                        t_faces.Add(new Face(cone, CreateLoops(currentface, ref tedges)));
                    }
                }
                else
                {
                    Plane plane = s.SurfacePlane;
                    t_faces.Add(new Face(plane, CreateLoops(currentface, ref tedges)));
                }

                if (currentface.NextFaceInSequence != "-1")
                {
                    currentface = FindFace(currentface.NextFaceInSequence);
                }
                else
                {
                    break;
                }
            }
            return new Shell(t_faces.ToArray());
        }

        /// <summary>
        /// Builds one Loop per record in the face's loop chain, starting at FirstLoopID and
        /// following NextLoopID until "-1". Every loop adds to and reuses the shell's shared edge
        /// dictionary.
        /// </summary>
        private Loop[] CreateLoops(Importers.ACIS.ACISFace face, ref Dictionary<string, Edge> edgelist)
        {
            Importers.ACIS.ACISLoop currentloop = FindLoop(face.FirstLoopID);

            List<Loop> loops = new List<Loop>();
            while (true)
            {
                loops.Add(new Loop(CreateNewCoedges(currentloop, ref edgelist)));
                if (currentloop.NextLoopID != "-1")
                {
                    currentloop = FindLoop(currentloop.NextLoopID);
                }
                else
                {
                    break;
                }
            }
            return loops.ToArray();
        }

        /// <summary>
        /// Walks a loop's coedge ring and makes a Coedge both for each coedge and for its partner,
        /// with a separate edge dictionary for this loop only. It stops when the next id is "-1" or
        /// leads back to the start. Any exception along the way gives null.
        /// </summary>
        private Coedge[] CreateCoEdges(Importers.ACIS.ACISLoop loop)
        {
            Dictionary<string, TALLENEX.Shared.Geometry.SolidModel.Coedge> returncoedges = new Dictionary<string, Coedge>();

            //Get root level coedge
            Importers.ACIS.ACISCoEdge coedge = FindCoEdge(loop.CoEdgeID);
            string startid = coedge.ID;

            Dictionary<string, Edge> tedges = new Dictionary<string, Edge>();
            try
            {
                while (true)
                {
                    // The partner is read through PartnerID; if PartnerID names no coedge, the
                    // first use of otherpartner below throws, and the catch turns that into null.
                    Importers.ACIS.ACISCoEdge otherpartner = FindCoEdge(coedge.PartnerID);

                    if (!tedges.ContainsKey(coedge.EdgeID))
                    {
                        tedges.Add(coedge.EdgeID, CreateEdge(coedge));
                    }

                    if (!returncoedges.ContainsKey(coedge.ID))
                    {
                        returncoedges.Add(coedge.ID, new Coedge(null, tedges[coedge.EdgeID], coedge.Direction));
                    }
                    if (coedge.Direction == Coedge.Direction.Forward)
                    {
                        tedges[coedge.EdgeID].ForwardCoedge = returncoedges[coedge.ID];
                    }
                    else
                    {
                        tedges[coedge.EdgeID].ReversedCoedge = returncoedges[coedge.ID];
                    }

                    // The partner is always given the direction opposite to this coedge. A partner
                    // whose direction already differs keeps its own. If both are reversed, the
                    // partner becomes forward, and if both are forward, it becomes reversed.
                    if (otherpartner.Direction != coedge.Direction)
                    {
                        if (!returncoedges.ContainsKey(otherpartner.ID))
                        {
                            returncoedges.Add(otherpartner.ID, new Coedge(null, tedges[coedge.EdgeID], otherpartner.Direction));
                        }
                        if (otherpartner.Direction == Coedge.Direction.Forward)
                        {
                            tedges[coedge.EdgeID].ForwardCoedge = returncoedges[otherpartner.ID];
                        }
                        else
                        {
                            tedges[coedge.EdgeID].ReversedCoedge = returncoedges[otherpartner.ID];
                        }
                    }
                    else if (otherpartner.Direction != Coedge.Direction.Forward)
                    {
                        if (!returncoedges.ContainsKey(otherpartner.ID))
                        {
                            returncoedges.Add(otherpartner.ID, new Coedge(null, tedges[coedge.EdgeID], Coedge.Direction.Forward));
                        }
                        tedges[coedge.EdgeID].ForwardCoedge = returncoedges[otherpartner.ID];
                    }
                    else
                    {
                        if (!returncoedges.ContainsKey(otherpartner.ID))
                        {
                            returncoedges.Add(otherpartner.ID, new Coedge(null, tedges[coedge.EdgeID], Coedge.Direction.Reversed));
                        }
                        tedges[coedge.EdgeID].ReversedCoedge = returncoedges[otherpartner.ID];
                    }

                    // The walk ends on a "-1" next id or when the ring comes back to its first
                    // coedge. For a ring c1→c2→c3→c1, it visits c1, c2 and c3.
                    if ((startid != coedge.NextCoEdgeID) && (coedge.NextCoEdgeID != "-1"))
                    {
                        coedge = FindCoEdge(coedge.NextCoEdgeID);
                    }
                    else
                    {
                        break;
                    }
                }
                // The array holds the partner coedges as well, so it can contain more coedges than
                // the loop itself.
                return returncoedges.Values.ToArray();
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Used by CreateLoops. It walks the loop's coedge ring, making one Coedge per coedge id,
        /// and adds each edge to the shared edgelist only the first time its id is seen. The
        /// do-while stops when the next id is "-1" or when it returns to the root coedge.
        /// </summary>
        private Coedge[] CreateNewCoedges(Importers.ACIS.ACISLoop loop, ref Dictionary<string, Edge> edgelist)
        {
            Dictionary<string, Coedge> returncoedges = new Dictionary<string, Coedge>();

            Importers.ACIS.ACISCoEdge root = FindCoEdge(loop.CoEdgeID);
            string startid = root.ID;
            Importers.ACIS.ACISCoEdge next = root;
            do
            {
                if (!edgelist.ContainsKey(next.EdgeID))
                {
                    Importers.ACIS.ACISEdge tedge = FindEdge(next.EdgeID);

                    Importers.ACIS.ACISVertice svertice = FindVertice(tedge.StartPointID);
                    Importers.ACIS.ACISVertice evertice = FindVertice(tedge.EndPointID);
                    Vertex startvertex;
                    Vertex endvertex;
                    // The comparison is exact and case-sensitive. An edge marked "forward" runs
                    // from its start vertex to its end vertex, and any other value swaps them.
                    if ((tedge.Direction == "forward"))
                    {
                        startvertex = new Vertex(FindPoint(svertice.PointID).PointPos);
                        endvertex = new Vertex(FindPoint(evertice.PointID).PointPos);
                    }
                    else
                    {
                        endvertex = new Vertex(FindPoint(svertice.PointID).PointPos);
                        startvertex = new Vertex(FindPoint(evertice.PointID).PointPos);
                    }
                    // A curve id of "-1" means the edge has no curve record, so only its two
                    // vertices are used.
                    if (tedge.CurveID == "-1")
                    {
                        edgelist.Add(tedge.ID, new Edge(startvertex, endvertex));
                    }
                    else
                    {
                        Importers.ACIS.ACISStraightCurve tcurve = FindStraightCurve(tedge.CurveID);
                        // A curve id that is not a straight curve still gives an edge, just
                        // without line geometry.
                        if (tcurve != null)
                        {
                            edgelist.Add(tedge.ID, new Edge(startvertex, endvertex, tcurve.LineCurve));
                        }
                        else
                        {
                            edgelist.Add(tedge.ID, new Edge(startvertex, endvertex));
                        }
                    }

                }

                // Coedges are keyed by id, so a coedge reached twice is only created once. The
                // Coedge reuses whatever Edge is already in edgelist, including one built for a
                // neighbouring face.
                if (!returncoedges.ContainsKey(next.ID))
                {
                    returncoedges.Add(next.ID, new Coedge(null, edgelist[next.EdgeID], next.Direction));
                }

                if (next.NextCoEdgeID != "-1")
                {
                    next = FindCoEdge(next.NextCoEdgeID);
                }
                else
                {
                    break;
                }
            } while (startid != next.ID);

            return returncoedges.Values.ToArray();
        }

        /// <summary>
        /// Returns true when this coedge's end point differs from the next coedge's start point,
        /// compared with Vector3's != operator, and false when they meet. A reversed coedge has its
        /// edge's end points swapped before the comparison.
        /// </summary>
        private bool CheckAndRepairCoEdge(Importers.ACIS.ACISCoEdge coedge)
        {
            Importers.ACIS.ACISCoEdge previous = FindCoEdge(coedge.PreviousCoEdgeID);
            Importers.ACIS.ACISCoEdge next = FindCoEdge(coedge.NextCoEdgeID);

            Vector3 coedgestart;
            Vector3 coedgeend;
            if (coedge.Direction == Coedge.Direction.Forward)
            {
                FindEdgePositions(coedge, out coedgestart, out coedgeend);
            }
            else
            {
                FindEdgePositions(coedge, out coedgeend, out coedgestart);
            }

            Vector3 nextstart;
            Vector3 nextend;
            if (next.Direction == Coedge.Direction.Forward)
            {
                FindEdgePositions(next, out nextstart, out nextend);
            }
            else
            {
                FindEdgePositions(next, out nextend, out nextstart);
            }

            Vector3 previousstart;
            Vector3 previousend;
            if (previous.Direction == Coedge.Direction.Forward)
            {
                FindEdgePositions(previous, out previousstart, out previousend);
            }
            else
            {
                FindEdgePositions(previous, out previousstart, out previousend);
            }

            if (coedgeend != nextstart)
            {
                return true;
            }

            return false;
        }

        private void CreateCoEdges(string startid, Coedge.Direction direction)
        {

        }

        /// <summary>
        /// Gives the edge's start and end positions. The edge direction is compared without regard
        /// to case or spaces; "forward" keeps the start vertex first, and anything else swaps them.
        /// Callers swap the out parameters again for reversed coedges.
        /// </summary>
        private void FindEdgePositions(Importers.ACIS.ACISCoEdge coedge, out Vector3 start, out Vector3 end)
        {
            Importers.ACIS.ACISEdge edge = FindEdge(coedge.EdgeID);
            Importers.ACIS.ACISVertice vstart = FindVertice(edge.StartPointID);
            Importers.ACIS.ACISVertice vend = FindVertice(edge.EndPointID);

            if (edge.Direction.ToLower().Trim() == "forward")
            {
                start = FindPoint(vstart.PointID).PointPos;
                end = FindPoint(vend.PointID).PointPos;
            }
            else
            {
                start = FindPoint(vend.PointID).PointPos;
                end = FindPoint(vstart.PointID).PointPos;
            }
        }

        /// <summary>
        /// Here an edge marked "forward" is built from its end vertex to its start vertex, and any
        /// other direction keeps start to end. A curve id other than "-1" must name a straight
        /// curve for LineCurve to be read.
        /// </summary>
        private Edge CreateEdge(Importers.ACIS.ACISCoEdge coedge)
        {
            Importers.ACIS.ACISEdge tedge = FindEdge(coedge.EdgeID);

            Importers.ACIS.ACISVertice svertice = FindVertice(tedge.StartPointID);
            Importers.ACIS.ACISVertice evertice = FindVertice(tedge.EndPointID);

            if (tedge.CurveID != "-1")
            {
                Line linegeometry = FindStraightCurve(tedge.CurveID).LineCurve;
                Importers.ACIS.ACISPoint startpoint = FindPoint(svertice.PointID);
                Importers.ACIS.ACISPoint endpoint = FindPoint(evertice.PointID);
                if (tedge.Direction != "forward")
                {
                    return new Edge(new Vertex(startpoint.PointPos), new Vertex(endpoint.PointPos), linegeometry);
                }
                else
                {
                    return new Edge(new Vertex(endpoint.PointPos), new Vertex(startpoint.PointPos), linegeometry);
                }
            }
            else
            {
                if (tedge.Direction != "forward")
                {
                    return new Edge(new Vertex(FindPoint(svertice.PointID).PointPos), new Vertex(FindPoint(evertice.PointID).PointPos));
                }
                else
                {
                    return new Edge(new Vertex(FindPoint(evertice.PointID).PointPos), new Vertex(FindPoint(svertice.PointID).PointPos));
                }
            }


        }

        /// <summary>
        /// The points are flipped twice, once for the direction argument and once for the edge's
        /// own direction. For example, Reversed with a "forward" edge gives a start vertex at the
        /// edge's start vertex, while Forward with a "forward" edge starts at the edge's end
        /// vertex.
        /// </summary>
        private Edge CreateEdge(Importers.ACIS.ACISCoEdge coedge, Coedge.Direction direction)
        {
            Importers.ACIS.ACISEdge tedge = FindEdge(coedge.EdgeID);

            Importers.ACIS.ACISVertice tstartv = FindVertice(tedge.StartPointID);
            Importers.ACIS.ACISVertice tendv = FindVertice(tedge.EndPointID);

            Importers.ACIS.ACISPoint startpoint;
            Importers.ACIS.ACISPoint endpoint;
            if (direction != Coedge.Direction.Reversed)
            {
                startpoint = FindPoint(tstartv.PointID);
                endpoint = FindPoint(tendv.PointID);

            }
            else
            {
                endpoint = FindPoint(tstartv.PointID);
                startpoint = FindPoint(tendv.PointID);
            }

            if (tedge.CurveID != "-1")
            {
                Line linegeometry = FindStraightCurve(tedge.CurveID).LineCurve;
                if (tedge.Direction != "forward")
                {
                    return new Edge(new Vertex(startpoint.PointPos), new Vertex(endpoint.PointPos), linegeometry);
                }
                else
                {
                    return new Edge(new Vertex(endpoint.PointPos), new Vertex(startpoint.PointPos), linegeometry);
                }
            }
            else
            {
                if (tedge.Direction != "forward")
                {
                    return new Edge(new Vertex(startpoint.PointPos), new Vertex(endpoint.PointPos));
                }
                else
                {
                    return new Edge(new Vertex(endpoint.PointPos), new Vertex(startpoint.PointPos));
                }
            }

        }

        /// <summary>
        /// Gives every edge in the dictionary both a forward and a reversed Coedge by adding any
        /// that are missing, under keys such as "3forward" or "3reversed" built from the entry's
        /// index. It always returns true.
        /// </summary>
        private bool CreateReturnCoEdges(ref Dictionary<string, Coedge> edges)
        {
            // Count is read again on each pass, so entries added here are visited too. By that
            // point both coedges of their shared Edge are already set, so they add nothing more.
            for (int i = 0; i < edges.Count; i++)
            {
                if (edges.ElementAt(i).Value.Edge.ForwardCoedge == null)
                {
                    edges.Add(i.ToString() + "forward", new Coedge(null, edges.ElementAt(i).Value.Edge, Coedge.Direction.Forward));
                    edges.ElementAt(i).Value.Edge.ForwardCoedge = edges[i.ToString() + "forward"];
                }
                if (edges.ElementAt(i).Value.Edge.ReversedCoedge == null)
                {
                    edges.Add(i.ToString() + "reversed", new Coedge(null, edges.ElementAt(i).Value.Edge, Coedge.Direction.Reversed));
                    edges.ElementAt(i).Value.Edge.ReversedCoedge = edges[i.ToString() + "reversed"];
                }
            }
            return true;
        }
        #endregion
    }
}
