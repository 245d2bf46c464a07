/*
 * Reads an iModel file into a new StruWalkerModel, turning each element's business data into
 * entity attributes and its geometry into solid bodies. LoadModel first maps the properties of
 * each non-metadata class to attribute definitions. It then walks the elements, gathering one
 * element's attribute values before converting its geometry. Converted geometry collects in two
 * shared builders, a boundary-representation solid and a faceted solid, each with its own
 * placement. The EndBuild methods turn a builder into an entity carrying the current element's
 * attributes and colour, then reset it. Analytic solids are swept or revolved profiles, while
 * meshes, curves, swept curves, skewed cones and B-spline surfaces are tessellated into faceted
 * geometry.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Dynamic;
using Bentley.IModel.Core;
using Bentley.GeometryNET;
using Bentley.GeometryNET.Common;
using Bentley.IModel.Core.BusinessData;
using Bentley.ECObjects.Instance;

using Inst = Bentley.ECObjects.Instance;

using TALLENEX.Shared.Graphics3D;
using TALLENEX.Shared.StruCad;
using TALLENEX.Shared.Geometry;
using TALLENEX.Shared.Geometry.SolidModel;
using SolidModel = TALLENEX.Shared.Geometry.SolidModel;
using System.Drawing;
using TALLENEX.Shared.Utility;

using TALLENEX.Applications.StruWalker.DataModel;
using Comm = TALLENEX.Shared.StruCad.StruCadSystemStrings;

namespace TALLENEX.Applications.StruWalker.Controls
{
	/// <summary>
	/// Holds all conversion state in instance fields. LoadModel resets the counters and the class
	/// map at its start, and the per-element fields are overwritten for each element, so the
	/// methods below depend on LoadModel's call order.
	/// </summary>
	internal class IModelImport : TALLENEX.Applications.StruWalker.Controls.BaseImport
	{
		/// <summary>
		/// Static, so it applies to every instance; when false, LoadModel throws before it opens
		/// any file.
		/// </summary>
		public static bool msEnabled = true;

		public IModelImport(bool importToExistingDocument) : base(importToExistingDocument) { }
		public IModelImport(bool importToExistingDocument, bool useAlternateImportHandling) : base(importToExistingDocument, useAlternateImportHandling) { }

		/// <summary>
		/// Opens the file named by mFileName, builds a new model from it and returns mModel. If
		/// IModel.Open returns null, nothing is read and the method returns whatever mModel already
		/// holds. The class map must be complete before any element is processed, because
		/// GatherElementAttributes only reads classes that have an entry in it.
		/// </summary>
		protected override StruWalkerModel LoadModel()
		{
			mModelElementStats.Clear();
			mNumEmptyGroups = 0;
			mTotalElements = 0;

			if (!msEnabled)
				throw new Exception("iModel import is not currently supported");

			// A null result skips the whole read; the finally block that closes the model only
			// runs when a model was opened.
			IModel iModel = IModel.Open(mFileName);
			if (iModel != null)
			{
				try
				{
					// Each load starts from an empty model marked as coming from an iModel, so
					// entities from an earlier load are not carried over.
					mModel = new StruWalkerModel(StruWalkerModel.ModelSource.IModel);
					mModel.Name = System.IO.Path.GetFileNameWithoutExtension(mFileName);
					// Gives the model a fresh GUID only when it has no identifier yet.
					if (String.IsNullOrEmpty(mModel.Identifier))
						mModel.Identifier = Guid.NewGuid().ToString();

					// Rebuilt on every load. Dictionary.Add throws if the file reports two classes
					// with the same name.
					mClassPropertyMap.Clear();
					foreach(Bentley.IModel.Core.MetaData.Class iModelClass in iModel.Classes)
					{
						// Classes judged to be metadata get no map entry, so their properties
						// never become attributes.
						if(!ClassIsIModelMetaData(iModelClass.Name))
						{
							mClassPropertyMap.Add(iModelClass.Name, new List<PropertyMemberBinder>());
							foreach(Bentley.IModel.Core.MetaData.Property iModelProperty in iModelClass.Properties)
							{
								// Properties that share a name share one attribute definition
								// across all classes. The data type comes from the first class
								// that registers the name, which is why GatherElementAttributes
								// later converts some doubles to strings.
								string propertyName = iModelPropertyNameToStruWalkerPropertyName(iModelProperty.Name);
								AttributeDefinition definition = mModel.GetAttributeDefinition(propertyName);
								if (definition == null)
									definition = mModel.AddAttributeDefinition(propertyName, iModelProperty.CLRType);
								mClassPropertyMap[iModelClass.Name].Add(new PropertyMemberBinder(propertyName, definition));
							}
						}
					}


					// Count() enumerates the elements once before the loop below enumerates them
					// again, and gives the divisor for the progress percentage.
					mTotalElements = iModel.Elements.Count();
					double elementCount = 0;
					foreach(IModelElement iModelElement in iModel.Elements)
					{
						// ProcessElement can leave pending geometry in either builder (surface
						// patches, meshes, curves). The two calls that follow flush it into
						// entities that still carry this element's attributes and colour, before
						// the next element overwrites them.
						ProcessElement(iModelElement);
						EndBuildBrepEntity();
						EndBuildFacetedEntity();

						// Update Progress
						mBackgroundWorker.ReportProgress((int)(elementCount / mTotalElements * 100), Comm.ReadingIModelFileCaption);
						// The percentage is reported before the count is incremented. For 4
						// elements the reports are 0, 25, 50 and 75. elementCount is a double, so
						// the division is not truncated to an integer.
						elementCount++;
					}

					// Clears the per-element state once all elements are done, so no attributes or
					// element linger into later use of the instance.
					mElementAttributes.Clear();
					mCurrentElement = null;
				}
				finally
				{
					// The model is closed whether or not reading its classes and elements threw.
					iModel.Close();
				}
			}

			foreach(KeyValuePair<Type, int> kvp in mModelElementStats)
			{
				Type t = kvp.Key;
				int count = kvp.Value;
			}

			return mModel;
		}
		/// <summary>
		/// The order matters: entities built while the geometry is processed copy
		/// mElementAttributes and read mCurrentElement's colour. Both must describe this element
		/// before ProcessGeometry runs.
		/// </summary>
		private void ProcessElement(IModelElement element)
		{
			mCurrentElement = element;
			GatherElementAttributes(element);
			ProcessGeometry(element.Geometry);
		}
		/// <summary>
		/// Turns the pending brep solid into an entity only if it passes ValidateSolid. The builder
		/// and its placement are reset either way, so a failed solid is dropped rather than merged
		/// into the next one. Returns null when no entity was made.
		/// </summary>
		private Entity EndBuildBrepEntity()
		{
			Entity newEntity = null;
			if(mBuildBrepSolid != null && ValidateSolid(mBuildBrepSolid))
			{
				Body body = new Body(mModel, mBuildBrepSolid, true, 0);
				newEntity = CreateEntityWithAttributes(body, mBrepPlacement);
				Color entityColor = GetDisplayColor();
				newEntity.SetInitialColor(entityColor);
				newEntity.DisplayColor = entityColor;
				// The colour's alpha becomes the face transparency, while edges are always given
				// 255.
				newEntity.Transparency = entityColor.A;
				newEntity.EdgeTransparency = (Byte)255;
				mModel.AddEntity(newEntity);
			}

			mBuildBrepSolid = null;
			mBrepPlacement = Matrix4.Identity;

			return newEntity;
		}
		/// <summary>
		/// Same as the brep version for the faceted builder. The faceted placement is reset to
		/// identity even when nothing was pending.
		/// </summary>
		private Entity EndBuildFacetedEntity()
		{
			Entity newEntity = null;
			if(mBuildFacetedSolid != null)
			{
				if (ValidateSolid(mBuildFacetedSolid))
				{
					Body body = new Body(mModel, mBuildFacetedSolid);
					newEntity = CreateEntityWithAttributes(body, mFacetedPlacement);
					Color entityColor = GetDisplayColor();
					newEntity.SetInitialColor(entityColor);
					newEntity.DisplayColor = entityColor;
					newEntity.Transparency = entityColor.A;
					newEntity.EdgeTransparency = (Byte)255;
					mModel.AddEntity(newEntity);
				}

				mBuildFacetedSolid = null;
			}
			mFacetedPlacement = Matrix4.Identity;

			return newEntity;
		}
		/// <summary>
		/// Creates the brep builder on first use. Later faces are appended to the same solid until
		/// EndBuildBrepEntity flushes it.
		/// </summary>
		private void AddToBrepSolid(SolidModel.Face face)
		{
			if(mBuildBrepSolid == null)
				mBuildBrepSolid = new SolidModel.BrepSolid();
			mBuildBrepSolid.AddFace(face);
		}
		/// <summary>
		/// The first call creates the faceted solid from these lists. Later calls append to it, so
		/// all faceted geometry of one element becomes one body unless a flush comes in between.
		/// </summary>
		private void AddToFacetedSolid(List<TALLENEX.Shared.Geometry.Vector3> vertices, List<List<int>> faces, List<List<int>> edges)
		{
			if (mBuildFacetedSolid == null)
				mBuildFacetedSolid = new SolidModel.FacetedSolid(vertices, faces, edges);
			else
				mBuildFacetedSolid.Add(vertices, faces, edges);
		}
		/// <summary>
		/// Overload for geometry that has faces but no separate edge sections.
		/// </summary>
		private void AddToFacetedSolid(List<TALLENEX.Shared.Geometry.Vector3> vertices, List<List<int>> faces)
		{
			if (mBuildFacetedSolid == null)
				mBuildFacetedSolid = new SolidModel.FacetedSolid(vertices, faces);
			else
				mBuildFacetedSolid.Add(vertices, faces);
		}

		/// <summary>
		/// Returns true as soon as one business-data object of the element has exactly this class
		/// name. An element with no objects gives false.
		/// </summary>
		private bool ElementContainsClass(IModelElement element, String className)
		{
			bool contains = false;
			foreach(Dynamics businessData in element.Objects)
			{
				if (businessData.Class.Name == className)
				{
					contains = true;
					break;
				}
			}
			return contains;
		}
		/// <summary>
		/// Rebuilds mElementAttributes for one element. For each business-data object of a mapped
		/// non-metadata class, each bound property is read unless the instance holds it as null.
		/// The first value found for a definition wins, so later objects that carry the same
		/// property are ignored.
		/// </summary>
		private void GatherElementAttributes(IModelElement element)
		{
			mElementAttributes.Clear();
			foreach(Dynamics businessData in element.Objects)
			{
				if(!ClassIsIModelMetaData(businessData.Class.Name))
				{
					if(mClassPropertyMap.ContainsKey(businessData.Class.Name))
					{
						foreach (PropertyMemberBinder binder in mClassPropertyMap[businessData.Class.Name])
						{
							if (!ClassIsIModelMetaData(businessData.Class.Name))
							{
								object value = null;
								// The null test reads the instance under the original iModel
								// property name, so the "i"-prefixed names are mapped back first.
								if(!businessData.ECInstance[StruWalkerPropertyNameToiModelPropertyName(binder.Name)].IsNull)
								{
									if (businessData.TryGetMember(binder, out value))
									{
										if (!mElementAttributes.ContainsKey(binder.Definition))
										{
											// Covers a definition created as string by one class
											// while another class supplies a double. For example,
											// 2.5 is stored as its ToString() text, which follows
											// the current culture's formatting.
											if (value.GetType() == typeof(double) && binder.Definition.DataType == typeof(string))
											{
												mElementAttributes.Add(binder.Definition, value.ToString());
											}
											else
											{
												mElementAttributes.Add(binder.Definition, value);
											}
										}
									}
								}
							}
						}
					}
				}
			}
		}
		/// <summary>
		/// Succeeds when any class has a property of this name with a gathered value. property is
		/// then that value cast with as, so it is null when the stored value is not a string.
		/// </summary>
		private bool DebugTryGetPropertyStringAnyClass(string propertyName, out string property)
		{
			bool retVal = false;
			property = "";

			object propertyObj;
			if(DebugTryGetPropertyAnyClass(propertyName, "", out propertyObj))
			{
				property = propertyObj as String;
				retVal = true;
			}

			return retVal;
		}
		/// <summary>
		/// Searches the binders of every class in dictionary order and returns the first gathered
		/// value whose binder has this name; otherwise it hands back defaultValue and false.
		/// </summary>
		private bool DebugTryGetPropertyAnyClass(string propertyName, object defaultValue, out object property)
		{
			foreach(KeyValuePair<string, List<PropertyMemberBinder>> kvp in mClassPropertyMap)
			{
				foreach(PropertyMemberBinder binder in kvp.Value)
				{
					if(binder.Name == propertyName)
					{
						if(mElementAttributes.TryGetValue(binder.Definition, out property))
						{
							return true;
						}
					}
				}
			}

			property = defaultValue;
			return false;
		}

		/// <summary>
		/// Renames the three iModel properties Model, FileAttachments and LinkAttachments by adding
		/// an "i" prefix; every other name passes through unchanged.
		/// StruWalkerPropertyNameToiModelPropertyName below is its exact inverse.
		/// </summary>
		private string iModelPropertyNameToStruWalkerPropertyName(string propertyName)
		{
			string name;
			if (propertyName == "Model")
				name = "iModel";
			else if (propertyName == "FileAttachments")
				name = "iFileAttachments";
			else if (propertyName == "LinkAttachments")
				name = "iLinkAttachments";
			else
				name = propertyName;
			return name;
		}
		private string StruWalkerPropertyNameToiModelPropertyName(string propertyName)
		{
			string name;
			if (propertyName == "iModel")
				name = "Model";
			else if (propertyName == "iFileAttachments")
				name = "FileAttachments";
			else if (propertyName == "iLinkAttachments")
				name = "LinkAttachments";
			else
				name = propertyName;
			return name;
		}

		/// <summary>
		/// The test is case-sensitive. Any class whose name contains "Element" anywhere counts as
		/// metadata, as do the two exact names "DesignModel" and "MstnACS".
		/// </summary>
		private Boolean ClassIsIModelMetaData(string className)
		{
			return (className.Contains("Element") || className == "DesignModel" || className == "MstnACS");
		}

		/// <summary>
		/// Wraps the body in an entity at the given placement and copies every attribute gathered
		/// for the current element onto it.
		/// </summary>
		private Entity CreateEntityWithAttributes(Body body, Matrix4 matrix)
		{
			Entity newEntity = new Entity(mModel, body, matrix);
			foreach(KeyValuePair<AttributeDefinition, object> kvp in mElementAttributes)
			{
				newEntity.Attributes.Add(kvp.Key, kvp.Value);
			}
			return newEntity;
		}

		/// <summary>
		/// Groups are handled first: ProcessGeometryIsGroup recurses into their members, and the
		/// group itself is neither counted nor converted. Other geometry is counted by runtime type
		/// and sent to the first handler whose type test matches. A null value is ignored.
		/// </summary>
		private void ProcessGeometry(IGeometry geometry)
		{
			if (geometry != null && !ProcessGeometryIsGroup(geometry))
			{
				Type geometryType = geometry.GetType();
				if (mModelElementStats.ContainsKey(geometryType))
					mModelElementStats[geometryType]++;
				else
					mModelElementStats[geometryType] = 1;

				if (geometry is IndexedMesh)
					ProcessIndexedMesh(geometry as IndexedMesh);
				else if (geometry is SurfacePatch)
					ProcessSurfacePatch(geometry as SurfacePatch);
				else if (geometry is Block)
					ProcessBlock(geometry as Block);
				else if (geometry is CircularCylinder)
					ProcessCircularCylinder(geometry as CircularCylinder);
				else if (geometry is CircularCone)
					ProcessCircularCone(geometry as CircularCone);
				else if (geometry is SkewedCone)
					ProcessSkewedCone(geometry as SkewedCone);
				else if (geometry is SurfaceBySweptCurve)
					ProcessSurfaceBySweptCurve(geometry as SurfaceBySweptCurve);
				else if (geometry is ShelledSolid)
					ProcessShelledSolid(geometry as ShelledSolid);
				else if (geometry is SolidByRuledSweep)
					ProcessSolidByRuledSweep(geometry as SolidByRuledSweep);
				else if (geometry is SolidBySweptSurface)
					ProcessSolidBySweptSurface(geometry as SolidBySweptSurface);
				else if (geometry is Sphere)
					ProcessSphere(geometry as Sphere);
				else if (geometry is TorusPipe)
					ProcessTorusPipe(geometry as TorusPipe);
				else if (geometry is BsplineSurface)
					ProcessBsplineSurface(geometry as BsplineSurface);
				else if (geometry is ICurve)
					ProcessCurve(geometry as ICurve);
				else
					NotImplemented("ProcessGeometry: " + geometry.GetType().ToString() + " (and unknown)");
			}
		}
		/// <summary>
		/// For the five recognised aggregate kinds, recurses into every member and returns true. An
		/// aggregate of any other kind returns false, so ProcessGeometry goes on to try the
		/// concrete types on it. Non-aggregates also return false.
		/// </summary>
		private bool ProcessGeometryIsGroup(IGeometry geometry)
		{
			bool isGroup = false;
			int memberCount = 0;
			if (geometry is IAggregate)
			{
				if (geometry is IGroup)
				{
					isGroup = true;
					foreach (IGeometry member in (geometry as IGroup).Members())
					{
						memberCount++;
						ProcessGeometry(member);
					}
				}
				else if (geometry is ICurveGroup)
				{
					isGroup = true;
					foreach (ICurve curve in (geometry as ICurveGroup).Curves())
					{
						memberCount++;
						ProcessGeometry(curve);
					}
				}
				else if (geometry is IPointGroup)
				{
					isGroup = true;
					foreach (IPoint point in (geometry as IPointGroup).Members())
					{
						memberCount++;
						ProcessGeometry(point);
					}
				}
				else if (geometry is ISolidGroup)
				{
					isGroup = true;
					foreach (ISolid solid in (geometry as ISolidGroup).Solids())
					{
						memberCount++;
						ProcessGeometry(solid);
					}
				}
				else if (geometry is ISurfaceGroup)
				{
					isGroup = true;
					foreach (ISurface surface in (geometry as ISurfaceGroup).Surfaces())
					{
						memberCount++;
						ProcessGeometry(surface);
					}
				}
				else
				{
					NotImplemented("HandleGeometryIsGroup: Aggregate of type " + geometry.GetType().ToString());
				}
			}

			// A recognised group with no members is only counted here; it produces no geometry.
			if (isGroup && memberCount == 0)
				mNumEmptyGroups++;

			return isGroup;
		}

		/// <summary>
		/// Set by AsynchronousReadIModel and read by LoadModel.
		/// </summary>
		String mFileName;
		#region Create iModel Elements

		StruWalkerModel mModel;
		/// <summary>
		/// The element being converted. GetDisplayColor reads its colour, so it must be set before
		/// any entity is built.
		/// </summary>
		IModelElement mCurrentElement;
		/// <summary>
		/// Attribute values of the current element, keyed by definition. Cleared and refilled by
		/// GatherElementAttributes for each element.
		/// </summary>
		AttributeCollection mElementAttributes = new AttributeCollection();
		/// <summary>
		/// Class name mapped to one binder per property, built once per load in LoadModel.
		/// </summary>
		Dictionary<string, List<PropertyMemberBinder>> mClassPropertyMap = new Dictionary<string, List<PropertyMemberBinder>>();
		/// <summary>
		/// Number of converted leaf geometries for each runtime type. Group containers are not
		/// counted.
		/// </summary>
		Dictionary<Type, int> mModelElementStats = new Dictionary<Type, int>();

		/// <summary>
		/// Wall thickness for profiles that must stay open. It is capped at half the radius or the
		/// smaller side, so a radius of 0.000004 gives 0.000002.
		/// </summary>
		double mUncappedSolidThickness = 0.00001;
		/// <summary>
		/// Number of segments or samples used for tessellation: 24 per circle in a skewed cone, 24
		/// samples per arc, spline or rail, and the base grid size of a B-spline surface.
		/// </summary>
		int mNumSubDivisionsInApproximatedShapes = 24;

		/// <summary>
		/// Pending faceted body for the current element; null when nothing is pending.
		/// </summary>
		SolidModel.FacetedSolid mBuildFacetedSolid;
		SolidModel.BrepSolid mBuildBrepSolid;
		/// <summary>
		/// Placement applied when the pending brep solid becomes an entity. The analytic solid
		/// handlers set it just before sweeping.
		/// </summary>
		Matrix4 mBrepPlacement = Matrix4.Identity;
		Matrix4 mFacetedPlacement = Matrix4.Identity;

		int mTotalElements = 0;
		/// <summary>
		/// Counts recognised groups that had no members.
		/// </summary>
		int mNumEmptyGroups = 0;

		#endregion

		#region Validation
		/// <summary>
		/// Receives a description of geometry that is not converted. Callers carry on after it
		/// returns, so such geometry simply yields nothing.
		/// </summary>
		private void NotImplemented(String message)
		{
		}
		/// <summary>
		/// Receives the reason a solid failed validation; the validator's return value is what
		/// decides whether an entity is built.
		/// </summary>
		private void ValidationFailed(String message)
		{
		}
		/// <summary>
		/// A brep solid is invalid if it is null, if any face has no loops, or if it has neither
		/// faces nor edges. Checking continues after the first failure, so each face without loops
		/// is reported.
		/// </summary>
		private Boolean ValidateSolid(SolidModel.BrepSolid solid)
		{
			Boolean isValid = true;

			if(solid == null)
			{
				isValid = false;
				ValidationFailed("iModelImport - Null brep solid");
			}
			else
			{
				int countFaces = 0;
				int countEdges = 0;
				foreach(SolidModel.Face face in solid.FaceList)
				{
					countFaces++;
					if(face.LoopList.Count == 0)
					{
						isValid = false;
						ValidationFailed("iModelImport - Brep solid face contains no loops");
					}
				}
				foreach(SolidModel.Edge edge in solid.EdgeList)
				{
					countEdges++;
				}

				if (countFaces == 0 && countEdges == 0)
				{
					isValid = false;
					ValidationFailed("iModelImport - Brep solid has no faces or edges");
				}
			}

			return isValid;
		}
		/// <summary>
		/// A faceted solid is invalid when it has neither faces nor edge sections, or when it has
		/// no vertices.
		/// </summary>
		private Boolean ValidateSolid(SolidModel.FacetedSolid solid)
		{
			Boolean isValid = true;

			if(solid == null)
			{
				isValid = false;
				ValidationFailed("iModelImport - Null faceted solid");
			}
			else
			{
				if(solid.Faces.Count == 0 && solid.EdgeSections.Count == 0)
				{
					isValid = false;
					ValidationFailed("iModelImport - Facted solid contains no faces or edges");
				}
				if(solid.Vertices.Count == 0)
				{
					isValid = false;
					ValidationFailed("iModelImport - Facted solid contains no verts");
				}
			}

			return isValid;
		}
		#endregion


		/// <summary>
		/// Uses the current element's colour unless that colour is exactly Color.Black, which is
		/// shown as white instead. Red stays red, black becomes white. mCurrentElement must not be
		/// null.
		/// </summary>
		Color GetDisplayColor()
		{
			Color displayColor = Color.White;
			Color gColor = mCurrentElement.Color;
			if(mCurrentElement.Color != Color.Black)
			{
				displayColor =  mCurrentElement.Color;
			}


			return displayColor;
		}
		/// <summary>
		/// Converts an indexed mesh into faceted geometry. Coordinate indices are one-based; a
		/// negative index marks the edge that follows as invisible, and 0 ends a polygon. Each
		/// polygon is kept whole as an edge section. The faces are the runs of vertices split at
		/// invisible edges, and runs shorter than two vertices are dropped.
		/// </summary>
		private void ProcessIndexedMesh(IndexedMesh iModelGeometry)
		{
			Color color = GetDisplayColor();

			IEnumerable<DVector3d> colors = iModelGeometry.Colors();
			if(colors != null && colors.Count() > 0)
			{
				DVector3d itemColor = colors.First();
				Color.FromArgb(255, (int)(itemColor.X * 255), (int)(itemColor.Y * 255), (int)(itemColor.Z * 255));
			}

			List<Vector3> verts = new List<Vector3>();
			foreach(Bentley.GeometryNET.DPoint3d p in iModelGeometry.Coords())
				verts.Add(iModelPointToVector(p));

			List<List<int>> faces = new List<List<int>>();
			List<List<int>> edges = new List<List<int>>();

			List<int> line = new List<int>();
			List<int> poly = new List<int>();

			bool lastItemWasEnd = false;
			foreach(int index in iModelGeometry.CoordIndexs())
			{
				// For example, the indices 1, 2, 3, 0 give the edge section [0,1,2] and the face
				// [0,1,2,0], because the end marker closes the run back to the polygon's first
				// vertex.
				bool bIsEnd = index == 0;
				bool bWasInvisible = index < 0;

				if(bIsEnd)
				{
					edges.Add(poly);
					// Two end markers in a row would give an empty polygon; this check keeps
					// poly[0] from being read from it.
					if(!lastItemWasEnd)
					{
						line.Add(poly[0]);
					}
					poly = new List<int>();
				}
				else
				{
					// Turns the one-based signed index into a zero-based vertex index, so both 3
					// and -3 become 2.
					int adjustedIndex = Math.Abs(index) - 1;
					poly.Add(adjustedIndex);
					line.Add(adjustedIndex);
				}

				if(bWasInvisible || bIsEnd)
				{
					if (line.Count > 1)
						faces.Add(line);
					line = new List<int>();
				}

				lastItemWasEnd = bIsEnd;
			}

			AddToFacetedSolid(verts, faces, edges);
		}
		/// <summary>
		/// Builds one planar brep face from the exterior loop and any hole loops, using only the
		/// sampled vertices of each curve. The face is only added to the brep builder, not flushed,
		/// so all patches of one element merge into one solid.
		/// </summary>
		private void ProcessSurfacePatch(SurfacePatch iModelGeometry)
		{
			ICurveChain extLoop = iModelGeometry.GetExteriorLoop();
			IEnumerable<ICurveChain> holeLoops = iModelGeometry.HoleLoops();

			IEnumerable<IPrimitiveCurve> primativeCurves = extLoop.Curves();

			List<SolidModel.Loop> loops = new List<SolidModel.Loop>();

			// Add Ext Loops
			List<TALLENEX.Shared.Geometry.Vector3> verts = iModelCurveToVertexList(extLoop);
			// An exterior curve that samples to no vertices adds no exterior loop; the face is
			// still created from whatever holes remain.
			if (verts.Count != 0)
			{
				SolidModel.Loop loop;
				SolidModel.Construct.MakeLineLoop(verts, SolidModel.Coedge.Direction.Forward, out loop);
				if (loop != null)
					loops.Add(loop);
			}

			// Add Hole Loops
			foreach(ICurveChain curveChain in holeLoops)
			{
				List<TALLENEX.Shared.Geometry.Vector3> holeLoopVerts = iModelCurveToVertexList(curveChain);
				if(holeLoopVerts.Count != 0)
				{
					SolidModel.Loop loop;
					// Holes use the reversed coedge direction, opposite to the forward exterior
					// loop.
					SolidModel.Construct.MakeLineLoop(holeLoopVerts, SolidModel.Coedge.Direction.Reversed, out loop);
					if(loop != null)
						loops.Add(loop);
				}
			}

			// Make face and pass it back
			SolidModel.Face face = new SolidModel.Face(new SolidModel.Plane(verts.FirstOrDefault(), Functions.CalculateNormal(verts)), loops.ToArray());

			AddToBrepSolid(face);
		}
		/// <summary>
		/// Builds a cylinder as a profile in the local XY plane swept along +Z by its length, with
		/// the iModel placement kept as the entity matrix. A capped cylinder uses a solid disc. An
		/// uncapped one uses a thin ring, so only the wall becomes a solid.
		/// </summary>
		private void ProcessCircularCylinder(CircularCylinder iModelGeometry)
		{
			IPlacement iModelPlacement;
			double length, radius;
			Boolean capped;
			iModelGeometry.GetCircularCylinder(out iModelPlacement, out length, out radius, out capped);

			Vector3 centre = new Vector3(0, 0, 0);
			Vector3 normal = new Vector3(0, 0, 1);

			SolidModel.Face face = null;
			if (capped)
				SolidModel.Construct.MakeCircleFace(radius, centre, normal, out face);
			else
			{
				// For example, a radius of 0.5 gives min(0.00001, 0.25) = 0.00001.
				double thickness = Math.Min(mUncappedSolidThickness, radius * 0.5);
				SolidModel.Construct.MakeCircleHollowFace(radius, thickness, out face);
			}

			if (face != null)
			{
				// Flushes any brep faces already pending, such as surface patches, so they do not
				// take on this cylinder's placement. The flush after the sweep makes the cylinder
				// its own entity.
				EndBuildBrepEntity();
				mBrepPlacement = iModelPlacementToMatrix(iModelPlacement);
				SolidModel.Sweep.SweepFace(face, normal * length, out mBuildBrepSolid);
				EndBuildBrepEntity();
			}
		}
		/// <summary>
		/// Builds a cone like the cylinder, but the swept profile is scaled at the far end by
		/// topRadius/baseRadius. A base of 2 and a top of 1 give a scale of 0.5. A zero base radius
		/// makes the division infinite, or NaN when both radii are zero.
		/// </summary>
		private void ProcessCircularCone(CircularCone iModelGeometry)
		{
			IPlacement iModelPlacement;
			double length, baseRadius, topRadius;
			Boolean capped;
			iModelGeometry.GetCircularCone(out iModelPlacement, out length, out baseRadius, out topRadius, out capped);

			Vector3 centre = new Vector3(0, 0, 0);
			Vector3 normal = new Vector3(0, 0, 1);

			SolidModel.Face face = null;
			if (capped)
				SolidModel.Construct.MakeCircleFace(baseRadius, out face);
			else
			{
				// The wall is capped by half of the smaller radius, so a cone that narrows to a
				// small top keeps a valid ring at both ends.
				double thickness = Math.Min(mUncappedSolidThickness, Math.Min(baseRadius, topRadius) * 0.5);
				SolidModel.Construct.MakeCircleHollowFace(baseRadius, thickness, out face);
			}

			if (face != null)
			{
				EndBuildBrepEntity();
				mBrepPlacement = iModelPlacementToMatrix(iModelPlacement);
				double scale = topRadius / baseRadius;
				Vector3 v = normal * length;
				SolidModel.Sweep.SweepFaceScaledEnd(face, normal * length, scale, out mBuildBrepSolid);
				EndBuildBrepEntity();
			}
		}
		/// <summary>
		/// Tessellates a skewed cone into faceted geometry with 24 segments per circle. The start
		/// circle lies in the placement's XY plane. The end circle has the same rotation, with its
		/// centre moved to the endpoint as given. Vertex 0 is the start centre and vertices 1 to 48
		/// are the start ring. Vertex 49 is the end centre and vertices 50 to 97 are the end ring,
		/// with two vertices per segment.
		/// </summary>
		private void ProcessSkewedCone(SkewedCone iModelGeometry)
		{
			IPlacement placement;
			double startRadius;
			double endRadius;
			DPoint3d endpoint;
			Boolean capped;
			iModelGeometry.GetSkewedCone(out placement, out endpoint, out startRadius, out endRadius, out capped);

			Matrix4 matrix = iModelPlacementToMatrix(placement);
			Vector3 center = iModelPointToVector(endpoint);
			Matrix4 matrix2 = matrix;
			// Only the translation changes, so the end circle stays parallel to the start circle.
			matrix2.Translation = center;

			int index = 0;
			List<List<int>> edgeSections = new List<List<int>>();
			List<int> section = new List<int>();
			List<TALLENEX.Shared.Geometry.Vector3> verts = new List<TALLENEX.Shared.Geometry.Vector3>();
			List<int> fins = new List<int>();
			List<List<int>> faces = new List<List<int>>();

			double angle = 0;
			// With 24 subdivisions each step is 2π/24, which is 15 degrees.
			double deltaAngle = Math.PI * 2.0 / mNumSubDivisionsInApproximatedShapes;

			// Start
			Vector3 startCenter = Vector3.Zero;
			verts.Add(matrix * startCenter);
			int startCenterIndex = index++;

			for (int i = 0; i < mNumSubDivisionsInApproximatedShapes; i++)
			{
				Vector3 startV1 = new Vector3(Math.Cos(angle) * startRadius, Math.Sin(angle) * startRadius, 0);
				Vector3 startV2 = new Vector3(Math.Cos(angle + deltaAngle) * startRadius, Math.Sin(angle + deltaAngle) * startRadius, 0);

				// The start ring stores each segment's points in the order V2 then V1, while the
				// end ring uses V1 then V2. The triangle fans of the two caps are therefore wound
				// in opposite directions.
				verts.Add(matrix * startV2);
				verts.Add(matrix * startV1);

				section.Add(index);
				section.Add(index + 1);
				// Only a capped cone gets the triangle fans to the centres. Without caps, index
				// still advances by two so the vertex numbering stays the same.
				if(capped)
				{
					fins = new List<int>();
					fins.Add(startCenterIndex);
					fins.Add(index++);
					fins.Add(index++);
					faces.Add(fins);
				}
				else
				{
					index += 2;
				}

				angle += deltaAngle;
			}
			edgeSections.Add(section);
			section = new List<int>();

			// End
			angle = 0;
			verts.Add(matrix2 * startCenter);
			int endCenterIndex = index++;
			for(int i = 0; i < mNumSubDivisionsInApproximatedShapes; i++)
			{
				Vector3 endV1 = new Vector3(Math.Cos(angle) * endRadius, Math.Sin(angle) * endRadius, 0);
				Vector3 endV2 = new Vector3(Math.Cos(angle + deltaAngle) * endRadius, Math.Sin(angle + deltaAngle) * endRadius, 0);

				verts.Add(matrix2 * endV1);
				verts.Add(matrix2 * endV2);

				section.Add(index);
				section.Add(index + 1);
				if (capped)
				{
					fins = new List<int>();
					fins.Add(endCenterIndex);
					fins.Add(index++);
					fins.Add(index++);
					faces.Add(fins);
				}
				else
				{
					index += 2;
				}

				angle += deltaAngle;
			}
			edgeSections.Add(section);

			// The side faces pair the two vertices of each start segment with those of the
			// matching end segment. Segment k uses start vertices 1+2k and 2+2k and end vertices
			// 50+2k and 51+2k.
			int startV1Index = startCenterIndex + 1;
			int endV1Index = endCenterIndex + 1;
			for(int i = 0; i < mNumSubDivisionsInApproximatedShapes * 2; i+=2)
			{
				fins = new List<int>();
				fins.Add(startV1Index + i);
				fins.Add(startV1Index + i + 1);
				fins.Add(endV1Index + i);
				fins.Add(endV1Index + i);
				fins.Add(endV1Index + i + 1);
				fins.Add(startV1Index + i);
				faces.Add(fins);
			}

			// Uses the overload without edges, so the edge sections collected above are not passed
			// on.
			if(verts.Count != 0 && faces.Count != 0)
				AddToFacetedSolid(verts, faces);
			

		}
		/// <summary>
		/// Builds a box as a rectangle swept along +Z by the Z extent. Only the difference between
		/// the two points is used. For low (0,0,0) and high (4,2,3), the sides are 4 and 2, the
		/// length is 3 and the offset is (2,1,0).
		/// </summary>
		private void ProcessBlock(Block iModelGeometry)
		{
			IPlacement iModelPlacement;
			DPoint3d iModelLowPnt, iModelHighPnt;
			Boolean capped;
			iModelGeometry.GetBlock(out iModelPlacement, out iModelLowPnt, out iModelHighPnt, out capped);

			Vector3 centre = new Vector3(0, 0, 0);
			Vector3 normal = new Vector3(0, 0, 1);

			double sideA = iModelHighPnt.X - iModelLowPnt.X;
			double sideB = iModelHighPnt.Y - iModelLowPnt.Y;
			double length = iModelHighPnt.Z - iModelLowPnt.Z;

			SolidModel.Face face;

			// Half the diagonal in XY, passed to the rectangle builders as the profile offset; Z
			// is cleared because the sweep supplies the height.
			Vector3 offset = (iModelPointToVector(iModelHighPnt) - iModelPointToVector(iModelLowPnt)) * 0.5;
			offset.Z = 0;

			if (capped)
				SolidModel.Construct.MakeRectangleFace(offset, sideA, sideB, out face);
			else
			{
				// Uncapped boxes use a rectangular ring whose wall is at most half the shorter
				// side.
				double thickness = Math.Min(mUncappedSolidThickness, Math.Min(sideA, sideB) * 0.5);
				SolidModel.Construct.MakeRectangleHollowFace(offset, sideA, sideB, thickness, out face);
			}

			if (face != null)
			{
				EndBuildBrepEntity();
				mBrepPlacement = iModelPlacementToMatrix(iModelPlacement);
				SolidModel.Sweep.SweepFace(face, normal * length, out mBuildBrepSolid);
				EndBuildBrepEntity();
			}
		}
		/// <summary>
		/// Builds a torus pipe by placing a circular profile at the start of a circle of
		/// torusRadius and revolving it about that circle's centre and normal by pipeSweepAngle.
		/// The iModel placement is then applied after a quarter turn about Z.
		/// </summary>
		private void ProcessTorusPipe(TorusPipe iModelGeometry)
		{
			IPlacement iModelPlacement;
			double torusRadius, pipeRadius;
			Angle torusSweepAngle, pipeSweepAngle;
			Boolean capped;
			iModelGeometry.GetTorusPipe(out iModelPlacement, out torusRadius, out pipeRadius, out torusSweepAngle, out pipeSweepAngle, out capped);

			Vector3 centre = new Vector3(0, 0, 0);
			Vector3 normal = new Vector3(0, 0, 1);
			SolidModel.Arc arc = new SolidModel.Arc(centre, normal, torusRadius);

			SolidModel.Face face = null;
			if (capped)
				SolidModel.Construct.MakeCircleFace(pipeRadius, out face);
			else
			{
				double thickness = Math.Min(mUncappedSolidThickness, pipeRadius * 0.5);
				SolidModel.Construct.MakeCircleHollowFace(pipeRadius, thickness, out face);
			}

			if (face != null)
			{
				EndBuildBrepEntity();
				// The profile frame's Z axis is the reversed tangent of the path arc at its start.
				Vector3 normalAtStart = -arc.EvaluateTangent(0);
				Vector3 arbAxis = TALLENEX.Shared.Geometry.Vector3.XAxis;
				// When the path direction lies close to X by the % test, Y is used instead, so
				// that the axes built from it by the * products below do not collapse.
				if (Math.Abs(normalAtStart % arbAxis) > 0.9)
				{
					arbAxis = TALLENEX.Shared.Geometry.Vector3.YAxis;
				}
				Vector3 clY_ = normalAtStart * arbAxis;
				clY_ /= clY_.Length();
				arbAxis = clY_ * normalAtStart;
				// Places the profile at (0, radius, 0), the point on the path circle where the
				// revolve starts.
				CoordinateSystem clPath = new CoordinateSystem(arbAxis, clY_, normalAtStart, new Vector3(0, arc.Radius, 0));
				TALLENEX.Shared.Geometry.SolidModel.Face sweepFace = face.Clone();    // Clone to avoid altering any of the underlying data
				sweepFace.TransformLocalToGlobal(clPath);

				SolidModel.Sweep.RevolveFace(sweepFace, arc.Centre, arc.Normal, pipeSweepAngle.Degrees, out mBuildBrepSolid);

				// A quarter turn about Z is composed into the placement, applied to the solid
				// before the iModel placement.
				Matrix4 m = Matrix4.RotationAboutAxis(centre, TALLENEX.Shared.Geometry.Vector3.ZAxis, -Math.PI * 0.5);
				mBrepPlacement = iModelPlacementToMatrix(iModelPlacement);
				mBrepPlacement = mBrepPlacement * m;
				EndBuildBrepEntity();
			}

		}
		/// <summary>
		/// Builds a sphere as a thin shell. A ring whose outer radius is the sphere's radius is
		/// revolved 180 degrees about the local Y axis through the origin. The sphere is always
		/// hollow, with a wall of min(0.00001, radius/2).
		/// </summary>
		private void ProcessSphere(Sphere iModelGeometry)
		{
			IPlacement iModelPlacement;
			double radius;
			iModelGeometry.GetSphere(out iModelPlacement, out radius);

			Vector3 centre = new Vector3(0, 0, 0);
			Vector3 normal = new Vector3(0, 0, 1);

			SolidModel.Face face = null;
			double thickness = Math.Min(mUncappedSolidThickness, radius * 0.5);
			SolidModel.Construct.MakeCircleHollowFace(radius, thickness, out face);

			if (face != null)
			{
				EndBuildBrepEntity();
				mBrepPlacement = iModelPlacementToMatrix(iModelPlacement);
				SolidModel.Sweep.RevolveFace(face, centre, new Vector3(0, 1, 0), 180, out mBuildBrepSolid);
				EndBuildBrepEntity();
			}
		}


		#region Create iModel Primatives
		/// <summary>
		/// Samples the curve into points and adds them to the faceted builder as a polyline with no
		/// faces.
		/// </summary>
		private void ProcessCurve(Bentley.GeometryNET.Common.ICurve iModelCurve)
		{
			List<TALLENEX.Shared.Geometry.Vector3> verts = iModelCurveToVertexList(iModelCurve);
			AddLineAsFacetedObject(verts);
		}
		#endregion

		#region Create iModel Surfaces
		/// <summary>
		/// Approximates the swept surface by moving the sampled base curve along the sampled rail;
		/// see AddCurveAlongCurveAsFacetedObject.
		/// </summary>
		private void ProcessSurfaceBySweptCurve(SurfaceBySweptCurve iModelGeometry)
		{
			ICurve baseCurve = iModelGeometry.GetBaseGeometry();
			ICurve railCurve = iModelGeometry.GetRailCurve();

			AddCurveAlongCurveAsFacetedObject(baseCurve, railCurve);

		}
		/// <summary>
		/// Tessellates a B-spline surface into a grid of quads. The control points are read with U
		/// varying fastest. The grid density grows along the longer parametric edge. The surface is
		/// only added when every grid vertex evaluates, so closed or weighted surfaces, which
		/// EvaluateBSplineSurface rejects, produce nothing.
		/// </summary>
		private void ProcessBsplineSurface(BsplineSurface iModelGeometry)
		{
			List<TALLENEX.Shared.Geometry.Vector3> controlPoints = new List<TALLENEX.Shared.Geometry.Vector3>();
			foreach (DPoint3d p in iModelGeometry.ControlPoints())
				controlPoints.Add(iModelPointToVector(p));

			List<double> weights = null;
			if (iModelGeometry.GetWeightCount() != 0)
			{
				IEnumerable<double> i = iModelGeometry.Weights();
				weights = new List<double>();
				foreach (double w in i)
					weights.Add(w);
			}

			int controlPointCountU = iModelGeometry.GetNumUControlPoint();
			List<double> knotsU = new List<double>();
			Boolean isClosedU = iModelGeometry.GetClosedU();
			int orderU = iModelGeometry.GetOrderU();
			foreach (double k in iModelGeometry.KnotUs())
				knotsU.Add(k);

			int controlPointCountV = iModelGeometry.GetNumVControlPoint();
			List<double> knotsV = new List<double>();
			Boolean isClosedV = iModelGeometry.GetClosedV();
			int orderV = iModelGeometry.GetOrderV();
			foreach (double k in iModelGeometry.KnotVs())
				knotsV.Add(k);

			Vector3 dPointU0;
			Vector3 dPointU1;
			Vector3 dPointV0;
			Vector3 dPointV1;
			// The corners (0,0), (1,0) and (0,1) are evaluated to measure the lengths of the U and
			// V edges from the shared corner.
			EvaluateBSplineSurface(0.0, 0.0, controlPoints, weights, controlPointCountU, knotsU, orderU, isClosedU, controlPointCountV, knotsV, orderV, isClosedV, out dPointU0);
			EvaluateBSplineSurface(1.0, 0.0, controlPoints, weights, controlPointCountU, knotsU, orderU, isClosedU, controlPointCountV, knotsV, orderV, isClosedV, out dPointU1);
			EvaluateBSplineSurface(0.0, 0.0, controlPoints, weights, controlPointCountU, knotsU, orderU, isClosedU, controlPointCountV, knotsV, orderV, isClosedV, out dPointV0);
			EvaluateBSplineSurface(0.0, 1.0, controlPoints, weights, controlPointCountU, knotsU, orderU, isClosedU, controlPointCountV, knotsV, orderV, isClosedV, out dPointV1);

			double distU = (dPointU1 - dPointU0).Length();
			double distV = (dPointV1 - dPointV0).Length();



			// Calc number of verts/poly u and v based on distances of evalutions
			double stepDistUSeed = 1;
			double stepDistVSeed = 1;
			// If either edge has zero length, both seeds stay 1 and the grid is 24 by 24.
			if (distU != 0 && distV != 0)
			{
				if (distU > distV)
				{
					stepDistUSeed = distU / distV;
				}
				else
				{
					stepDistVSeed = distV / distU;
				}
			}

			// Only the longer direction is scaled. With distU 10 and distV 5, countU is 48 and
			// countV is 24.
			int countU = (int)(stepDistUSeed * mNumSubDivisionsInApproximatedShapes);
			int countV = (int)(stepDistVSeed * mNumSubDivisionsInApproximatedShapes);

			List<TALLENEX.Shared.Geometry.Vector3> verts = new List<TALLENEX.Shared.Geometry.Vector3>();
			List<int> poly = new List<int>();
			List<List<int>> polys = new List<List<int>>();
			double v = 0;
			// With 24 rows, deltaV is 1/23, so the rows run from v = 0 to v = 1 inclusive.
			double deltaV = 1.0 / (countV - 1);


			Boolean allVertsEvaluated = true;
			for (int vCount = 0; vCount < countV && allVertsEvaluated; vCount++)
			{
				List<TALLENEX.Shared.Geometry.Vector3> uRow = new List<TALLENEX.Shared.Geometry.Vector3>();
				double u = 0;
				double deltaU = 1.0 / (countU - 1);
				for (int uCount = 0; uCount < countU && allVertsEvaluated; uCount++)
				{
					Vector3 vertex;
					// Evaluation stops at the first failing vertex, and the surface is then
					// discarded by the check at the end.
					allVertsEvaluated &= EvaluateBSplineSurface(u, v, controlPoints, weights, controlPointCountU, knotsU, orderU, isClosedU, controlPointCountV, knotsV, orderV, isClosedV, out vertex);
					if (allVertsEvaluated)
						verts.Add(vertex);

					// A quad starts at every vertex except those in the last column or row, and
					// its corners follow the row-major index vCount*countU + uCount. With countU
					// 24, the first quad is 0, 24, 25, 1.
					if (uCount != countU - 1 && vCount != countV - 1)
					{
						int tVertIndex = vCount * countU;
						int bVertIndex = (vCount + 1) * countU;

						poly.Add(uCount + tVertIndex);
						poly.Add(uCount + bVertIndex);
						poly.Add(uCount + bVertIndex + 1);
						poly.Add(uCount + tVertIndex + 1);
						polys.Add(poly);
						poly = new List<int>();
					}

					u += deltaU;
					// Clamps against rounding so the last sample of a row lands on the surface
					// edge and never beyond it.
					if (u > 1)
						u = 1;
				}
				v += deltaV;
				if (v > 1)
					v = 1;
			}

			// Nothing is added unless the whole grid evaluated, so a partly failed surface leaves
			// no geometry behind.
			if (verts.Count != 0 && polys.Count != 0 && allVertsEvaluated)
				AddToFacetedSolid(verts, polys);
		}
		/// <summary>
		/// ShelledSolid, SolidByRuledSweep and SolidBySweptSurface are accepted by ProcessGeometry,
		/// but these handlers add no geometry.
		/// </summary>
		private void ProcessShelledSolid(ShelledSolid iModelGeometry)
		{
			NotImplemented("ProcessShelledSolid");
		}
		private void ProcessSolidByRuledSweep(SolidByRuledSweep iModelGeometry)
		{
			NotImplemented(" ProcessSolidByRuledSweep");
		}
		private void ProcessSolidBySweptSurface(SolidBySweptSurface iModelGeometry)
		{
			NotImplemented("ProcessSolidBySweptSurface");
		}
		#endregion

		#region Utility Functions for iModel SDK
		/// <summary>
		/// Builds hVec from up and direction with the * product, then vVec from direction and hVec,
		/// normalising both. The components are assigned column by column, so hVec, vVec and
		/// direction end up as the rows of the matrix.
		/// </summary>
		Matrix3 MakeRotationMatrix(Vector3 direction, Vector3 up)
		{
			Vector3 hVec = (up * direction).GetNormalizedCopy();
			Vector3 vVec = (direction * hVec).GetNormalizedCopy();

			Matrix3 mat = Matrix3.Identity;
			mat.Column1 = new Vector3(hVec.X, vVec.X, direction.X);
			mat.Column2 = new Vector3(hVec.Y, vVec.Y, direction.Y);
			mat.Column3 = new Vector3(hVec.Z, vVec.Z, direction.Z);

			return mat;
		}
		/// <summary>
		/// Approximates a surface swept along a rail. The base curve is sampled once as a
		/// cross-section relative to its first point. At each of 24 rail samples, the cross-section
		/// is turned about the rail placement's Z direction to follow the rail tangent, then moved
		/// by the rail's offset from its start. Consecutive rings are joined into quads.
		/// </summary>
		void AddCurveAlongCurveAsFacetedObject(ICurve baseCurve, ICurve railCurve)
		{
			List<TALLENEX.Shared.Geometry.Vector3> baseGeometryVerts = iModelCurveToVertexList(baseCurve);
			List<TALLENEX.Shared.Geometry.Vector3> railGeometryVerts = iModelCurveToVertexList(railCurve);

			Matrix4 startMtx = iModelCurvePlacememt(railCurve);
			Matrix4 crossSectionMatrix = iModelCurvePlacememt(baseCurve);

			// The rail placement's local Z axis expressed as a direction, found by transforming Z
			// and removing the translation. Rails other than arcs have an identity placement, so
			// this is +Z.
			Vector3 direction = startMtx * Vector3.ZAxis - startMtx.Translation;

			// Cross-section points are made relative to the first base vertex, rotated, then moved
			// back and along the rail by its offset from the rail's start.
			Vector3 startTranslate = baseGeometryVerts[0];
			// Each ring is moved by the rail position minus this start, so the first ring stays
			// where the base curve lies.
			Vector3 railStart = iModelCurveEvaluatePosition(railCurve, 0);
			List<TALLENEX.Shared.Geometry.Vector3> localCrossVerts = new List<TALLENEX.Shared.Geometry.Vector3>();

			for (int i = 0; i < baseGeometryVerts.Count; i++)
			{
				localCrossVerts.Add(baseGeometryVerts[i] - startTranslate);
			}

			List<TALLENEX.Shared.Geometry.Vector3> verts = new List<TALLENEX.Shared.Geometry.Vector3>();

			// 24 samples give a step of 1/23 in rail parameter.
			double delta = 1.0 / (mNumSubDivisionsInApproximatedShapes - 1.0);
			int vCount = mNumSubDivisionsInApproximatedShapes;
			for (double u = 0; u <= 1; u += delta)
			{
				// The tangent is a normalised central difference; see iModelCurveEvaluateTangent.
				TALLENEX.Shared.Geometry.Vector3 tangent = iModelCurveEvaluateTangent(railCurve, u);
				TALLENEX.Shared.Geometry.Vector3 railPosition = iModelCurveEvaluatePosition(railCurve, u);

				double angle = 0;
				// The angle is taken in the plane perpendicular to the dominant component of the
				// direction: the right-handed turn about it that takes Z (for X or Y) or Y (for Z)
				// onto the tangent.
				if (Math.Abs(direction.Y) > Math.Abs(direction.X) && Math.Abs(direction.Y) > Math.Abs(direction.Z))
				{
					angle = Math.Atan2(tangent.X, tangent.Z);
				}
				else if (Math.Abs(direction.X) > Math.Abs(direction.Y) && Math.Abs(direction.X) > Math.Abs(direction.Z))
				{
					angle = Math.Atan2(-tangent.Y, tangent.Z);
				}
				else
				{
					angle = Math.Atan2(-tangent.X, tangent.Y);
				}

				// Pure rotation with unit scale and no translation, applied to the cross-section
				// points taken relative to the first base point.
				Matrix4 aboutDirectionRotationMatrix = Matrix4.ComposeMatrix(Matrix3.AxisAngleRotation(direction, angle), Vector3.One, Vector3.Zero);

				for (int i = 0; i < baseGeometryVerts.Count; i++)
				{
					Vector3 vert = (aboutDirectionRotationMatrix * localCrossVerts[i]) + startTranslate + (railPosition - railStart);
					verts.Add(vert);
				}
			}

			List<int> edge = new List<int>();
			List<List<int>> edges = new List<List<int>>();

			List<int> poly = new List<int>();
			List<List<int>> polys = new List<List<int>>();

			// vIdx is the first vertex of the current ring and vIdx2 that of the next one. With 5
			// points per ring, the first quad is 0, 1, 6, 5.
			int vIdx = 0;
			int vIdx2 = baseGeometryVerts.Count;
			for (int z = 0; z < vCount - 1; z++)
			{
				for (int x = 0; x < baseGeometryVerts.Count - 1; x++)
				{
					poly.Add(vIdx + x);
					poly.Add(vIdx + 1 + x);
					poly.Add(vIdx2 + 1 + x);
					poly.Add(vIdx2 + x);
					polys.Add(poly);
					poly = new List<int>();
					// Each edge section lists every point but the last of one ring; the last ring
					// gets no edge section.
					edge.Add(vIdx + x);
				}
				vIdx += baseGeometryVerts.Count;
				vIdx2 += baseGeometryVerts.Count;

				edges.Add(edge);
				edge = new List<int>();
			}
			List<List<int>> edgeSections = new List<List<int>>();


			AddToFacetedSolid(verts, polys, edges);
		}
		/// <summary>
		/// Adds a polyline as consecutive vertex pairs with no faces: 3 points give [0,1] and
		/// [1,2]. A single point is still added, with an empty edge list.
		/// </summary>
		void AddLineAsFacetedObject(List<TALLENEX.Shared.Geometry.Vector3> lineVerts)
		{
			if (lineVerts.Count != 0)
			{
				List<int> line = new List<int>();
				List<List<int>> lines = new List<List<int>>();
				for (int i = 1; i < lineVerts.Count; i++)
				{
					line.Add(i - 1);
					line.Add(i);
					lines.Add(line);
					line = new List<int>();
				}

				AddToFacetedSolid(lineVerts, null, lines);
			}
		}
		/// <summary>
		/// Samples any supported curve type into a vertex list. Only chains and arcs receive
		/// ignorePlacement. Line strings, segments and B-splines always use their stored
		/// coordinates, and an unsupported type returns an empty list.
		/// </summary>
		List<TALLENEX.Shared.Geometry.Vector3> iModelCurveToVertexList(ICurve iModelCurve, Boolean ignorePlacement = false)
		{
			List<TALLENEX.Shared.Geometry.Vector3> verts = new List<TALLENEX.Shared.Geometry.Vector3>();

			if (iModelCurve is Bentley.GeometryNET.Common.CurveChain)
			{
				Bentley.GeometryNET.Common.CurveChain curveChain = (iModelCurve as Bentley.GeometryNET.Common.CurveChain);
				verts = iModelCurveChainToVerts(curveChain, ignorePlacement);
			}
			else if (iModelCurve is Bentley.GeometryNET.Common.CircularArc)
			{
				Bentley.GeometryNET.Common.CircularArc circularArc = (iModelCurve as Bentley.GeometryNET.Common.CircularArc);
				verts = iModelCircularArcToVerts(circularArc, ignorePlacement);
			}
			else if (iModelCurve is Bentley.GeometryNET.Common.LineString)
			{
				Bentley.GeometryNET.Common.LineString lineString = (iModelCurve as Bentley.GeometryNET.Common.LineString);
				verts = iModelLineSringToVerts(lineString);
			}
			else if (iModelCurve is Bentley.GeometryNET.Common.LineSegment)
			{
				Bentley.GeometryNET.Common.LineSegment lineSegment = (iModelCurve as Bentley.GeometryNET.Common.LineSegment);
				verts = iModelLineSegmentToVerts(lineSegment);
			}
			else if (iModelCurve is Bentley.GeometryNET.Common.EllipticArc)
			{
				Bentley.GeometryNET.Common.EllipticArc ellipsArc = (iModelCurve as Bentley.GeometryNET.Common.EllipticArc);
				verts = iModelEllipticArcToVerts(ellipsArc, ignorePlacement);
			}
			else if (iModelCurve is Bentley.GeometryNET.Common.BsplineCurve)
			{
				Bentley.GeometryNET.Common.BsplineCurve bSplineCurve = (iModelCurve as Bentley.GeometryNET.Common.BsplineCurve);
				verts = iModelBSplineCurveToVerts(bSplineCurve);
			}
			else
			{
				NotImplemented("iModelAddPrimCurveToVertexList: " + iModelCurve.GetType().ToString() + " (and unknown)");
			}

			return verts;
		}
		/// <summary>
		/// Returns the point at parameter t for each supported curve type, with t from 0 to 1
		/// across the whole curve. An unsupported type returns Vector3.One.
		/// </summary>
		TALLENEX.Shared.Geometry.Vector3 iModelCurveEvaluatePosition(ICurve iModelCurve, double t)
		{
			TALLENEX.Shared.Geometry.Vector3 position = Vector3.One;
			if (iModelCurve is CurveChain)
			{
				Bentley.GeometryNET.Common.CurveChain curveChain = (iModelCurve as Bentley.GeometryNET.Common.CurveChain);
				// Curves() is enumerated again for the count and again to fetch the chosen curve.
				double numCurves = curveChain.Curves().Count();
				// The chain parameter is split evenly across its sub-curves, ignoring their
				// lengths. With 3 curves, t = 0.5 gives curve 1 at local 0.5; t = 1 is clamped to
				// the last curve at local 1.
				int i = (int)(numCurves * t);
				if (i == (int)numCurves)
					i = (int)(numCurves - 1);
				double newT = numCurves * t - i;

				ICurve curve = curveChain.Curves().ElementAt(i);
				return iModelCurveEvaluatePosition(curve, newT);
			}
			else if (iModelCurve is CircularArc)
			{
				Bentley.GeometryNET.Common.CircularArc circularArc = (iModelCurve as Bentley.GeometryNET.Common.CircularArc);
				position = iModelCircularArcEvaluatePosition(circularArc, t);
			}
			else if (iModelCurve is LineString)
			{
				Bentley.GeometryNET.Common.LineString lineString = (iModelCurve as Bentley.GeometryNET.Common.LineString);
				position = iModelLineStringEvaluatePosition(lineString, t);
			}
			else if (iModelCurve is LineSegment)
			{
				Bentley.GeometryNET.Common.LineSegment lineSegment = (iModelCurve as Bentley.GeometryNET.Common.LineSegment);
				position = iModelLineSegmentEvaluatePosition(lineSegment, t);
			}
			else if (iModelCurve is EllipticArc)
			{
				Bentley.GeometryNET.Common.EllipticArc ellipsArc = (iModelCurve as Bentley.GeometryNET.Common.EllipticArc);
				position = iModelEllipticArcEvaluatePosition(ellipsArc, t);
			}
			else if (iModelCurve is BsplineCurve)
			{
				Bentley.GeometryNET.Common.BsplineCurve bSplineCurve = (iModelCurve as Bentley.GeometryNET.Common.BsplineCurve);
				position = iModelBSplineCurveEvaluatePosition(bSplineCurve, t);
			}
			else
			{
				NotImplemented("iModelCurveEvaluatePosition: " + iModelCurve.GetType().ToString() + " (and unknown)");
			}



			return position;
		}
		/// <summary>
		/// Approximates the tangent by evaluating 0.0001 either side of t and normalising the
		/// difference. At t = 0 and t = 1 this evaluates slightly outside the curve's range.
		/// </summary>
		TALLENEX.Shared.Geometry.Vector3 iModelCurveEvaluateTangent(ICurve iModelCurve, double t)
		{
			double evalRange = 0.0001;

			Vector3 point0 = iModelCurveEvaluatePosition(iModelCurve, t - evalRange);
			Vector3 point1 = iModelCurveEvaluatePosition(iModelCurve, t + evalRange);

			Vector3 tangent = point1 - point0;
			return tangent.GetNormalizedCopy();
		}
		/// <summary>
		/// Returns the placement matrix of a circular or elliptic arc and identity for any other
		/// curve.
		/// </summary>
		Matrix4 iModelCurvePlacememt(ICurve iModelCurve)
		{
			Matrix4 placement = Matrix4.Identity;
			CircularArc circularArc = (iModelCurve as CircularArc);
			if (circularArc != null)
			{
				IPlacement iModelPlacement;
				double radius;
				Angle start, sweep;
				circularArc.GetCircularArc(out iModelPlacement, out radius, out start, out sweep);

				placement = iModelPlacementToMatrix(iModelPlacement);
			}


			EllipticArc elipticArc = (iModelCurve as EllipticArc);
			if (elipticArc != null)
			{
				IPlacement iModelPlacement;
				double xRadius, yRadius;
				Angle start, sweep;
				elipticArc.GetEllipticArc(out iModelPlacement, out xRadius, out yRadius, out start, out sweep);

				placement = iModelPlacementToMatrix(iModelPlacement);
			}

			return placement;
		}
		/// <summary>
		/// Joins the sampled vertices of each curve in the chain. The first point of every curve
		/// after the first is dropped as the shared joint. count also advances for a curve that
		/// gives no vertices, so if the first curve is empty, the second still loses its first
		/// point.
		/// </summary>
		List<TALLENEX.Shared.Geometry.Vector3> iModelCurveChainToVerts(CurveChain iModelCurveChain, Boolean ignorePlacement = false)
		{
			List<TALLENEX.Shared.Geometry.Vector3> verts = new List<TALLENEX.Shared.Geometry.Vector3>();
			int count = 0;
			foreach (IPrimitiveCurve iModelPrimitiveCurve in iModelCurveChain.Curves())
			{
				List<TALLENEX.Shared.Geometry.Vector3> curveVerts = iModelCurveToVertexList(iModelPrimitiveCurve, ignorePlacement);
				if (curveVerts.Count != 0)
				{
					if (count == 0)
						verts.AddRange(curveVerts);
					else
						verts.AddRange(curveVerts.GetRange(1, (curveVerts.Count - 1)));
				}
				count++;
			}
			return verts;
		}
		/// <summary>
		/// Copies the points in index order and skips any that TryGetPoint cannot return. A closed
		/// line string gets its first point appended again.
		/// </summary>
		List<TALLENEX.Shared.Geometry.Vector3> iModelLineSringToVerts(LineString iModelLineString)
		{
			List<TALLENEX.Shared.Geometry.Vector3> verts = new List<TALLENEX.Shared.Geometry.Vector3>();

			IEnumerable<DPoint3d> ptEnum = iModelLineString.Points();
			Vector3 initialPoint = Vector3.Zero;
			for (int p = 0; p < iModelLineString.GetPointCount(); p++)
			{
				DPoint3d itemPt;
				if (iModelLineString.TryGetPoint(p, out itemPt))
				{
					Vector3 itemVec = iModelPointToVector(itemPt);
					if (p == 0)
						initialPoint = itemVec;

					verts.Add(itemVec);
				}
			}
			if (iModelLineString.IsClosed() && iModelLineString.GetPointCount() > 0)
				verts.Add(initialPoint);
			return verts;
		}
		/// <summary>
		/// Parameterises the line string by arc length. For (0,0,0), (3,0,0), (3,4,0) the
		/// cumulative lengths are 0, 3 and 7. t = 0.5 gives 3.5, which falls in the second segment
		/// at (3.5-3)/4 = 0.125, so the result is (3,0.5,0). With a single point the result is the
		/// zero vector.
		/// </summary>
		Vector3 iModelLineStringEvaluatePosition(LineString iModelLineString, double t)
		{
			Vector3 position = TALLENEX.Shared.Geometry.Vector3.Zero;
			if (iModelLineString.GetPointCount() > 0)
			{
				double length = 0;
				List<double> positions = new List<double>();
				positions.Add(0);
				Vector3 pos1 = iModelPointToVector(iModelLineString.Points().ElementAt(0));
				for (int i = 1; i < iModelLineString.GetPointCount(); i++)
				{
					Vector3 pos2 = iModelPointToVector(iModelLineString.Points().ElementAt(i));
					double segLength = pos2.DistanceToPoint(pos1);
					// positions[i] holds the cumulative length from the first point up to point i.
					positions.Add(length + segLength);
					length += segLength;
					pos1 = pos2;
				}

				double adjustedT = length * t;
				for (int i = 0; i < positions.Count - 1; i++)
				{
					// The last segment also takes a parameter past the end.
					if (adjustedT <= positions[i + 1] || i == positions.Count - 2)
					{
						Vector3 start = iModelPointToVector(iModelLineString.Points().ElementAt(i));
						Vector3 direction = iModelPointToVector(iModelLineString.Points().ElementAt(i + 1)) - start;
						double distToEnd = (positions[i + 1] - positions[i]);
						// Local fraction within the chosen segment; on the last segment, a
						// parameter past the end gives a fraction above 1 and extrapolates.
						double evenT = (adjustedT - positions[i]) / distToEnd;
						position = start + direction * evenT;
						break;
					}
				}
			}

			return position;
		}
		List<TALLENEX.Shared.Geometry.Vector3> iModelLineSegmentToVerts(LineSegment iModelLineSegment)
		{
			List<TALLENEX.Shared.Geometry.Vector3> verts = new List<TALLENEX.Shared.Geometry.Vector3>();
			DPoint3d pt0, pt1;
			iModelLineSegment.GetLineSegment(out pt0, out pt1);

			verts.Add(iModelPointToVector(pt0));
			verts.Add(iModelPointToVector(pt1));

			// A closed segment repeats its start point, giving a three-point loop.
			if (iModelLineSegment.IsClosed())
				verts.Add(iModelPointToVector(pt0));

			return verts;
		}
		/// <summary>
		/// Linear interpolation from pt0 to pt1. t outside 0 to 1 extrapolates along the same line.
		/// </summary>
		Vector3 iModelLineSegmentEvaluatePosition(LineSegment iModelLineSegment, double t)
		{
			DPoint3d pt0, pt1;
			iModelLineSegment.GetLineSegment(out pt0, out pt1);

			Vector3 vertex = iModelPointToVector(pt0);
			Vector3 direction = iModelPointToVector(pt1) - vertex;

			return vertex + direction * t;
		}
		/// <summary>
		/// Samples at t = 0, 1/23, 2/23 and so on while t stays at most 1, using the evaluator
		/// below.
		/// </summary>
		List<TALLENEX.Shared.Geometry.Vector3> iModelEllipticArcToVerts(EllipticArc iModelEllipticArc, Boolean ignorePlacement = false)
		{
			List<TALLENEX.Shared.Geometry.Vector3> verts = new List<TALLENEX.Shared.Geometry.Vector3>();
			double t = 0;
			while (t <= 1)
			{
				verts.Add(iModelEllipticArcEvaluatePosition(iModelEllipticArc, t, ignorePlacement));
				t += 1.0 / (mNumSubDivisionsInApproximatedShapes - 1.0);
			}

			return verts;
		}
		Vector3 iModelEllipticArcEvaluatePosition(EllipticArc iModelEllipticArc, double t, Boolean ignorePlacement = false)
		{
			IPlacement placement;
			double radiusX, radiusY;
			Angle start, sweep;
			iModelEllipticArc.GetEllipticArc(out placement, out radiusX, out radiusY, out start, out sweep);

			Matrix4 mtx = iModelPlacementToMatrix(placement);
			// The sweep is scaled by t from the start angle. With a start of 0 and a sweep of 90
			// degrees, t = 0.5 gives 45 degrees.
			double angle = start.Radians + (sweep.Radians * t);
			// The point is built in the arc's local XY plane, then moved by the placement unless
			// ignorePlacement is set.
			Vector3 vert = new Vector3(Math.Cos(angle) * radiusX, Math.Sin(angle) * radiusY, 0);
			if (!ignorePlacement)
				vert = mtx * vert;

			return vert;
		}
		/// <summary>
		/// Samples a circular arc the same way as an elliptic arc, every 1/23 in t.
		/// </summary>
		List<TALLENEX.Shared.Geometry.Vector3> iModelCircularArcToVerts(CircularArc iModelCircularArc, Boolean ignorePlacement = false)
		{
			List<TALLENEX.Shared.Geometry.Vector3> verts = new List<TALLENEX.Shared.Geometry.Vector3>();

			double t = 0;
			while(t <= 1)
			{
				verts.Add(iModelCircularArcEvaluatePosition(iModelCircularArc, t, ignorePlacement));
				t += 1.0 / (mNumSubDivisionsInApproximatedShapes - 1.0);
			}

			return verts;
		}
		Vector3 iModelCircularArcEvaluatePosition(CircularArc iModelCircularArc, double t, Boolean ignorePlacement = false)
		{
			IPlacement placement;
			double radius;
			Angle start, sweep;
			iModelCircularArc.GetCircularArc(out placement, out radius, out start, out sweep);

			Matrix4 mtx = iModelPlacementToMatrix(placement);
			// The angle is found as in the elliptic case, but one radius is used for both axes.
			double angle = start.Radians + (sweep.Radians * t);
			Vector3 vert = new Vector3(Math.Cos(angle) * radius, Math.Sin(angle) * radius, 0);
			if (!ignorePlacement)
				vert = mtx * vert;
			return vert;
		}
		/// <summary>
		/// Samples the B-spline every 1/23 in t up to 1, each sample going through the evaluator
		/// below.
		/// </summary>
		List<TALLENEX.Shared.Geometry.Vector3> iModelBSplineCurveToVerts(BsplineCurve iModelBSplineCurve)
		{
			List<TALLENEX.Shared.Geometry.Vector3> verts = new List<TALLENEX.Shared.Geometry.Vector3>();
			double t = 0;
			while (t <= 1)
			{
				verts.Add(iModelBSplineCurveEvaluatePosition(iModelBSplineCurve, t));
				t += 1.0 / (mNumSubDivisionsInApproximatedShapes - 1.0);
			}

			return verts;
		}
		/// <summary>
		/// Rebuilds the control point, knot and weight lists on every call, then evaluates. A curve
		/// with any weights is treated as rational.
		/// </summary>
		TALLENEX.Shared.Geometry.Vector3 iModelBSplineCurveEvaluatePosition(BsplineCurve iModelBSplineCurve, double t)
		{
			List<TALLENEX.Shared.Geometry.Vector3> controlPoints = new List<TALLENEX.Shared.Geometry.Vector3>();
			List<double> weights = new List<double>();
			List<double> knots = new List<double>();
			bool isClosed = iModelBSplineCurve.GetClosed();
			int order = iModelBSplineCurve.GetOrder();

			foreach (DPoint3d p in iModelBSplineCurve.ControlPoints())
			{
				Vector3 controlPoint = iModelPointToVector(p);
				controlPoints.Add(controlPoint);
			}
			foreach (double k in iModelBSplineCurve.Knots())
				knots.Add(k);

			foreach (double w in iModelBSplineCurve.Weights())
				weights.Add(w);

			Vector3 outPosition;
			EvaluateBSpline(t, controlPoints, weights, order, knots, isClosed, out outPosition);

			return outPosition;
		}
		/// <summary>
		/// Copies the three axes of the placement's normalised frame into the first three columns
		/// and its translation into the translation part, with M44 set to 1.
		/// </summary>
		TALLENEX.Shared.Geometry.Matrix4 iModelPlacementToMatrix(IPlacement placement)
		{
			TALLENEX.Shared.Geometry.Matrix4 matrix = Matrix4.Identity;
			DTransform3d iModelTransform;
			placement.GetNormalizedFrame(out iModelTransform);

			matrix.Column1 = new Vector4(iModelTransform.ColumnX.X, iModelTransform.ColumnX.Y, iModelTransform.ColumnX.Z, 0);
			matrix.Column2 = new Vector4(iModelTransform.ColumnY.X, iModelTransform.ColumnY.Y, iModelTransform.ColumnY.Z, 0);
			matrix.Column3 = new Vector4(iModelTransform.ColumnZ.X, iModelTransform.ColumnZ.Y, iModelTransform.ColumnZ.Z, 0);
			matrix.Translation = new Vector3(iModelTransform.Translation.X, iModelTransform.Translation.Y, iModelTransform.Translation.Z);
			matrix.M44 = 1;
			return matrix;
		}
		TALLENEX.Shared.Geometry.Vector3 iModelPointToVector(Bentley.GeometryNET.DPoint3d p)
		{
			return new TALLENEX.Shared.Geometry.Vector3(p.X, p.Y, p.Z);
		}

		#endregion

		#region Maths
		/// <summary>
		/// Chooses rational evaluation when weights are present and non-rational otherwise, always
		/// from the first control point.
		/// </summary>
		private Boolean EvaluateBSpline(double t, List<TALLENEX.Shared.Geometry.Vector3> controlPoints, List<double> weights, int order, List<double> knots, Boolean isClosed, out TALLENEX.Shared.Geometry.Vector3 outPoint)
		{
			outPoint = TALLENEX.Shared.Geometry.Vector3.Zero;
			bool success = true;

			if (weights == null || weights.Count == 0)
			{
				//non-rational b-spiline
				success = EvaluateNonRationalBSpline(t, controlPoints, controlPoints.Count, order, knots, isClosed, 0, out outPoint);
			}
			else
			{
				// Rational b-spline
				success = EvaluateRationalBSpline(t, controlPoints, controlPoints.Count, weights, order, knots, isClosed, 0, out outPoint);
			}

			return success;
		}
		/// <summary>
		/// Sums each control point times its basis value. Basis values of 0.001 or less are left
		/// out, and no normalisation is done afterwards.
		/// </summary>
		private Boolean EvaluateNonRationalBSpline(double t, List<TALLENEX.Shared.Geometry.Vector3> controlPoints, int controlPointCount, int order, List<double> knots, Boolean isClosed, int rowOffset, out TALLENEX.Shared.Geometry.Vector3 outPoint)
		{
			outPoint = TALLENEX.Shared.Geometry.Vector3.Zero;

			for (int i = 0; i != controlPointCount; i++)
			{
				double currentWeight = CoxDeBoor(t, i, order, knots);
				if (currentWeight > 0.001)
				{
					// rowOffset selects one row of a surface's control points; curves pass 0.
					outPoint = outPoint + (currentWeight * controlPoints[rowOffset + i]);
				}
			}

			return true;
		}
		/// <summary>
		/// Computes the weighted average Σ wᵢNᵢPᵢ / Σ wᵢNᵢ over the control points starting at
		/// rowOffset.
		/// </summary>
		private Boolean EvaluateRationalBSpline(double t, List<TALLENEX.Shared.Geometry.Vector3> controlPoints, int controlPointCount, List<double> weights, int order, List<double> knots, Boolean isClosed, int rowOffset, out TALLENEX.Shared.Geometry.Vector3 outPoint)
		{
			outPoint = TALLENEX.Shared.Geometry.Vector3.Zero;

			double totalBasis = 0.0;
			for (int i = 0; i != controlPointCount; i++)
			{
				double currentBasis = CoxDeBoor(t, i, order, knots) * weights[rowOffset + i];
				outPoint = outPoint + (controlPoints[rowOffset + i] * currentBasis);
				totalBasis = totalBasis + currentBasis;
			}

			outPoint = outPoint / totalBasis;

			return true;
		}
		/// <summary>
		/// Evaluates a tensor-product surface. Each of the V rows is evaluated along U at parameter
		/// u, and the resulting points are evaluated as a curve in V at parameter v. Only surfaces
		/// open in both directions and without weights are evaluated; anything else returns false
		/// with the zero vector.
		/// </summary>
		private Boolean EvaluateBSplineSurface(double u, double v, List<TALLENEX.Shared.Geometry.Vector3> controlPoints, List<double> weights, int controlPointCountU, List<double> knotsU, int orderU, Boolean isClosedU, int controlPointCountV, List<double> knotsV, int orderV, Boolean isClosedV, out TALLENEX.Shared.Geometry.Vector3 outPoint)
		{
			bool success = false;

			outPoint = TALLENEX.Shared.Geometry.Vector3.Zero;
			if (!isClosedU && !isClosedV)
			{
				if (weights == null || weights.Count == 0)
				{
					success = true;
					List<TALLENEX.Shared.Geometry.Vector3> columnPoints = new List<TALLENEX.Shared.Geometry.Vector3>();
					for (int vCount = 0; vCount != controlPointCountV; vCount++)
					{
						// Rows are stored one after another with U varying fastest, so row vCount
						// starts at vCount * controlPointCountU.
						int vOffset = vCount * controlPointCountU;

						Vector3 columnPoint;
						success &= CalculateU(u, controlPoints, weights, controlPointCountU, knotsU, orderU, isClosedU, vOffset, out columnPoint);
						if (!success)
							break;
						columnPoints.Add(columnPoint);
					}

					// The column points form a non-rational curve, so null weights are passed.
					if (success)
						success &= EvaluateBSpline(v, columnPoints, null, orderV, knotsV, isClosedV, out outPoint);
				}
			}

			return success;
		}
		/// <summary>
		/// Evaluates one U row of surface control points, starting at rowOffset, at parameter t.
		/// </summary>
		private Boolean CalculateU(double t, List<TALLENEX.Shared.Geometry.Vector3> controlPoints, List<double> weights, int controlPointCountU, List<double> knotsU, int orderU, Boolean isClosed, int rowOffset, out TALLENEX.Shared.Geometry.Vector3 outPoint)
		{
			Boolean success = false;
			outPoint = TALLENEX.Shared.Geometry.Vector3.Zero;
			if (weights == null || weights.Count == 0)
			{
				//non-rational b-spiline
				success = EvaluateNonRationalBSpline(t, controlPoints, controlPointCountU, orderU, knotsU, isClosed, rowOffset, out outPoint);
			}
			else
			{
				// Rational b-spline
				success = EvaluateRationalBSpline(t, controlPoints, controlPointCountU, weights, orderU, knotsU, isClosed, rowOffset, out outPoint);
			}
			return success;
		}
		/// <summary>	Cox-DeBoor evaluation.</summary>
		///
		/// <param name="u">	The u coordinate. </param>
		/// <param name="i">	Zero-based index of the basis function.</param>
		/// <param name="order">	The order. </param>
		/// <param name="Knots">	The knots. </param>
		private double CoxDeBoor(double u, int i, int order, List<double> Knots)
		{
			// Recursive basis function of the given order. Order 1 is a step that is 1 on the
			// half-open interval [Knots[i], Knots[i+1]), closed only where it ends at the last
			// knot, so a u that sits exactly on an interior knot scores 1 in one span. The
			// recursion reads Knots[i + order], so the knot list needs at least
			// controlPointCount + order entries.
			if (order == 1)
			{
				if (Knots[i] <= u && (u < Knots[i + 1] || (u == Knots[i + 1] && u == Knots[Knots.Count - 1])))
					return 1.0;
				return 0.0;
			}

			// A zero-width span from repeated knots gives a zero denominator, and its term is then
			// left at 0. For knots [0,1,2], order 2, i = 0 and u = 0.5, the first term is 0.5 × 1
			// and the second is 1.5 × 0, so the result is 0.5.
			double denom1 = Knots[i + order - 1] - Knots[i];
			double denom2 = Knots[i + order] - Knots[i + 1];

			double term1 = 0.0;
			double term2 = 0.0;

			if (denom1 > 0.0)
			{
				term1 = ((u - Knots[i]) / denom1) * CoxDeBoor(u, i, order - 1, Knots);
			}

			if (denom2 > 0.0)
			{
				term2 = ((Knots[i + order] - u) / denom2) * CoxDeBoor(u, i + 1, order - 1, Knots);
			}

			// The two lower-order basis values, blended by their linear weights, give the basis
			// value of this order.
			return term1 + term2;
		}
		#endregion

		#region Public Methods
		/// <summary>
		/// Stores the file name first, because LoadModel reads mFileName, and then starts the
		/// background worker.
		/// </summary>
		public void AsynchronousReadIModel(String filename)
		{
			mFileName = filename;
			this.mBackgroundWorker.RunWorkerAsync();
		}
		#endregion
	}
}
