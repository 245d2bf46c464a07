/*
 * Loads a shared BIM project folder into a StruWalkerDocument, passing the base class's background
 * worker to the deserializer. When the user's selection options are present, it strips and
 * recolours content before linking the document back to its folder. AsynchronousReadBswxFile
 * stores the path in mFileName and starts the worker, and LoadDocument reads that path.
 * UpdateDocument walks each model's entities, drops those whose body type was not chosen for
 * import, and prunes attachments, EUA attributes, clashes, grids and annotations. Display settings
 * are copied from the selection only when UseOptions is off.
 */
using TALLENEX.Shared.Graphics3D;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using System.Linq;
using TALLENEX.Applications.StruWalker.Controls.BIMShare;

namespace TALLENEX.Applications.StruWalker.Controls
{
	/// <summary>
	/// Responsible for importing a shared BIM project folder into a StruWalkerDocument,
	/// optionally filtering its content and applying the chosen display options.
	/// </summary>
	/// <seealso cref="TALLENEX.Applications.StruWalker.Controls.BaseImport" />
	internal class BIMSharedImport : BaseImport
	{
		/// <summary>
		/// Folder path set by AsynchronousReadBswxFile and read by LoadDocument, both for
		/// deserializing and for the attached BIMShareProject.
		/// </summary>
		private string mFileName;

		public BIMSharedImport(bool importToExistingDocument) 
            : base(importToExistingDocument)
		{
			
		}

		protected override StruWalkerModel LoadModel()
		{
			// Single-model loading is not offered; this importer builds a whole document through
			// LoadDocument instead.
			throw new NotSupportedException();
		}

		/// <summary>
		/// Reads the shared BIM project folder and creates a <see cref="StruWalkerDocument"/>
		/// </summary>
		/// <returns>The document.</returns>
		protected override StruWalkerDocument LoadDocument()
		{
			try
			{
				StruWalkerDocument result = StruWalkerDocument.DeserializeFromFolder(mFileName, mBackgroundWorker);

				// Filtering runs only when a selection result exists; without one the folder is
				// imported unchanged.
				if (mSelectionResult.HasValue) UpdateDocument(ref result);

                result.BIMShareProject = new BIMShareProject(mFileName, false, false, false, result);

                return result;
			}
			catch (ThreadAbortException)
			{
				// An aborted load cancels the abort so the thread carries on, and null signals
				// that no document was produced.
				Thread.ResetAbort(); return null;
			}
		}

		public void AsynchronousReadBswxFile(string filename)
		{
			// The path is stored before the worker starts, because LoadDocument reads this field
			// rather than taking a parameter.
			mFileName = filename;

			mBackgroundWorker.RunWorkerAsync();
		}

		private void UpdateDocument(ref StruWalkerDocument document)
		{
			foreach (StruWalkerModel model in document.Models)
			{
				// Entities to drop are collected here and removed through RemoveEntities after the
				// loop, so model.Entities is not changed while it is being enumerated.
				List<Entity> removeEntity = new List<Entity>();
				foreach (Entity entity in model.Entities)
				{
					Body.BodyType bodyType = Body.BodyType.UnkownBody;
					if (entity.Body.GetAttribute("BodyType", ref bodyType))
					{
						// Curves and unknown bodies are never removed or recoloured by the
						// body-type options, though they still lose attachments and EUAs below.
						if (bodyType != Body.BodyType.Curve && bodyType != Body.BodyType.UnkownBody)
						{
							if (RemoveEntity(bodyType))
							{
								removeEntity.Add(entity);
								continue; // Skip other options in favor of removing the entity since it's not required
							}
							if (!mSelectionResult.Value.UseLayerColor)
								entity.DisplayColor = EntityColour(bodyType); // If we've chosen NOT to use the layer colours then set an "object appearance" colour instead
						}
					}
					if (!mSelectionResult.Value.ImportFileAttachments) entity.RemoveAttribute("FileAttachments");
					if (!mSelectionResult.Value.ImportEUAs)
					{
						for (int i = 0; i < entity.Attributes.Count; i++)
						{
							AttributeDefinition key = entity.Attributes.Keys.ElementAt(i);
							string euaAttributeName = string.Empty;
							// Keys shorter than three characters keep an empty prefix and are
							// never treated as EUAs.
							if (!string.IsNullOrEmpty(key.Key) && key.Key.Length >= 3)
								euaAttributeName = key.Key.Substring(0, 3);
							if (euaAttributeName == "EUA" && key.Key != "FileAttachments")
							{
								entity.RemoveAttribute(key.Key);
								// Stepping back revisits the same index after a removal; with keys
								// EUA1 and EUA2, i=0 removes EUA1, then i returns to 0 and finds
								// EUA2.
								--i;
							}
						}
					}
				}
				if (!mSelectionResult.Value.ImportClashes) model.Clashes.Clear();
				if (!mSelectionResult.Value.ImportGrids)
				{
					model.Grid.GridLevels.Clear();
					model.Grid.Lines.Clear();
					// Reset so the current level does not refer to the cleared level list.
					model.Grid.CurrentLevel = 0;
				}
				if (!mSelectionResult.Value.ImportAnnotations) model.Annotations.Clear();
				if (!mSelectionResult.Value.ImportEUAs) // Remove EUAs from model attributes
				{
					for (int i = 0; i < model.AttributeDefinitions.Count; i++)
					{
						AttributeDefinition key = model.AttributeDefinitions.ElementAt(i);
						string euaAttributeName = string.Empty;
						if (!string.IsNullOrEmpty(key.Key) && key.Key.Length >= 3)
							euaAttributeName = key.Key.Substring(0, 3);
						if (euaAttributeName == "EUA" && key.Key != "FileAttachments")
						{
							model.DeleteAttributeDefinition(key);
							--i;
						}
					}
				}
				model.RemoveEntities(removeEntity.AsEnumerable());
			}
			if (!mSelectionResult.Value.UseOptions)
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

				// Only lights that already show lens flare are touched, so this can switch flare
				// off but never on.
				foreach (DirectionalLight light in document.Lights.OfType<DirectionalLight>().Where(x => x.LensFlare == true))
					light.LensFlare = mSelectionResult.Value.DisplayLensFlare;
			}
		}

		private bool RemoveEntity(Body.BodyType bodyType)
		{
			// Body types outside the switch leave this false, so the method returns true and such
			// entities are removed.
			bool removeEntity = false;

			switch (bodyType)
			{
				case Body.BodyType.Bolt:
					removeEntity = mSelectionResult.Value.ImportBolts;
					break;

				case Body.BodyType.Cleat:
					removeEntity = mSelectionResult.Value.ImportCleats;
					break;

				case Body.BodyType.Member:
					removeEntity = mSelectionResult.Value.ImportMembers;
					break;

				case Body.BodyType.Plate:
					removeEntity = mSelectionResult.Value.ImportPlates;
					break;

				case Body.BodyType.Weld:
					removeEntity = mSelectionResult.Value.ImportWelds;
					break;
			}

			// The result is inverted, so true means remove; for example, ImportBolts set to false
			// returns true and every bolt is dropped.
			return !removeEntity;
		}

		private Color EntityColour(Body.BodyType bodyType)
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

				default:
					return Color.White;
			}
		}
	}
}
