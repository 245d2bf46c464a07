/*
 * Reads a whole document from a file and, when import options were chosen, filters it before
 * returning it. Each model can lose entities by body type, entity colours and attributes whose key
 * starts with EUA, clashes, grid data and annotations. Display settings can also be replaced on
 * the document itself. AsynchronousReadBswxFile stores the path and then starts the base class's
 * background worker. Loading a single model is not supported.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using System.Linq;

using TALLENEX.Shared.Graphics3D;

namespace TALLENEX.Applications.StruWalker.Controls
{
	internal class BswxImport : BaseImport
	{
		/// <summary>
		/// Path that LoadDocument reads. It is set by AsynchronousReadBswxFile before the worker is
		/// started.
		/// </summary>
		string mFileName;

		public BswxImport(bool importToExistingDocument) : base(importToExistingDocument)
		{
		}
		public BswxImport(bool importToExistingDocument, bool useAlternateImportHandling) : base(importToExistingDocument, useAlternateImportHandling)
		{
		}

		protected override StruWalkerModel LoadModel()
		{
			// Only whole-document loading is supported here, so model loading always throws.
			throw new NotSupportedException();
		}
		protected override StruWalkerDocument LoadDocument()
		{
			try
			{
				StruWalkerDocument swDocument = StruWalkerDocument.DeserializeFromFile(mFileName, mBackgroundWorker);
				// With no selection result, the deserialized document is returned unchanged.
				if (mSelectionResult.HasValue)
				{
					UpdateDocument(ref swDocument);
				}
				return swDocument;
			}
			catch (ThreadAbortException)
			{
				// ResetAbort cancels the pending abort so the thread carries on, and null is
				// returned in place of a document.
				Thread.ResetAbort();
				return null;
			}
		}

		public void AsynchronousReadBswxFile(string filename)
		{
			mFileName = filename;

			mBackgroundWorker.RunWorkerAsync();
		}

		private void UpdateDocument(ref StruWalkerDocument document)
		{
			foreach (StruWalkerModel swModel in document.Models)
			{
				System.Collections.Generic.List<Entity> collEntitiesToRemove = new System.Collections.Generic.List<Entity>();

				foreach (Entity entity in swModel.Entities)
				{
					Body.BodyType bodyType = Body.BodyType.Invalid;
					// Only bodies whose BodyType attribute is read successfully and is not Adviewo
					// or Invalid are filtered or recoloured. All other entities go straight to
					// attribute handling.
					if (entity.Body.GetAttribute("BodyType", ref bodyType) && bodyType != Body.BodyType.Adviewo && bodyType != Body.BodyType.Invalid )
					{
						// Entities are collected here and removed once per model, after the loop
						// over Entities has finished.
						if (RemoveEntity(bodyType))
						{
							collEntitiesToRemove.Add(entity);
							continue;
						}
						else
						{
							if (mSelectionResult.Value.UseLayerColor == false)
							{
								entity.DisplayColor = EntityColour(bodyType);
							}
						}
					}

					if (!mSelectionResult.Value.ImportFileAttachments)
					{
						entity.RemoveAttribute("FileAttachments");
					}

					if (mSelectionResult.Value.ImportEUAs == false)
					{
						// Keys are read by index on each pass. After a removal, i is stepped back
						// so that the same index is checked again in the now shorter collection.
						for (int i = 0; i < entity.Attributes.Count; i++)
						{
							AttributeDefinition attrDef = entity.Attributes.Keys.ElementAt(i);
							string attributeTypePrefix = string.Empty;
							// Keys shorter than three characters keep an empty prefix and so are
							// never treated as EUA.
							if (!string.IsNullOrEmpty(attrDef.Key) && attrDef.Key.Length >= 3)
							{
								attributeTypePrefix = attrDef.Key.Substring(0, 3);
							}
							if (attributeTypePrefix == "EUA" && attrDef.Key != "FileAttachments")
							{
								entity.RemoveAttribute(attrDef.Key);
								i--;
							}
						}
					}
				}

				if (mSelectionResult.Value.ImportClashes == false)
				{
					swModel.Clashes.Clear();
				}

				if (mSelectionResult.Value.ImportGrids == false)
				{
					swModel.Grid.GridLevels.Clear();
					swModel.Grid.Lines.Clear();

					// The current level is set back to 0.0 once the levels and lines have been
					// cleared.
					swModel.Grid.CurrentLevel = 0.0;
				}

				if (mSelectionResult.Value.ImportAnnotations == false)
				{
					swModel.Annotations.Clear();
				}

				if (mSelectionResult.Value.ImportEUAs == false)
				{
					// Uses the same prefix rule and index step-back as the per-entity loop,
					// applied to the model's attribute definitions.
					for (int i = 0; i < swModel.AttributeDefinitions.Count; i++)
					{
						AttributeDefinition attrDef = swModel.AttributeDefinitions.ElementAt(i);
						string attributeTypePrefix = string.Empty;
						if (!string.IsNullOrEmpty(attrDef.Key) && attrDef.Key.Length >= 3)
						{
							attributeTypePrefix = attrDef.Key.Substring(0, 3);
						}
						if (attributeTypePrefix == "EUA" && attrDef.Key != "FileAttachments")
						{
							swModel.DeleteAttributeDefinition(attrDef);
							i--;
						}
					}
				}

				swModel.RemoveEntities(collEntitiesToRemove.AsEnumerable<Entity>());
			}

			// When UseOptions is false, the display settings from the selection replace those
			// stored in the file.
			if (mSelectionResult.Value.UseOptions == false)
			{
				document.AxesColor = mSelectionResult.Value.AxesColor;
				document.GridColor = mSelectionResult.Value.GridColor;
				document.EdgeColor = mSelectionResult.Value.EdgeColor;
				document.DisplayAxes = mSelectionResult.Value.DisplayAxes;
				document.DisplayGrid = mSelectionResult.Value.DisplayModelGrid;
				document.DisplayClashes = mSelectionResult.Value.DisplayClashes;
				document.DisplayPlanes = mSelectionResult.Value.DisplayClipPlanes;
				document.GroundPlaneEnabled = mSelectionResult.Value.DisplayGroundPlane;
				document.DisplayShadows = mSelectionResult.Value.DisplayShadows;
				document.DisplayReflections = mSelectionResult.Value.DisplayReflections;
				document.DisplayTerrain = mSelectionResult.Value.DisplayTerrain;

				// Only lights that already have lens flare switched on are changed, so flare can
				// be turned off but never newly enabled.
				foreach (DirectionalLight light in document.Lights.OfType<DirectionalLight>().Where(x => x.LensFlare))
				{
					light.LensFlare = mSelectionResult.Value.DisplayLensFlare;
				}
			}
		}

		private bool RemoveEntity(Body.BodyType bodyType)
		{
			bool bAdd = false;

			// Body types other than these five leave bAdd false, so the method returns true and
			// such entities are removed. For example, a Plate with ImportPlates set to false also
			// returns true.
			switch (bodyType)
			{
				case Body.BodyType.Bolt:
					bAdd = mSelectionResult.Value.ImportBolts;
					break;
				case Body.BodyType.Cleat:
					bAdd = mSelectionResult.Value.ImportCleats;
					break;
				case Body.BodyType.Member:
					bAdd = mSelectionResult.Value.ImportMembers;
					break;
				case Body.BodyType.Plate:
					bAdd = mSelectionResult.Value.ImportPlates;
					break;
				case Body.BodyType.Weld:
					bAdd = mSelectionResult.Value.ImportWelds;
					break;
			}

			return !bAdd;
		}

		private System.Drawing.Color EntityColour(Body.BodyType bodyType)
		{
			switch (bodyType)
			{
				case Body.BodyType.Bolt:
					return mSelectionResult.Value.BoltColor;
				case Body.BodyType.Cleat:
					return mSelectionResult.Value.CleatColor;
				case Body.BodyType.Member:
					return mSelectionResult.Value.MemberColor;
				case Body.BodyType.Plate:
					return mSelectionResult.Value.PlateColor;
				case Body.BodyType.Weld:
					return mSelectionResult.Value.WeldColor;
				// Body types without a colour in the selection fall back to white.
				default:
					return System.Drawing.Color.White;
			}
		}
	}
}
