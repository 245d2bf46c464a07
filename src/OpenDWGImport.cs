/*
 * Reads a DWG drawing with the Teigha libraries and turns its entities into a StruWalkerModel.
 * AsynchronousReadRealDWGFile stores the file path and starts the background worker, and LoadModel
 * uses that path. LoadModel initialises Teigha, opens the file, walks model space, and walks paper
 * space too if model space produced no line geometry. It then shuts Teigha down and finally builds
 * entities. ProcessEntity sends each entity to a handler by its type, and block references,
 * dimensions, leaders and hatches feed their parts back through it with a composed transform.
 * Lines, curves, text and hatch boundaries pile up in the shared mLinesSolid, which becomes one
 * entity at the end, while polyface meshes and proxies are added to the model at once.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

using TALLENEX.Shared.Geometry;
using TALLENEX.Shared.Geometry.SolidModel;
using TALLENEX.Shared.Graphics3D;

using StruMIS.BIMReview.Interop;

using Teigha.Core;
using Teigha.TD;

namespace TALLENEX.Applications.StruWalker.Controls
{
    public sealed class OpenDWGImport : BaseImport
    {
        /// <summary>
        /// ProcessProxyObject skips a proxy whose extents have any coordinate with exactly this
        /// magnitude.
        /// </summary>
        private const double OpenDWGInfinity = 1e20;

        string mFilePath;
        /// <summary>
        /// Created by LoadModel, and also used directly by ProcessPolyFaceMesh and
        /// ProcessProxyObject, which add their entities to it immediately instead of going through
        /// mLinesSolid.
        /// </summary>
        StruWalkerModel mModel;
        /// <summary>
        /// Stays null unless a constructor taking a plane was used; when set, LoadModel gives the
        /// model a ModelTransform that takes the drawing's Z axis to the plane.
        /// </summary>
        Plane mDrawingPlane;
        /// <summary>
        /// Null until the first line-like geometry arrives; that first handler creates it or, for
        /// text, adopts the text solid itself, and later handlers append to it. LoadModel also
        /// tests it for null to decide whether paper space is read.
        /// </summary>
        FacetedSolid mLinesSolid;

        #region ---- Constructors ----

        public OpenDWGImport(bool importToExistingDocument)
            : base(importToExistingDocument)
        {
        }

        public OpenDWGImport(bool importToExistingDocument, bool useAlternateImportHandling)
            : base(importToExistingDocument, useAlternateImportHandling)
        {
        }

        public OpenDWGImport(bool importToExistingDocument, Plane drawingPlane)
            : base(importToExistingDocument)
        {
            mDrawingPlane = drawingPlane;
        }

        public OpenDWGImport(bool importToExistingDocument, bool useAlternateImportHandling, Plane drawingPlane)
            : base(importToExistingDocument, useAlternateImportHandling)
        {
            mDrawingPlane = drawingPlane;
        }

        #endregion

        /// <summary>
        /// Returns as soon as the worker starts. The path is assigned before RunWorkerAsync so that
        /// LoadModel sees it when it runs.
        /// </summary>
        public void AsynchronousReadRealDWGFile(string filename)
        {
            mFilePath = filename;
            mBackgroundWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Builds a fresh model, reads the file inside two nested Teigha transactions, and shuts
        /// Teigha down in the finally block. Only after that does it turn the accumulated line
        /// geometry into an entity and apply the drawing plane. The handlers copy every coordinate
        /// into managed vectors, which is why this late work can run after the native objects are
        /// released.
        /// </summary>
        protected override StruWalkerModel LoadModel()
        {
            mModel = new StruWalkerModel(StruWalkerModel.ModelSource.DWG);
            mModel.Name = Path.GetFileNameWithoutExtension(mFilePath);
            // A new GUID is assigned only when the new model has no identifier yet.
            if (string.IsNullOrEmpty(mModel.Identifier))
            {
                mModel.Identifier = System.Guid.NewGuid().ToString();
            }

            // Set the default model scale to meters by default
            mModel.ModelScale = Vector3.One * 1000.0;

            // The outer transaction is opened before Teigha is initialised and is stopped last in
            // the finally block.
            var memManager = Teigha.Core.MemoryManager.GetMemoryManager();
            var transaction1 = memManager.StartTransaction();

            var app = new BIMReviewHostAppServices();
            // Teigha must be initialised before any module is loaded or any file is read.
            Teigha.TD.TD_Db.odInitialize(new ExSystemServices());

            // The field evaluator is loaded before reading so that the oddbEvaluateFields call can
            // evaluate the drawing's fields once the file is open.
            Globals.odrxDynamicLinker().loadModule("ExFieldEvaluator");

            var transaction2 = memManager.StartTransaction();
            try
            {
                // The share mode denies nothing to other processes while the file is open. If no
                // database comes back, nothing is processed, mLinesSolid stays null and the model
                // is returned without a line entity.
                var db = app.readFile(mFilePath, true, false, FileShareMode.kOpenShareDenyNone, "");
                if (db != null)
                {
                    TD_Db.oddbEvaluateFields(db, (int)OdDbField.EvalContext.kOpen);

                    // Model space starts with the identity transform and is the only level that
                    // reports progress. Nested blocks pass false.
                    var modelSpace = db.getModelSpaceId().safeOpenObject() as OdDbBlockTableRecord;
                    ProcessBlockTableRecord(modelSpace, Matrix4.Identity, true);

                    // If our collection is still empty, grab the paper space objects
                    if (mLinesSolid == null)
                    {
                        // Polyface meshes and proxies never set mLinesSolid, so paper space is
                        // still read when model space held only those.
                        var paperSpace = db.getPaperSpaceId().safeOpenObject() as OdDbBlockTableRecord;
                        ProcessBlockTableRecord(paperSpace, Matrix4.Identity, true);
                    }
                }
            }
            finally
            {
                // Transactions are stopped innermost first, also when reading throws, and all Teigha
                // objects must be released before odUninitialize runs below. Moving geometry work
                // past this point would touch freed native objects.
                memManager.StopTransaction(transaction2);
                memManager.StopTransaction(transaction1);
                memManager.StopAll();

                TD_Db.odUninitialize();
                Helpers.odUninit();
            }

            // Finish by actually creating the entities in our model
            if (mLinesSolid != null)
            {
                // Every line, curve, text and hatch vertex already has its transform applied, so
                // the combined solid is placed with the identity matrix as a single entity.
                var pointsBody = new Body(mModel, mLinesSolid);
                var pointsEntity = new Entity(mModel, pointsBody, Matrix4.Identity);
                mModel.AddEntity(pointsEntity);
            }

            // If we have been given a drawing plane, then apply a transformation according to the attached drawing
            if (mDrawingPlane != null)
            {
                // The rotation turns Z onto the plane normal and the shift moves along the normal
                // by minus the plane distance. For example, normal (0,0,1) with distance 5 gives a
                // translation of (0,0,-5). Only ModelTransform is set, and the vertices stay
                // unchanged.
                var zAxisToDrawingPlaneRotation = Vector3.ZAxis.GetRotationTo(mDrawingPlane.Normal);
                var translation = mDrawingPlane.Normal * -mDrawingPlane.Distance;
                var transformMatrix = Matrix4.ComposeMatrix(zAxisToDrawingPlaneRotation.GetRotationMatrix(), Vector3.One, translation);
                mModel.ModelTransform = transformMatrix;
            }

            return mModel;
        }

        /// <summary>
        /// Walks every entity of one block table record and hands each to ProcessEntity with the
        /// transform inherited from its enclosing block references. When progress is wanted, a
        /// first pass counts the entities and the second pass processes them.
        /// </summary>
        private void ProcessBlockTableRecord(OdDbBlockTableRecord tableRecord, Matrix4 parentTransform, bool reportProgress)
        {
            var iterator = tableRecord.newIterator();
            var totalWork = 0;
            var currentWork = 0;

            // We only need to find totalWork once!
            if (reportProgress)
            {
                // The counting pass runs only at the top level. Nested records skip it because
                // they report no progress.
                iterator.start();
                while (!iterator.done())
                {
                    totalWork++;
                    iterator.step();
                }
            }

            iterator.start();
            while (!iterator.done())
            {
                var entity = iterator.entity();
                ProcessEntity(entity, parentTransform);

                if (reportProgress)
                {
                    // The percentage is reported before the counter is incremented, so four
                    // entities report 0, 25, 50 and 75. The division is in float, so it rounds
                    // down to an int.
                    BackgroundWorker.ReportProgress((int)(100.0f / totalWork * currentWork));
                    currentWork++;
                }

                iterator.step();
            }
        }

        private void ProcessEntity(OdDbEntity entity, Matrix4 parentTransform)
        {
            // Writes each entity's class, .NET type and layer to the console. This includes the
            // pieces produced by exploding hatches and leaders.
            System.Console.WriteLine();
            System.Console.WriteLine(entity.isA().ToString());
            System.Console.WriteLine(entity.GetType().Name);
            System.Console.WriteLine("Layer = {0}", entity.layer());

            // Each field object in the entity's field dictionary is opened in turn, and the opened
            // objects are not kept.
            if (entity.hasFields())
            {
                var fieldDictionary = entity.getFieldDictionary().safeOpenObject() as OdDbDictionary;
                if (fieldDictionary != null)
                {
                    var fieldDictionaryIterator = fieldDictionary.newIterator();
                    while (!fieldDictionaryIterator.done())
                    {
                        var objectID = fieldDictionaryIterator.objectId();
                        objectID.safeOpenObject();
                        fieldDictionaryIterator.next();
                    }
                }
            }

            // The first matching type wins. Lines, lightweight polylines and splines are tested
            // before the general OdDbCurve branch, which would otherwise take them, since in
            // Teigha those classes derive from OdDbCurve. Entities of any type not listed here add
            // nothing beyond the console output.
            if (entity is OdDbLine)
            {
                ProcessLine((OdDbLine) entity, parentTransform);
            }
            else if (entity is OdDbPolyline)
            {
                ProcessPolyLine((OdDbPolyline) entity, parentTransform);
            }
            else if (entity is OdDbSpline)
            {
                ProcessSpline((OdDbSpline) entity, parentTransform);
            }
            else if (entity is OdDbCurve)
            {
                ProcessCurve((OdDbCurve) entity, parentTransform);
            }
            else if (entity is OdDbPolyFaceMesh)
            {
                ProcessPolyFaceMesh((OdDbPolyFaceMesh) entity, parentTransform);
            }
            else if (entity is OdDbProxyEntity)
            {
                ProcessProxyObject((OdDbProxyEntity)entity, parentTransform);
            }
            else if (entity is OdDbBlockReference)
            {
                // The block's own transform is multiplied on the right of the inherited one, so
                // the innermost transform acts first. An outer insert moved by (10,0,0) around an
                // inner insert moved by (0,5,0) puts the inner origin at (10,5,0).
                var blockReference = (OdDbBlockReference)entity;
                var newParentTransform = ConvertOdGeMatrix(blockReference.blockTransform());
                var blockTableRecord = blockReference.blockTableRecord().safeOpenObject() as OdDbBlockTableRecord;
                if (blockTableRecord != null)
                {
                    // The block's entities are walked recursively with progress off, so nested
                    // blocks of any depth come through this same path.
                    ProcessBlockTableRecord(blockTableRecord, parentTransform * newParentTransform, false);
                }
            }
            else if (entity is OdDbMText)
            {
                ProcessMText((OdDbMText)entity, parentTransform);
            }
            else if (entity is OdDbText)
            {
                ProcessText((OdDbText)entity, parentTransform);
            }
            else if (entity is OdDbImage)
            {
                ProcessImage((OdDbImage)entity);
            }
            else if (entity is OdDbHatch)
            {
                ProcessHatch((OdDbHatch)entity, parentTransform);
            }
            else if (entity is OdDbDimension)
            {
                ProcessDimension((OdDbDimension)entity, parentTransform);
            }
            else if (entity is OdDbMLeader)
            {
                ProcessLeader((OdDbMLeader)entity, parentTransform);
            }
        }

        /// <summary>
        /// Adds a hatch in two ways. The exploded pattern pieces go through ProcessEntity, and the
        /// boundary loops become chains of vertices in the hatch's own 2D plane at z = 0, which are
        /// then transformed. lineIndex runs across all loops, so every chain indexes into the
        /// single hatchVertices list.
        /// </summary>
        private void ProcessHatch(OdDbHatch hatch, Matrix4 parentTransform)
        {
            var lineIndex = 0;

            // Shared by all loops of this hatch, and its indices start at 0 for each hatch.
            var hatchVertices = new List<Vector3>();
            var hatchLoops = new List<List<int>>();

            // This processes the text of a hatch filling, i.e. dot fillings 
            var odRxObjectPtrArray = new OdRxObjectPtrArray();
            // The pieces are processed with the same parent transform as the hatch and go into
            // mLinesSolid before the boundary does.
            hatch.explode(odRxObjectPtrArray);
            for (int i = 0; i < odRxObjectPtrArray.Count; ++i)
            {
                ProcessEntity((OdDbEntity)odRxObjectPtrArray[i], parentTransform);
            }

            for (int i = 0; i < hatch.numLoops(); ++i)
            {
                // The loop type is a bit mask, so any loop with the polyline bit takes this
                // branch, and the rest are read edge by edge.
                if ((hatch.loopTypeAt(i) & (int)HatchLoopType.kPolyline) != 0)
                {
                    var newLine = new List<int>();
                    var vertices = new OdGePoint2dArray();
                    var bulges = new OdGeDoubleArray();
                    hatch.getLoopAt(i, vertices, bulges);
                    for (int k = 0; k < vertices.Count; ++k)
                    {
                        hatchVertices.Add(new Vector3(vertices[k].x, vertices[k].y, 0));
                        newLine.Add(lineIndex++);
                    }

                    // The boundary is closed, so the chain returns to its first vertex.
                    newLine.AddRange(newLine.Take(1));
                    hatchLoops.Add(newLine);
                }
                else
                {
                    var edges = new EdgeArray();
                    hatch.getLoopAt(i, edges);
                    for (int k = 0; k < edges.Count; ++k)
                    {
                        // In edge loops each edge becomes a separate chain, so a loop of four
                        // edges adds four chains rather than one closed one.
                        var newLine = new List<int>();

                        var edge = edges[k];

                        var interval = new OdGeInterval();
                        edge.getInterval(interval);

                        double from, to;
                        interval.getBounds(out from, out to);

                        // A straight edge needs only its two end points; any other edge type is
                        // sampled along its parameter interval.
                        if (edge.type() == OdGe.EntityId.kLineSeg2d)
                        {
                            var fromPoint = edge.evalPoint(from);
                            hatchVertices.Add(new Vector3(fromPoint.x, fromPoint.y, 0));
                            newLine.Add(lineIndex);
                            lineIndex++;

                            var toPoint = edge.evalPoint(to);
                            hatchVertices.Add(new Vector3(toPoint.x, toPoint.y, 0));
                            newLine.Add(lineIndex);
                            lineIndex++;
                        }
                        else
                        {
                            // Add line start point
                            var point = edge.evalPoint(from);
                            hatchVertices.Add(new Vector3(point.x, point.y, 0));
                            newLine.Add(lineIndex++);

                            // Add the middle points
                            for (double j = 0; j < 1; j += 1.0 / 24.0)
                            {
                                var param = from + j * (to - from);
                                // The first step has j = 0, which equals from and fails the strict
                                // test, so it is not duplicated with the start point. Up to 23
                                // interior samples follow, and an edge with from equal to to gets
                                // none.
                                if (param > from && param < to)
                                {
                                    point = edge.evalPoint(param);
                                    hatchVertices.Add(new Vector3(point.x, point.y, 0));
                                    newLine.Add(lineIndex++);
                                }
                            }

                            // Add line end point
                            point = edge.evalPoint(to);
                            hatchVertices.Add(new Vector3(point.x, point.y, 0));
                            newLine.Add(lineIndex++);
                        }

                        hatchLoops.Add(newLine);
                    }
                }
            }

            // When the compound transform cannot be read, the boundary uses only the parent
            // transform.
            var blockTransformMatrix = Matrix4.Identity;
            var transform = new OdGeMatrix3d();
            if (hatch.getCompoundObjectTransform(transform) == OdResult.eOk)
            {
                blockTransformMatrix = ConvertOdGeMatrix(transform);
            }

            var lineMatrix = parentTransform * blockTransformMatrix;
            for (int i = 0; i < hatchVertices.Count; ++i)
            {
                hatchVertices[i] = lineMatrix * hatchVertices[i];
            }

            // The first producer creates the shared solid, and each later one appends its own
            // vertices together with chains indexed from 0 within that list.
            if (mLinesSolid == null)
            {
                mLinesSolid = new FacetedSolid(hatchVertices, null, hatchLoops);
            }
            else
            {
                mLinesSolid.Add(hatchVertices, null, hatchLoops);
            }
        }

        /// <summary>
        /// A multileader adds no geometry of its own. It is exploded into simpler entities, and
        /// each is processed with the leader's parent transform.
        /// </summary>
        private void ProcessLeader(OdDbMLeader leader, Matrix4 parentTransform)
        {
            var odRxObjectPtrArray = new OdRxObjectPtrArray();
            leader.explode(odRxObjectPtrArray);
            for (int i = 0; i < odRxObjectPtrArray.Count; ++i)
            {
                ProcessEntity((OdDbEntity)odRxObjectPtrArray[i], parentTransform);
            }
        }

        /// <summary>
        /// The dimension's graphics are read from the block that dimBlockId points to, using the
        /// inherited transform unchanged and without progress. If that object is not a block table
        /// record, the cast yields null and the dimension adds nothing.
        /// </summary>
        private void ProcessDimension(OdDbDimension dimension, Matrix4 parentTransform)
        {
            var blockTable = OdDbBlockTableRecord.cast(dimension.dimBlockId().openObject());
            if (blockTable != null)
            {
                ProcessBlockTableRecord(blockTable, parentTransform, false);
            }
        }

        /// <summary>
        /// Only raster images are examined, and their frame vertices are written to the console. No
        /// geometry reaches the model, which is why no transform is passed in.
        /// </summary>
        private void ProcessImage(OdDbImage image)
        {
            if (image is OdDbRasterImage)
            {
                var rasterImage = (OdDbRasterImage)image;

                // Extract coordinates from the image boundary
                var point3dArray = new OdGePoint3dArray();
                rasterImage.getVertices(point3dArray);

                for (int i = 0; i < point3dArray.Count; ++i)
                {
                    System.Console.WriteLine("Frame Vertex {0} = {1}", i, point3dArray[i]);
                }
            }
        }

        private void ProcessMText(OdDbMText text, Matrix4 parentTransform)
        {
            // The contents are split on ';' and the second piece is used when there is one. For
            // example, "X;Line1\PLine2" becomes "Line1\nLine2", while "A;B;C" keeps only "B". The
            // text is fitted into the MText's actual width and height.
            var textValues = text.contents().ToString().Split(';');
            var textShape = FontManager.CreateVectorTextSolidWithinBounds((textValues.Length > 1 ? textValues[1] : text.contents().ToString()).Replace(@"\P", "\n"), new Vector2(text.actualWidth(), text.actualHeight()));

            double xOffset, yOffset;
            var matrix = Matrix4.Identity;
            var textBox = textShape.GetBoundingBox(matrix);
            // The box is measured before any transform. With a box 10 wide, left alignment gives
            // xOffset 5 and right alignment gives -5, and centred or other modes give 0.
            switch (text.horizontalMode())
            {
                case TextHorzMode.kTextLeft:
                    xOffset = textBox.Size.X / 2.0;
                    break;
                case TextHorzMode.kTextRight:
                    xOffset = -(textBox.Size.X / 2.0);
                    break;
                default:
                    xOffset = 0.0;
                    break;
            }

            // Vertical alignment works the same way on the box height: bottom shifts up by half,
            // top shifts down by half, and other modes leave 0.
            switch (text.verticalMode())
            {
                case TextVertMode.kTextBottom:
                    yOffset = textBox.Size.Y / 2.0;
                    break;
                case TextVertMode.kTextTop:
                    yOffset = -(textBox.Size.Y / 2.0);
                    break;
                default:
                    yOffset = 0.0;
                    break;
            }

            // The shape is turned about Z by the MText rotation and then moved to its location
            // plus the alignment offset. Unlike the other handlers, no compound object transform
            // is read here.
            var p = text.location();
            matrix.Matrix3 = Matrix3.ZRotation(text.rotation());
            matrix.Translation = new Vector3(p.x + xOffset, p.y + yOffset, p.z);

            var matrixLine = parentTransform * matrix;
            textShape.Transform(matrixLine);

            // Finish by actually creating the entities in our model
            if (mLinesSolid == null)
            {
                // The first text shape becomes the shared solid itself, so later geometry is
                // appended to this object.
                mLinesSolid = textShape;
            }
            else
            {
                mLinesSolid.Add(textShape.Vertices, null, textShape.EdgeSections);
            }
        }

        private void ProcessText(OdDbText text, Matrix4 parentTransform)
        {
            // The text height is used for both scale factors, so glyphs keep their proportions.
            var textShape = FontManager.CreateVectorTextSolidUsingScale(text.textString().ToString(), new Vector2(text.height(), text.height()));

            var textMatrix = Matrix4.Identity;
            var transform = new OdGeMatrix3d();
            // The compound transform acts after the placement, and the parent block transform acts
            // after both, as the multiplication order shows.
            if (text.getCompoundObjectTransform(transform) == OdResult.eOk)
            {
                textMatrix = ConvertOdGeMatrix(transform);
            }

            // The text is drawn from the origin, so it is turned by its rotation and moved to its
            // position.
            var placement = Matrix4.Identity;
            var p = text.position();
            placement.Matrix3 = Matrix3.ZRotation(text.rotation());
            placement.Translation = new Vector3(p.x, p.y, p.z);

            var textTransform = parentTransform * textMatrix * placement;
            textShape.Transform(textTransform);

            if (mLinesSolid == null)
            {
                mLinesSolid = textShape;
            }
            else
            {
                mLinesSolid.Add(textShape.Vertices, null, textShape.EdgeSections);
            }
        }

        /// <summary>
        /// Turns a Teigha 3D matrix into a Matrix4 through a CoordinateSystem built from its three
        /// axes and origin.
        /// </summary>
        private Matrix4 ConvertOdGeMatrix(OdGeMatrix3d matrix)
        {
            // A matrix equal to Teigha's identity short-cuts to Matrix4.Identity without building
            // a coordinate system.
            if (matrix.isEqualTo(OdGeMatrix3d.kIdentity))
            {
                return Matrix4.Identity;
            }

            // The axes keep their lengths, so a block inserted at scale 2 is placed at its insertion
            // point and enlarged twice.
            var axis = matrix.getCsXAxis();
            var xAxis = new Vector3(axis.x, axis.y, axis.z);

            axis = matrix.getCsYAxis();
            var yAxis = new Vector3(axis.x, axis.y, axis.z);

            axis = matrix.getCsZAxis();
            var zAxis = new Vector3(axis.x, axis.y, axis.z);

            var origin = matrix.getCsOrigin();
            var translate = new Vector3(origin.x, origin.y, origin.z);

            // Build the matrix from the coordinate system axes and origin
            return (Matrix4)new CoordinateSystem(xAxis, yAxis, zAxis, translate);
        }

        /// <summary>
        /// Adds a single segment as a two-point chain after moving both ends by the parent and
        /// compound transforms.
        /// </summary>
        private void ProcessLine(OdDbLine line, Matrix4 parentTransform)
        {
            var points = new List<Vector3>();

            var ps = line.startPoint();
            points.Add(new Vector3(ps.x, ps.y, ps.z));

            var pe = line.endPoint();
            points.Add(new Vector3(pe.x, pe.y, pe.z));

            // Chain indices refer to this call's own points list, starting at 0.
            var linePoints = new List<List<int>>();
            linePoints.Add(new List<int> { 0, 1 });

            var blockTransformMatrix = Matrix4.Identity;
            var transform = new OdGeMatrix3d();
            if (line.getCompoundObjectTransform(transform) == OdResult.eOk)
            {
                blockTransformMatrix = ConvertOdGeMatrix(transform);
            }

            var lineMatrix = parentTransform * blockTransformMatrix;
            for (int i = 0; i < points.Count; i++)
            {
                points[i] = lineMatrix * points[i];
            }

            if (mLinesSolid == null)
            {
                mLinesSolid = new FacetedSolid(points, null, linePoints);
            }
            else
            {
                mLinesSolid.Add(points, null, linePoints);
            }
        }

        /// <summary>
        /// Adds a lightweight polyline as one chain through its vertices in order, taken from
        /// vertex positions alone.
        /// </summary>
        private void ProcessPolyLine(OdDbPolyline polyline, Matrix4 parentTransform)
        {
            var vertexCount = (int) polyline.numVerts();
            var points = new List<Vector3>();
            var linePoints = new List<int>();

            for (var i = 0; i < vertexCount; ++i)
            {
                var point = new OdGePoint3d();
                polyline.getPointAt((uint)i, point);
                points.Add(new Vector3(point.x, point.y, point.z));
                linePoints.Add(i);
            }

            // A closed polyline repeats its first vertex at the next index. Three vertices
            // therefore give the indices [0,1,2,3], where point 3 equals point 0.
            if (polyline.isClosed())
            {
                var point = new OdGePoint3d();
                polyline.getPointAt(0, point);
                points.Add(new Vector3(point.x, point.y, point.z));
                linePoints.Add(linePoints.Last() + 1);
            }

            var lines = new List<List<int>>();
            lines.Add(linePoints);

            var blockTransformMatrix = Matrix4.Identity;
            var transform = new OdGeMatrix3d();
            if (polyline.getCompoundObjectTransform(transform) == OdResult.eOk)
            {
                blockTransformMatrix = ConvertOdGeMatrix(transform);
            }
            
            var lineMatrix = parentTransform * blockTransformMatrix;
            for (int i = 0; i < points.Count; i++)
            {
                points[i] = lineMatrix * points[i];
            }

            if (mLinesSolid == null)
            {
                mLinesSolid = new FacetedSolid(points, null, lines);
            }
            else
            {
                mLinesSolid.Add(points, null, lines);
            }
        }

        /// <summary>
        /// Samples the spline at 24 equal parameter steps from its start to its end, giving up to
        /// 25 points. A point is dropped when getPointAtParam does not return eOk.
        /// </summary>
        private void ProcessSpline(OdDbSpline spline, Matrix4 parentTransform)
        {
            var lineIndex = 0;

            double startParam, endParam;
            spline.getStartParam(out startParam);
            spline.getEndParam(out endParam);

            // For parameters 0 to 1 the step is 1/24. Because i is built by repeated addition, the
            // last sample may fall just short of or just past endParam.
            var increment = (endParam - startParam) / 24.0;

            var points = new List<Vector3>();
            var linePoints = new List<int>();

            for (double i = startParam; i <= endParam; i += increment)
            {
                var point = new OdGePoint3d();
                if (spline.getPointAtParam(i, point) == OdResult.eOk)
                {
                    points.Add(new Vector3(point.x, point.y, point.z));
                    linePoints.Add(lineIndex++);
                }
            }

            var lines = new List<List<int>>();
            lines.Add(linePoints);

            var blockTransformMatrix = Matrix4.Identity;
            var transform = new OdGeMatrix3d();
            if (spline.getCompoundObjectTransform(transform) == OdResult.eOk)
            {
                blockTransformMatrix = ConvertOdGeMatrix(transform);
            }

            var lineMatrix = parentTransform * blockTransformMatrix;
            for (int i = 0; i < points.Count; i++)
            {
                points[i] = lineMatrix * points[i];
            }

            if (mLinesSolid == null)
            {
                mLinesSolid = new FacetedSolid(points, null, lines);
            }
            else
            {
                mLinesSolid.Add(points, null, lines);
            }
        }

        /// <summary>
        /// This handles the remaining curves, such as circles, arcs, ellipses and 2D or 3D polylines,
        /// by sampling the parameter from 0 in steps of π/12, up to 2π or to the end of an open
        /// curve. That gives 24 samples per full turn.
        /// </summary>
        private void ProcessCurve(OdDbCurve curve, Matrix4 parentTransform)
        {
            const double fullCircle = 2 * System.Math.PI;
            const double increment = System.Math.PI / 12.0;
            double startAngle = 0;
            double endAngle = fullCircle;

            var lineIndex = 0;

            var points2 = new List<Vector3>();
            var linePoints = new List<int>();

            double startParam;
            if (curve.getStartParam(out startParam) == OdResult.eOk)
            {
                // An open curve, or one whose parameter does not start at 0, gets its exact start
                // point first, because the fixed sampling grid below starts at 0 and keeps only
                // samples strictly inside an open curve's range.
                if (startParam != 0 || !curve.isClosed())
                {
                    // Add line start
                    var pointStart = new OdGePoint3d();
                    curve.getStartPoint(pointStart);
                    points2.Add(new Vector3(pointStart.x, pointStart.y, pointStart.z));
                    linePoints.Add(lineIndex++);
                }
            }

            // For an open curve the sampling window is its own parameter range, which runs past 2π
            // for an arc across 0 degrees or a polyline of eight vertices or more. Closed curves,
            // and a ray, which has no end parameter, keep the window's end at 2π.
            double openEndParam;
            if (!curve.isClosed())
            {
                startAngle = startParam;
                if (curve.getEndParam(out openEndParam) == OdResult.eOk)
                {
                    endAngle = openEndParam;
                }
            }

            // Sampling always starts at parameter 0 and steps by π/12, whatever the window's
            // start. For an open arc from π/2 to π, the exact start point comes first, then the
            // samples strictly inside, from about 7π/12 to 11π/12, then the exact end point.
            for (double i = 0; i < endAngle; i += increment)
            {
                var point = new OdGePoint3d();
                if (curve.getPointAtParam(i, point) == OdResult.eOk)
                {
                    // Open curves keep only samples strictly inside their parameter range.
                    // Closed curves keep every sample that getPointAtParam accepts.
                    if (!curve.isClosed() && i > startAngle && i < endAngle)
                    {
                        points2.Add(new Vector3(point.x, point.y, point.z));
                        linePoints.Add(lineIndex++);
                    }
                    else if (curve.isClosed())
                    {
                        points2.Add(new Vector3(point.x, point.y, point.z));
                        linePoints.Add(lineIndex++);
                    }
                }
            }

            double endParam;
            if (curve.getEndParam(out endParam) == OdResult.eOk)
            {
                // The end point is appended only when the end parameter is not exactly 2π. A
                // circle running from 0 to 2π therefore ends with its last sample below 2π and
                // gets no extra end point.
                if (endParam != fullCircle)
                {
                    // Add line end
                    var pointEnd = new OdGePoint3d();
                    curve.getEndPoint(pointEnd);
                    points2.Add(new Vector3(pointEnd.x, pointEnd.y, pointEnd.z));
                    linePoints.Add(lineIndex++);
                }
            }

            var lines2 = new List<List<int>>();
            lines2.Add(linePoints);

            var blockTransformMatrix = Matrix4.Identity;
            var transform = new OdGeMatrix3d();
            if (curve.getCompoundObjectTransform(transform) == OdResult.eOk)
            {
                blockTransformMatrix = ConvertOdGeMatrix(transform);
            }

            var lineMatrix = parentTransform * blockTransformMatrix;
            for (int i = 0; i < points2.Count; i++)
            {
                points2[i] = lineMatrix * points2[i];
            }

            if (mLinesSolid == null)
            {
                mLinesSolid = new FacetedSolid(points2, null, lines2);
            }
            else
            {
                mLinesSolid.Add(points2, null, lines2);
            }
        }

        /// <summary>
        /// Builds a separate faceted body from a polyface mesh and adds it straight to the model.
        /// Its vertices are left untransformed, and the entity carries the parent and compound
        /// transforms instead. The mesh never touches mLinesSolid.
        /// </summary>
        private void ProcessPolyFaceMesh(OdDbPolyFaceMesh polyFaceMesh, Matrix4 parentTransform)
        {
            var vertices = new List<Vector3>();
            var faces = new List<List<int>>();
            var odDbObjectIterator = polyFaceMesh.vertexIterator();
            odDbObjectIterator.start();
            while (!odDbObjectIterator.done())
            {
                OdDbEntity entity = odDbObjectIterator.entity();
                var polyFaceMeshVertex = entity as OdDbPolyFaceMeshVertex;
                if (polyFaceMeshVertex != null)
                {
                    var point = polyFaceMeshVertex.position();
                    var newVertex = new Vector3(point.x, point.y, point.z);
                    vertices.Add(newVertex);
                }
                else
                {
                    var odDbFaceRecord = entity as OdDbFaceRecord;
                    if (odDbFaceRecord != null)
                    {
                        var indices = new List<int>();

                        // A face record holds up to four 1-based vertex indices. A negative index
                        // marks an invisible edge, so its sign is dropped, and 0 marks an unused
                        // corner and is skipped. For example, (1,2,-3,0) becomes the triangle
                        // [0,1,2].
                        for (var i = 0; i < 4; i++)
                        {
                            var vertexOld = odDbFaceRecord.getVertexAt(i);
                            // Indices refer to positions in the vertices list, which follows the
                            // order in which vertex records appear in the iterator.
                            var vertex = (int)System.Math.Abs(vertexOld) - 1;
                            if (vertexOld != 0)
                            {
                                indices.Add(vertex);
                            }
                        }

                        faces.Add(indices);
                    }
                }

                odDbObjectIterator.step();
            }

            var transformMatrix = Matrix4.Identity;

            // If we were given a transform, set it (needed for block references)
            var objectTransform = new OdGeMatrix3d();
            if (polyFaceMesh.getCompoundObjectTransform(objectTransform) == OdResult.eOk)
            {
                transformMatrix = ConvertOdGeMatrix(objectTransform);
            }
            
            // The faces go in as faces with no edge chains. This is the reverse of the line
            // handlers, which pass edge chains and null faces.
            var brepSolid = new Body(mModel, new FacetedSolid(vertices, faces, null));
            var brepEntity = new Entity(mModel, brepSolid, parentTransform * transformMatrix);
            mModel.AddEntity(brepEntity);
        }

        /// <summary>
        /// Stands in for a proxy entity with an axis-aligned box spanning its geometric extents,
        /// added as its own entity. The proxy is skipped if the extents cannot be read.
        /// </summary>
        private void ProcessProxyObject(OdDbProxyEntity proxyEntity, Matrix4 parentTransform)
        {
            // Get the maximum extents. We use these to form a box for the proxy object
            var extents3d = new OdGeExtents3d();
            if (proxyEntity.getGeomExtents(extents3d) != OdResult.eOk)
            {
                return;
            }

            var maxPoint = extents3d.maxPoint();
            var minPoint = extents3d.minPoint();

            // The proxy is skipped when any extent coordinate lies exactly at plus or minus
            // OpenDWGInfinity.
            if (System.Math.Abs(maxPoint.x) == OpenDWGInfinity ||
                System.Math.Abs(maxPoint.y) == OpenDWGInfinity ||
                System.Math.Abs(maxPoint.z) == OpenDWGInfinity ||
                System.Math.Abs(minPoint.x) == OpenDWGInfinity ||
                System.Math.Abs(minPoint.y) == OpenDWGInfinity ||
                System.Math.Abs(minPoint.z) == OpenDWGInfinity)
            {
                return;
            }

            var maxVector = new Vector3(maxPoint.x, maxPoint.y, maxPoint.z);
            var minVector = new Vector3(minPoint.x, minPoint.y, minPoint.z);
            // The box is built in extents coordinates, and placement comes only from the entity
            // matrix of the parent and compound transforms.
            var brepSolid = new BrepSolid(Lump.CreateFromBox(new TALLENEX.Shared.Geometry.Box(minVector, maxVector)));

            var entityMatrix = Matrix4.Identity;
            var transform = new OdGeMatrix3d();
            if (proxyEntity.getCompoundObjectTransform(transform) == OdResult.eOk)
            {
                entityMatrix = ConvertOdGeMatrix(transform);
            }

            var brepBody = new Body(mModel, brepSolid, false, 0);
            var brepEntity = new Entity(mModel, brepBody, parentTransform * entityMatrix);
            mModel.AddEntity(brepEntity);
        }
    }
}
