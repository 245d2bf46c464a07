/*
 * Reads a binary .bsw model file into a StruWalkerModel and wraps it in a StruWalkerDocument.
 * ReadBswFile resets the per-read lookup tables, registers the attribute definitions and checks
 * the header version. It then loops over one-character section tags, sending each section to its
 * reader until it meets 'F' or the stream ends. Bodies are recorded by member number and by mark
 * as they are read, so later assemblies, curves, cleats, plates, bolts and welds can find the
 * entities read before them. Bolts with equal attributes share one replicated Body. The selection
 * result, when present, decides what is imported and may override colours, and the camera from the
 * view section is attached to the document by LoadDocument.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Drawing;
using System.IO;
using TALLENEX.Shared.Geometry;
using TALLENEX.Shared.Geometry.SolidModel;
using System.ComponentModel;
using TALLENEX.Shared.Graphics3D;
using TALLENEX.Shared.ModelObjects.PieceImplementations.Fitting;
using TALLENEX.Shared.Graphics3D.Render;

using INTCOMP = System.Int16;
using REALCOMP = System.Single;
using INTORIG = System.Int32;
using TALLENEX.Shared.StruCad;
using TALLENEX.Shared.Utility;

namespace TALLENEX.Applications.StruWalker.Controls
{
  /// <summary>
  /// All readers share mReader, mModel and mFileVersion, which ReadBswFile sets up before the first
  /// section is read.
  /// </summary>
  internal class BswImport : BaseImport
  {
    #region Member variables

    /// <summary>
    /// Maps clash symbol strings from the file to clash types. It is static, so every instance
    /// shares it, and the static constructor fills it once; ReadClash treats any symbol not in it
    /// as Hard.
    /// </summary>
    private static Dictionary<string, StruWalkerClash.ClashType> mClashTypes;
    private StruWalkerModel mModel;
    /// <summary>
    /// Reader over the open file, created by ReadBswFile and used by every Read method. ReadBswFile
    /// closes it after the section loop, on a bad version, and when any read in the loop fails with
    /// anything other than end of stream.
    /// </summary>
    private BinaryReader mReader;
    /// <summary>
    /// Header version. Values above 4 are rejected; readers change layout for versions above 1, 2
    /// and 3.
    /// </summary>
    private int mFileVersion;
    /// <summary>
    /// Bolt bodies that carried their own geometry, each keyed to its single-bolt solid, so
    /// GetBoltBody can replicate that solid into a bolt pattern.
    /// </summary>
    private Dictionary<Body, BrepSolid> mIndividualBolts;
    /// <summary>
    /// Replicated bolt-pattern bodies built by GetBoltBody, reused by later bolts whose attributes
    /// match.
    /// </summary>
    private List<Body> mGroupedBolts;
    /// <summary>
    /// Mark to body, for members read with geometry. A later member with the same mark and no
    /// vertices reuses this body through FindBody.
    /// </summary>
    private Dictionary<string, Body> mMembers;
    private Dictionary<string, Body> mPlates;
    private Dictionary<string, Body> mCleats;
    /// <summary>
    /// Member number to the entity standing for that member. Used to parent joint parts, to fill
    /// assemblies, and remapped by ReadCurve to the merged entity.
    /// </summary>
    private Dictionary<int, Entity> mEntitiesByMembersNumber;
    /// <summary>
    /// Full path, resolved against the folder of the .bsw file.
    /// </summary>
    private string mDrawingsLocation;
    /// <summary>
    /// Only read when the file version is above 2.
    /// </summary>
    private string mShaftPrefix;
    private string mFileName;
    /// <summary>
    /// Built by ReadView; stays null when the file has no view section, and LoadDocument then adds
    /// no camera data.
    /// </summary>
    private Camera mCamera;

    #endregion

    #region Construction

    static BswImport()
    {
      mClashTypes = new Dictionary<string,StruWalkerClash.ClashType>();
      mClashTypes[StruCadSystemStrings.HardClashSymbol] = StruWalkerClash.ClashType.Hard;
      mClashTypes[StruCadSystemStrings.SoftClashSymbol] = StruWalkerClash.ClashType.Soft;
      mClashTypes[StruCadSystemStrings.FlyingFittingSymbol] = StruWalkerClash.ClashType.FlyingFitting;
      mClashTypes[StruCadSystemStrings.MemberClashSymbol] = StruWalkerClash.ClashType.Member;
    }

    public BswImport(bool importToExistingDocument)
      : base(importToExistingDocument)
    {

    }

    public BswImport(bool importToExistingDocument, bool useAlternateImportHandling)
      : base(importToExistingDocument, useAlternateImportHandling)
    {

    }

    #endregion

    #region Protected methods

    /// <summary>
    /// Builds the model through LoadModel, so mFileName must already be set, then applies the
    /// selection's display options when they are not replaced by the stored options.
    /// </summary>
    protected override StruWalkerDocument LoadDocument()
    {
      StruWalkerDocument doc = new StruWalkerDocument();
      doc.AddModel(LoadModel());
      doc.DocumentPath = mFileName;

      if (mSelectionResult.HasValue && !mSelectionResult.Value.UseOptions)
      {
        doc.GridColor = mSelectionResult.Value.GridColor;
        doc.AxesColor = mSelectionResult.Value.AxesColor;
        doc.EdgeColor = mSelectionResult.Value.EdgeColor;
        doc.DisplayAxes = mSelectionResult.Value.DisplayAxes;
        doc.DisplayGrid = mSelectionResult.Value.DisplayModelGrid;
        doc.DisplayClashes = mSelectionResult.Value.DisplayClashes;
        doc.DisplayPlanes = mSelectionResult.Value.DisplayClipPlanes;
        doc.GroundPlaneEnabled = mSelectionResult.Value.DisplayGroundPlane;
        doc.DisplayShadows = mSelectionResult.Value.DisplayShadows;
        doc.DisplayReflections = mSelectionResult.Value.DisplayReflections;
        doc.DisplayTerrain = mSelectionResult.Value.DisplayTerrain;
        // Only lights that already show lens flare are changed, so the selection can turn flare
        // off on those lights but never adds it to others.
        foreach (DirectionalLight light in doc.Lights.OfType<DirectionalLight>().Where(x=> x.LensFlare))
        {
          light.LensFlare = mSelectionResult.Value.DisplayLensFlare;
        }
      }

      // The camera exists only when a 'v' section was read during LoadModel, which is why this
      // check follows AddModel.
      if (mCamera != null)
      {
        doc.AdditionalSerialisedData = new AdditionalSerialisedData
        {
          Camera = mCamera
        };
      }
      return doc;
    }

    /// <summary>
    /// Reads the file named by mFileName, the field set by AsynchronousReadBswFile, rather than
    /// taking a parameter.
    /// </summary>
    protected override StruWalkerModel LoadModel()
    {
      return ReadBswFile(mFileName);
    }

    #endregion

    #region Public methods

    /// <summary>
    /// The file name is stored before the worker starts because LoadModel reads it from the field.
    /// </summary>
    public void AsynchronousReadBswFile(string filename)
    {
      mFileName = filename;
      mBackgroundWorker.RunWorkerAsync();
    }

    /// <summary>
    /// Reads a .bsw file and converts it into a StruWalkerModel - the supplied filename does not have to have a .bsw
    /// extension.
    /// </summary>
    /// <param name="filename"></param>
    /// <returns></returns>
    public StruWalkerModel ReadBswFile(string filename)
    {
      // A new model on each call, so reading a second file never appends to the first.
      mModel = new StruWalkerModel(StruWalkerModel.ModelSource.BSW);
      mModel.Name = Path.GetFileNameWithoutExtension(filename);
      // A fresh GUID stands in when the new model has no identifier.
      if (string.IsNullOrEmpty(mModel.Identifier))
      {
        mModel.Identifier = Guid.NewGuid().ToString();
      }
      // The lookup tables are rebuilt on each read, so marks, member numbers and bolt groups from
      // an earlier file never match bodies in this one.
      mIndividualBolts = new Dictionary<Body, BrepSolid>();
      mGroupedBolts = new List<Body>();
      mMembers = new Dictionary<string,Body>();
      mPlates = new Dictionary<string,Body>();
      mCleats = new Dictionary<string,Body>();
      mEntitiesByMembersNumber = new Dictionary<int, Entity>();
      // Must run after mModel exists and before any section, because ReadBody and GetBoltBody look
      // the definitions up by these names.
      CreateAttributeDefinitions();
      // With ASCII encoding each char is one byte, so section tags, ReadString lengths and the
      // one-byte step back in ReadGrid and ReadBody all count bytes.
      mReader = new BinaryReader(File.OpenRead(filename), Encoding.ASCII);
      // Header layout: Int32 version, Int16, then a double grid elevation, all read before the
      // version check.
      mFileVersion = mReader.ReadInt32();

      int dummy = mReader.ReadInt16();
      double gridElevation = mReader.ReadDouble();
      // Versions above 4 are refused, and the reader is closed first because the throw happens
      // outside the try block.
      if (mFileVersion > 4)
      {
        mReader.Close();
        throw new BswImportException("Bsw file version is invalid");
      }

      // The format is to write the section type as a character at the beginning
      // of each section followed directly by the section body.  New sections can
      // be added without breaking backward compatibility, but a version number
      // will be incremented if any existing part of the file is changed.
      try
      {
        // Counts sections so that progress is reported on the first section and then on every
        // 100th one.
        int index = 0;
        char section;
        bool finished = false;
        while (!finished)
        {
          section = mReader.ReadChar();
          if (index++ % 100 == 0)
          {
            // Fraction of the stream consumed as a whole percentage; for example, 512000 bytes
            // read of 2048000 gives 25.
            int progress = (int)((float)mReader.BaseStream.Position * 100.0f / (float)mReader.BaseStream.Length);
            mBackgroundWorker.ReportProgress(progress, StruCadSystemStrings.ReadingBswFileCaption);
          }
          // Sections carry no length prefix, so each reader must consume exactly its own bytes or
          // the next tag is misread.
          switch (section)
          {
            case 'B':
              ReadBody();
              break;
            case 'G':
              ReadGrid();
              break;
            case 'd':
              ReadDrawingsLoc();
              break;
            case 'c':
              ReadCurve();
              break;
            case 'a':
              ReadAssembly();
              break;
            case 'v':
              ReadView();
              break;
            case 'C':
              ReadClash();
              break;
            case 'P':
              ReadGroundPlane();
              break;
            // 'F' ends the read normally. A file that simply runs out ends it too, through the
            // EndOfStreamException swallowed below, so a missing 'F' is accepted.
            case 'F':
              finished = true;
              break;
            // An unknown tag cannot be skipped, since its size is not stored, so the read stops
            // here.
            default:
              throw new BswImportException("Unrecognised section character: " + section);
          }
        }
      }
      catch (System.IO.EndOfStreamException)
      { }
      catch
      {
        // Any other failure ends the read too, so the file is closed before it is passed on.
        mReader.Close();
        throw;
      }

      // Walks every grid line end point and keeps the highest Z. While level is still 0 it is
      // reset to the lower end of the current line. For example, lines at Z 0 and then Z 3.5 end
      // with level 3.5, and a model with no grid lines keeps level 0.
      double level = 0.0;
      foreach (var gridLine in mModel.Grid.Lines)
      {
        if (level == 0.0)
        {
          level = gridLine.Start.Z > gridLine.End.Z ? gridLine.End.Z : gridLine.Start.Z;
        }

        if (level <= gridLine.Start.Z)
        {
          level = gridLine.Start.Z;
        }
        if (level <= gridLine.End.Z)
        {
          level = gridLine.End.Z;
        }
      }
      // The level found is stored under the default caption, while the current level itself is set
      // to 0.
      mModel.Grid.GridLevels.Add(StruCadSystemStrings.DefaultCaption, level);
      mModel.Grid.CurrentLevel = 0.0;

      mReader.Close();
      return mModel;
    }

    #endregion

    #region Private methods

    /// <summary>
    /// Registers the built-in attributes by name. ReadBody, ReadCurve, ReadAssembly and GetBoltBody
    /// fetch them with these same strings, so a name changed here must change there too.
    /// Localisation runs after all are added.
    /// </summary>
    private void CreateAttributeDefinitions()
    {
      mModel.AddAttributeDefinition("MemberNumber", typeof(int));
      mModel.AddAttributeDefinition("JointNumber", typeof(int));
      mModel.AddAttributeDefinition("BodyType", typeof(Body.BodyType));
      mModel.AddAttributeDefinition("Mark", typeof(string));
      mModel.AddAttributeDefinition("Grade", typeof(string));
      mModel.AddAttributeDefinition("StockSize", typeof(string));
      mModel.AddAttributeDefinition("Length", typeof(Length));
      mModel.AddAttributeDefinition("NumberInX", typeof(int));
      mModel.AddAttributeDefinition("PitchInX", typeof(Length));
      mModel.AddAttributeDefinition("NumberInY", typeof(int));
      mModel.AddAttributeDefinition("PitchInY", typeof(Length));
      mModel.AddAttributeDefinition("BoltDiameter", typeof(Length));
      mModel.AddAttributeDefinition("Grip", typeof(Length));
      mModel.AddAttributeDefinition("BoltType", typeof(string));
      mModel.AddAttributeDefinition("HoldingDownSpec", typeof(string));
      mModel.AddAttributeDefinition("WeldSize", typeof(Length));
      mModel.AddAttributeDefinition("Drawing", typeof(string));
      mModel.AddAttributeDefinition("ShaftDrawing", typeof(string)); //for drawings for the shafts of holding down bolts
      mModel.AddAttributeDefinition("Ownership", typeof(OwnershipType));
      mModel.AddAttributeDefinition("AssemblyMark", typeof(string));
      mModel.AddAttributeDefinition("Layer", typeof(string));
      LocaliseAttributeStrings(mModel);
    }

    /// <summary>
    /// Reuses a user definition of that name with a null Key, so the same attribute name on many
    /// bodies shares one definition. New ones are typed as string.
    /// </summary>
    private AttributeDefinition GetOrCreateUserAttributeDefinition(string attributeName)
    {
      AttributeDefinition ad = mModel.AttributeDefinitions.FirstOrDefault(x => x.Name == attributeName && x.Key == null);
      if (ad == null)
      {
        ad = mModel.AddUserAttributeDefinition(attributeName, typeof(string));
      }
      return ad;
    }

    /// <summary>
    /// The format is either an integer containing ARGB values, or three single precision values of the range [0,1] containing 
    /// RGB values.  Alpha is set to full strength (i.e. 255).
    /// </summary>
    /// <param name="fromInteger"></param>
    /// <returns></returns>
    private Color ReadColor(bool fromInteger)
    {
      if (fromInteger)
      {
        return Color.FromArgb(mReader.ReadInt32());
      }

      Vector3 rgb = Vector3SerialisationHelper.ReadVector3Single(mReader);
      return Color.FromArgb((byte)(rgb.X * 255.0), (byte)(rgb.Y * 255.0), (byte)(rgb.Z * 255.0));
    }

    /// <summary>
    /// An Int16 length prefix, then that many one-byte chars; a length of 0 gives an empty string.
    /// </summary>
    private string ReadString()
    {
      Int16 stringLength = mReader.ReadInt16();
      return new String(mReader.ReadChars(stringLength));
    }

    /// <summary>
    /// The ground plane value is read only to keep the stream aligned.
    /// </summary>
    private void ReadGroundPlane()
    {
      double dummy = mReader.ReadDouble();
    }

    /// <summary>
    /// An Int32 count, then a symbol and a single-precision position for each clash. Every record
    /// is read even when clashes are not imported, to keep the following bytes aligned.
    /// </summary>
    private void ReadClash()
    {
      INTORIG numClashes = mReader.ReadInt32();
      for (INTORIG i = 0; i < numClashes; ++i)
      {
        string clashSymbol = ReadString();
        Vector3 position = Vector3SerialisationHelper.ReadVector3Single(mReader);
        StruWalkerClash.ClashType type;
        if (!mClashTypes.TryGetValue(clashSymbol, out type))
        {
          type = StruWalkerClash.ClashType.Hard;
        }

        bool import = true;
        if (mSelectionResult.HasValue)
        {
          import = mSelectionResult.Value.ImportClashes;
        }
        if (import)
          mModel.Clashes.Add(new StruWalkerClash(type, position));
      }
    }

    /// <summary>
    /// Only the camera survives from this section; colours and bytes are read to move past them.
    /// Versions above 3 store colours as Int32 and add extra byte and colour pairs, and versions
    /// above 1 add one more colour. Version 4 reads colour, byte, colour, colour, byte, colour,
    /// colour, colour, byte, colour, then four Int16 values.
    /// </summary>
    private void ReadView()
    {
      ReadColor(mFileVersion > 3);
      if (mFileVersion > 3) // Old OPS.
      {
        mReader.ReadByte();
        ReadColor(mFileVersion > 3);
        ReadColor(mFileVersion > 3);
      }

      mReader.ReadByte();
      ReadColor(mFileVersion > 3);
      ReadColor(mFileVersion > 3);
      if (mFileVersion > 1)
      {
        ReadColor(mFileVersion > 3);
        if (mFileVersion > 3) // Old OPS.
        {
          mReader.ReadByte();
          ReadColor(mFileVersion > 3);
        }
      }

      mReader.ReadInt16();
      mReader.ReadInt16();
      mReader.ReadInt16();
      mReader.ReadInt16();

      Vector3 eye = Vector3SerialisationHelper.ReadVector3Single(mReader);
      Vector3 lookat = Vector3SerialisationHelper.ReadVector3Single(mReader);
      Vector3 up = Vector3SerialisationHelper.ReadVector3Single(mReader);

      float horzAngle = mReader.ReadSingle();
      float vertAngle = mReader.ReadSingle();
      float rollAngle = mReader.ReadSingle(); // unused.
      mReader.ReadSingle(); // unused.

      // The camera is fitted to the model's bounding box at this moment, so only bodies read
      // before the 'v' section count towards it.
      mCamera = Factory.CreateCamera();
      mCamera.Initialize(eye, lookat, up, horzAngle, vertAngle, mModel.BoundingBox);
    }

    /// <summary>
    /// An assembly mark, then member numbers ending at -1. Numbers whose member has not been read
    /// yet are skipped, a member listed twice is added once, and each member added is tagged with
    /// the assembly mark.
    /// </summary>
    private void ReadAssembly()
    {
      Assembly assembly = new Assembly(mModel);
      string assemblyMark = ReadString();
      assembly.SetAttribute("Mark", assemblyMark);
      assembly.SetAttribute("BodyType", Body.BodyType.Assembly);

      while (true)
      {
        int memberNumber = mReader.ReadInt32();
        if (memberNumber == -1)
        {
          break;
        }

        Entity memberEntity;
        if (mEntitiesByMembersNumber.TryGetValue(memberNumber, out memberEntity))
        {
          if (!assembly.Entities.Contains(memberEntity))
          {
            memberEntity.SetAttribute("AssemblyMark", assemblyMark);
            assembly.AddEntity(memberEntity);
          }
        }
      }

      mModel.AddAssembly(assembly);
    }

    /// <summary>
    /// Merges the listed member entities into one entity named by the curve. Their solids are
    /// combined in world space, their children and member numbers move to the new entity, and the
    /// originals are removed from the model.
    /// </summary>
    private void ReadCurve()
    {
      string name = ReadString();
      List<Entity> memberEntities = new List<Entity>();
      while (true)
      {
        int memberNumber = mReader.ReadInt32();
        if (memberNumber == -1)
        {
          break;
        }

        Entity memberEntity;
        if (mEntitiesByMembersNumber.TryGetValue(memberNumber, out memberEntity))
        {
          memberEntities.Add(memberEntity);
        }
      }

      BrepSolid combinedSolid = new BrepSolid();
      foreach (Entity entity in memberEntities)
      {
        var solid = entity.Body.SourceSolid;

        BrepSolid brepSolid;

        // A compressed solid is expanded with the argument 16. A solid of any other kind is left
        // out of the merged body.
        if (solid is CompressedBrepSolid)
        {
          brepSolid = ((CompressedBrepSolid)solid).ExtractBrepSolid(16);
        }
        else if (solid is BrepSolid)
        {
          brepSolid = (BrepSolid)solid;
        }
        else
        {
          continue;
        }
        
        // Cloned so the original entity's solid is not moved. The entity transform is baked into
        // the copy, which lets the merged entity use the identity matrix.
        brepSolid = brepSolid.Clone() as BrepSolid;
        brepSolid.TransformLocalToGlobal(entity.EntityTransform);

        foreach (Lump lump in brepSolid.LumpList)
        {
          combinedSolid.AddLump(lump.Clone() as Lump);
        }
      }

      // Nothing changes when no lumps were collected. Otherwise the first listed entity that was
      // found supplies the attributes, colour and display flags.
      if (combinedSolid.LumpList.Count > 0)
      {
        Entity firstEntity = memberEntities[0];
        Body body = new Body(mModel, combinedSolid, true, 0);
        foreach (var attribute in firstEntity.Body.Attributes)
        {
          body.Attributes.Add(attribute);
        }

        // The copied Mark is replaced by the curve name.
        body.SetAttribute("Mark", name);

        Entity newEntity = new Entity(mModel, body, Matrix4.Identity);
        // Entity attributes already on the new entity are kept; only missing keys are copied.
        foreach (var attribute in firstEntity.Attributes)
        {
          if (!newEntity.Attributes.ContainsKey(attribute.Key))
          {
            newEntity.Attributes.Add(attribute);
          }
        }

        // With a selection result the member colour is applied whatever its layer-colour setting
        // says, and members may be left out of the model.
        bool import = true;
        if (mSelectionResult.HasValue)
        {
          import = mSelectionResult.Value.ImportMembers;
          newEntity.SetInitialColor(mSelectionResult.Value.MemberColor);
        }
        else
        {
          newEntity.SetInitialColor(firstEntity.DisplayColor);
        }

        newEntity.DisplayFlags = firstEntity.DisplayFlags;
        newEntity.SetDisplayDefaults();

        if (import)
          mModel.AddEntity(newEntity);

        // Done even when the merged entity was not imported. Later bodies and assemblies that name
        // any merged member number then attach to the merged entity.
        foreach (Entity memberEntity in memberEntities)
        {
          foreach (var childEntity in memberEntity.GetChildEntities(false))
          {
            childEntity.ParentEntity = newEntity;
          }

          int memberNumber;
          if (memberEntity.GetAttribute("MemberNumber", out memberNumber))
          {
            mEntitiesByMembersNumber[memberNumber] = newEntity;
          }
        }
        mModel.RemoveEntities(memberEntities);
      }
    }

    /// <summary>
    /// Resolves the stored path against the .bsw file's folder; for a file in jobs/site and a value
    /// of ../dwg the result is jobs/dwg. A value that is already absolute is kept by Path.Combine.
    /// </summary>
    private void ReadDrawingsLoc()
    {
      mDrawingsLocation = ReadString();
      mDrawingsLocation = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(mFileName), mDrawingsLocation));
      if (mFileVersion > 2)
      {
        mShaftPrefix = ReadString();
      }
    }

    /// <summary>
    /// A display-flags byte and a float colour, then 'g' records of name, start and end. The loop
    /// stops at the first other character.
    /// </summary>
    private void ReadGrid()
    {
      // Displayed flags, unused by Walker.
      mReader.ReadByte();

      ReadColor(false);

      while (mReader.ReadChar() == 'g')
      {
        string name = ReadString();
        Vector3 start = Vector3SerialisationHelper.ReadVector3Single(mReader);
        Vector3 end = Vector3SerialisationHelper.ReadVector3Single(mReader);

        bool import = true;
        if (mSelectionResult.HasValue)
        {
          import = mSelectionResult.Value.ImportGrids;
        }
        if (import)
          mModel.Grid.AddGridLine(name, start, end);
      }
      // Steps back over the tag that ended the loop, so the main loop reads it as the next
      // section.
      mReader.BaseStream.Position--;
    }

    /// <summary>
    /// Reads the fixed fields for one body type, then optional tagged blocks in the order A
    /// (attributes), O (local axes), D (display), then the topology. It builds or reuses a Body and
    /// wraps it in an Entity. The stream is left at the first tag after the body.
    /// </summary>
    private void ReadBody()
    {
      char bodyType = mReader.ReadChar();
      AttributeCollection bodyAttributes = new AttributeCollection();
      AttributeCollection entityAttributes = new AttributeCollection();
      Body.BodyType type;
      string mark = null;
      int memberNumber = -1;

      // Every entity starts with an empty file-attachment list.
      entityAttributes[mModel.GetAttributeDefinition("FileAttachments")] = new FileListAttribute();
      switch (bodyType)
      {
        case 'M': // Member
          {
            type = Body.BodyType.Member;
            // Members keep their number as an entity attribute. The other types store it in
            // memberNumber instead, so it can be used to find their parent member.
            entityAttributes[mModel.GetAttributeDefinition("MemberNumber")] = mReader.ReadInt32();
            bodyAttributes[mModel.GetAttributeDefinition("StockSize")] = ReadString();
            mark = ReadString();
            if (mFileVersion > 1)
            {
              bodyAttributes[mModel.GetAttributeDefinition("Grade")] = ReadString();
            }
            break;
          }
        case 'C': // Joint
          {
            type = Body.BodyType.Cleat;
            entityAttributes[mModel.GetAttributeDefinition("JointNumber")] = mReader.ReadInt32();
            memberNumber = mReader.ReadInt32();
            bodyAttributes[mModel.GetAttributeDefinition("StockSize")] = ReadString();
            mark = ReadString();
            if (mFileVersion > 1)
            {
              bodyAttributes[mModel.GetAttributeDefinition("Grade")] = ReadString();
            }
            // A negative member number marks a coupler part, and its absolute value still names
            // the member; -12 becomes member 12 with Ownership Coupler.
            if (memberNumber < 0)
            {
              memberNumber = -memberNumber;
              bodyAttributes[mModel.GetAttributeDefinition("Ownership")] = OwnershipType.Coupler;
            }
            break;
          }
        case 'P': // plate zero offset
          {
            type = Body.BodyType.Plate;
            entityAttributes[mModel.GetAttributeDefinition("JointNumber")] = mReader.ReadInt32();
            memberNumber = mReader.ReadInt32();
            mark = ReadString();
            bodyAttributes[mModel.GetAttributeDefinition("StockSize")] = ReadString();
            if (mFileVersion > 1)
            {
              bodyAttributes[mModel.GetAttributeDefinition("Grade")] = ReadString();
            }
            bodyAttributes[mModel.GetAttributeDefinition("Length")] = (Length)(double)mReader.ReadSingle();
            if (memberNumber < 0)
            {
              memberNumber = -memberNumber;
              bodyAttributes[mModel.GetAttributeDefinition("Ownership")] = OwnershipType.Coupler;
            }
            break;
          }
        case 'B': // Bolt
          {
            type = Body.BodyType.Bolt;
            entityAttributes[mModel.GetAttributeDefinition("JointNumber")] = mReader.ReadInt32();
            memberNumber = mReader.ReadInt32();
            bodyAttributes[mModel.GetAttributeDefinition("BoltDiameter")] = (Length)(double)mReader.ReadSingle();
            bodyAttributes[mModel.GetAttributeDefinition("Grip")] = (Length)(double)mReader.ReadSingle();
            bodyAttributes[mModel.GetAttributeDefinition("Length")] = (Length)(double)mReader.ReadSingle();
            bodyAttributes[mModel.GetAttributeDefinition("Grade")] = ReadString();
            bodyAttributes[mModel.GetAttributeDefinition("BoltType")] = ReadString();

            // An empty spec adds no attribute, which GetBoltBody then compares as an empty string.
            string holdingDownGrade = ReadString();
            if (holdingDownGrade != string.Empty)
            {
              bodyAttributes[mModel.GetAttributeDefinition("HoldingDownSpec")] = holdingDownGrade;
            }

            // Bolt counts are stored as Int16 and widened to int.
            bodyAttributes[mModel.GetAttributeDefinition("NumberInX")] = (INTORIG)mReader.ReadInt16();
            bodyAttributes[mModel.GetAttributeDefinition("NumberInY")] = (INTORIG)mReader.ReadInt16();
            bodyAttributes[mModel.GetAttributeDefinition("PitchInX")] = (Length)(double)mReader.ReadSingle();
            bodyAttributes[mModel.GetAttributeDefinition("PitchInY")] = (Length)(double)mReader.ReadSingle();
            break;
          }
        case 'W': // Weld
          {
            type = Body.BodyType.Weld;
            entityAttributes[mModel.GetAttributeDefinition("JointNumber")] = mReader.ReadInt32();
            memberNumber = mReader.ReadInt32();
            bodyAttributes[mModel.GetAttributeDefinition("Grade")] = ReadString();
            bodyAttributes[mModel.GetAttributeDefinition("WeldSize")] = (Length)(double)mReader.ReadSingle();
            // Welds are always marked as couplers and never carry a mark.
            bodyAttributes[mModel.GetAttributeDefinition("Ownership")] = OwnershipType.Coupler;
            break;
          }
        default:
          {
            throw new BswImportException("Unrecognised body type: " + bodyType);
          }
      }

      bodyAttributes[mModel.GetAttributeDefinition("BodyType")] = type;
      if (mark != null)
      {
        // The placeholder marks listed here, compared in lower case, are dropped. Such bodies are
        // neither stored nor looked up by mark.
        if (mark == "-" || mark.ToLower() == "dummy" || mark.ToLower() == "虚拟物体" || mark.ToLower() == "мнимый" || mark.ToLower() == "fittizio")
        {
          mark = null;
        }
        else
        {
          bodyAttributes[mModel.GetAttributeDefinition("Mark")] = mark;
        }
      }

      // Body attributes.
      char section = mReader.ReadChar();
      while (section == 'A')
      {
        string attrName = ReadString();
        string attrValue = ReadString();
        AttributeDefinition ad;
        // The layer caption goes to the built-in Layer attribute; any other name gets a user
        // definition.
        if (attrName == StruCadSystemStrings.LayerCaption)
        {
          ad = mModel.GetAttributeDefinition("Layer");
        }
        else
        {
          ad = GetOrCreateUserAttributeDefinition(attrName);
        }

        // The literal value "null" sets no attribute, though its definition has already been
        // created.
        if (attrValue != "null")
        {
          entityAttributes[ad] = attrValue;
        }
        section = mReader.ReadChar();
      }

      // World Reference System
      Matrix4 entityTransform = Matrix4.Identity;
      // Each 'O' block must be followed by 'X' and 'Y' tags. The z axis is derived from the x and
      // y axes rather than stored, and when there are several blocks the last one wins.
      while (section == 'O')
      {
        Vector3 origin = Vector3SerialisationHelper.ReadVector3Single(mReader);
        if (mReader.ReadChar() != 'X')
        {
          throw new BswImportException("Error reading local coordinates");
        }

        Vector3 xAxis = Vector3SerialisationHelper.ReadVector3Single(mReader);
        if (mReader.ReadChar() != 'Y')
        {
          throw new BswImportException("Error reading local coordinates");
        }

        Vector3 yAxis = Vector3SerialisationHelper.ReadVector3Single(mReader);
        Vector3 zAxis = xAxis * yAxis;
        entityTransform.Matrix3 = Matrix3.AxesRotation(xAxis, yAxis, zAxis);
        entityTransform.Translation = origin;

        section = mReader.ReadChar();
      }

      // Display attributes.
      Color displayColor = Color.White;
      // Without a 'D' block both edges and faces are shown (3). In the switch below bit 1 shows
      // edges and bit 2 shows faces.
      int displayFlags = 3;
      while (section == 'D')
      {
        displayFlags = mReader.ReadByte();
        displayColor = ReadColor(false);
        section = mReader.ReadChar();
      }

      // Topology.
      BrepSolid solid = ReadSolid(ref section);

      Body body = null;
      // A solid without vertices means this body reuses geometry read earlier, found by its mark
      // or by its bolt attributes.
      if (solid.VertexList.FirstOrDefault() != null)
      {
        body = new Body(mModel, solid, true, 0);
        foreach (var attribute in bodyAttributes)
        {
          body.Attributes.Add(attribute.Key, attribute.Value);
        }

        switch (type)
        {
          case Body.BodyType.Member:
            if (mark != null)
            {
              // Dictionary.Add throws ArgumentException when a second member with geometry uses
              // the same mark.
              mMembers.Add(mark, body);
            }
            break;
          case Body.BodyType.Plate:
            if (mark != null)
            {
              mPlates.Add(mark, body);
            }
            break;
          case Body.BodyType.Cleat:
            if (mark != null)
            {
              mCleats.Add(mark, body);
            }
            break;
          case Body.BodyType.Bolt:
            // The body registered here is only a template; the entity gets the replicated pattern
            // body that GetBoltBody returns below.
            mIndividualBolts.Add(body, solid);
            break;
        }
      }

      // Entity attributes.
      if (type == Body.BodyType.Bolt)
      {
        // Every bolt goes through GetBoltBody, which returns an existing pattern or builds one. It
        // returns null when no single bolt with matching attributes has been read yet.
        body = GetBoltBody(bodyAttributes);
      }
      else if (body == null && mark != null)
      {
        // A mark is only set for members, cleats and plates, so FindBody is reached only with
        // those types.
        body = FindBody(type, mark);
      }
      
      // With no body the entity is skipped, but all of its bytes have already been consumed.
      if (body != null)
      {
        bool import = true;
        Color? colorToApply = null;
        if (mSelectionResult.HasValue)
        {
          switch (type)
          {
            case Body.BodyType.Bolt:
              import = mSelectionResult.Value.ImportBolts;
              colorToApply = mSelectionResult.Value.BoltColor;
              break;
            case Body.BodyType.Cleat:
              import = mSelectionResult.Value.ImportCleats;
              colorToApply = mSelectionResult.Value.CleatColor;
              break;
            case Body.BodyType.Member:
              import = mSelectionResult.Value.ImportMembers;
              colorToApply = mSelectionResult.Value.MemberColor;
              break;
            case Body.BodyType.Plate:
              import = mSelectionResult.Value.ImportPlates;
              colorToApply = mSelectionResult.Value.PlateColor;
              break;
            case Body.BodyType.Weld:
              import = mSelectionResult.Value.ImportWelds;
              colorToApply = mSelectionResult.Value.WeldColor;
              break;
          }
        }
        else
        {
          // Without a selection result only the bolt and weld exclusions apply, and the file
          // colours stay.
          switch (type)
          {
            case Body.BodyType.Bolt:
              import = !mExcludeBolts;
              break;
            case Body.BodyType.Weld:
              import = !mExcludeWelds;
              break;
          }
        }

        Entity entity = new Entity(mModel, body, entityTransform);
        foreach (var attribute in entityAttributes)
        {
          entity.Attributes.Add(attribute.Key, attribute.Value);
        }

        bool useLayerColor = true;
        if (mSelectionResult.HasValue)
        {
          useLayerColor = mSelectionResult.Value.UseLayerColor;
        }        
        // The colour from the file is applied first and is replaced by the type colour only when
        // layer colours are turned off.
        entity.SetInitialColor(displayColor);
        if (!useLayerColor && colorToApply.HasValue)
        {
          entity.DisplayColor = colorToApply.Value;
        }

        switch (displayFlags)
        {
          case 0:
            entity.ShowEdges = false;
            entity.ShowFaces = false;
            break;
          case 1:
            entity.ShowEdges = true;
            entity.ShowFaces = false;
            break;
          case 2:
            entity.ShowEdges = false;
            entity.ShowFaces = true;
            break;
          case 3:
            entity.ShowEdges = true;
            entity.ShowFaces = true;
            break;
        }

        {
          // A member registers itself, replacing any earlier entity with the same number. Other
          // parts attach to the member entity read before them and get no parent if it has not
          // been read yet.
          int reorderedMemberNumber;
          if (entity.GetAttribute("MemberNumber", out reorderedMemberNumber))
          {
            mEntitiesByMembersNumber[reorderedMemberNumber] = entity;
          }
          else
          {
            Entity memberEntity;
            if (mEntitiesByMembersNumber.TryGetValue(memberNumber, out memberEntity))
            {
              entity.ParentEntity = memberEntity;
            }
          }
        }

        entity.SetDisplayDefaults();
        entity.SetDisplayDefaults();
        // The entity is registered by member number even when it is not imported, so its parts
        // still find their parent.
        if (import)
          mModel.AddEntity(entity);
      }

      // Steps back over the tag read after the topology so that the main loop dispatches it.
      mReader.BaseStream.Position--;
    }

    /// <summary>
    /// 'V' vertices use double coordinates. 'S' (straight) and 'E' (arc) edges give 1-based Int16
    /// vertex indices. 'P' (plane) and 'C' (cone) faces each hold 'L' loops of signed 1-based edge
    /// numbers ending in 0.
    /// </summary>
    private BrepSolid ReadSolid(ref char section)
    {
      BrepSolid solid = new BrepSolid();

      List<Vertex> vertices = new List<Vertex>();
      while (section == 'V')
      {
        Vector3 vertexCoords = Vector3SerialisationHelper.ReadVector3Double(mReader);
        vertices.Add(new Vertex(vertexCoords));
        section = mReader.ReadChar();
      }

      List<Edge> edges = new List<Edge>();
      while (section == 'S' || section == 'E')
      {
        TALLENEX.Shared.Geometry.SolidModel.Curve curve;
        if (section == 'S')
        {
          curve = null;
        }
        else if (section == 'E')
        {
          Vector3 centre = Vector3SerialisationHelper.ReadVector3Double(mReader);
          Vector3 axis = Vector3SerialisationHelper.ReadVector3Single(mReader);
          REALCOMP radius = mReader.ReadSingle();
          curve = new Arc(centre, axis, radius);
        }
        else
        {
          throw new BswImportException();
        }

        // Converted to 0-based, so 1 selects vertices[0]; a 0 or out-of-range index makes the list
        // throw ArgumentOutOfRangeException.
        int firstVertex = mReader.ReadInt16() - 1;
        int lastVertex = mReader.ReadInt16() - 1;

        Edge edge = new Edge(vertices[firstVertex], vertices[lastVertex], curve);
        edges.Add(edge);
        section = mReader.ReadChar();
      }

      while (section == 'P' || section == 'C')
      {
        Surface surface;
        if (section == 'P')
        {
          Vector3 normal = Vector3SerialisationHelper.ReadVector3Single(mReader);
          // Only the normal is stored; the distance is filled in from the first coedge of the loop
          // below.
          surface = new Plane(normal, 0);
        }
        else if (section == 'C')
        {
          Vector3 axisPoint = Vector3SerialisationHelper.ReadVector3Double(mReader);
          Vector3 axisDirection = Vector3SerialisationHelper.ReadVector3Single(mReader);
          REALCOMP radius = mReader.ReadSingle();
          REALCOMP angle = mReader.ReadSingle();
          // Radians to degrees; an angle of 0.5236 gives about 30.
          double alpha = angle * 180f / Math.PI;
          surface = new Cone(axisPoint, axisDirection, radius, alpha);
        }
        else
        {
          throw new BswImportException();
        }

        Face face = new Face(surface);
        section = mReader.ReadChar();
        while (section == 'L')
        {
          Loop loop = face.AddLoop();
          INTCOMP edgeNumber = mReader.ReadInt16();
          while (edgeNumber != 0)
          {
            // The sign gives the direction: 3 selects edges[2] forward, and -3 selects edges[2]
            // reversed.
            int edgeIndex = Math.Abs(edgeNumber) - 1;
            loop.AddCoedge(edges[edgeIndex], edgeNumber > 0 ? Coedge.Direction.Forward : Coedge.Direction.Reversed);
            if (loop.CoedgeList.Count == 1)
            {
              Plane plane = surface as Plane;
              if (plane != null)
              {
                Coedge coedge = loop.CoedgeList[0];
                // Set once per loop, from the start point of the loop's first coedge.
                plane.Distance = -plane.Normal % coedge.StartVertex.Position;
              }
            }

            edgeNumber = mReader.ReadInt16();
          }

          // Some files come out of Auto Strupro have the point in the wrong
          // plane.  We need this check to correct for that.
          if (surface is Cone && face.LoopList.Count == 2)
          {
            // This is the start of a cylindrical member.
            if (face.LoopList.First().CoedgeList.Count == 1 &&
              face.LoopList.First().CoedgeList[0].Edge.Curve is Arc &&
              face.LoopList.Last().CoedgeList.Count == 1 &&
              face.LoopList.Last().CoedgeList[0].Edge.Curve is Arc)
            {
              // Only reached once the second loop is complete, when both loops are single closed
              // arcs.
              Edge e1 = face.LoopList.First().CoedgeList[0].Edge;
              Edge e2 = face.LoopList.Last().CoedgeList[0].Edge;
              if (e1.StartVertex.Position == e1.EndVertex.Position &&
                e2.StartVertex.Position == e2.EndVertex.Position)
              {
                // The second arc's vertex takes the first arc's X and Y and keeps its own Z; for
                // example, (10, 20, 0) and (10.3, 19.8, 5000) give (10, 20, 5000).
                e2.StartVertex.Position = new Vector3(e1.StartVertex.Position.X, e1.StartVertex.Position.Y,
                  e2.StartVertex.Position.Z);
                e2.EndVertex.Position = new Vector3(e1.EndVertex.Position.X, e1.EndVertex.Position.Y,
                  e2.EndVertex.Position.Z);
              }              
            }
          }
          section = mReader.ReadChar();
        }

        solid.AddFace(face);
      }

      // The solid is compacted once all of its faces have been added.
      solid.CompactMemoryUsage();
      return solid;
    }

    /// <summary>
    /// Returns null when no body of that type has the mark. Types other than member, plate and
    /// cleat throw.
    /// </summary>
    public Body FindBody(Body.BodyType type, string mark)
    {
      Body matchingBody = null;
      switch (type)
      {
        case Body.BodyType.Member:
          mMembers.TryGetValue(mark, out matchingBody);
          break;
        case Body.BodyType.Plate:
          mPlates.TryGetValue(mark, out matchingBody);
          break;
        case Body.BodyType.Cleat:
          mCleats.TryGetValue(mark, out matchingBody);
          break;
        default:
          throw new BswImportException("Invalid body type");
      }

      return matchingBody;
    }

    /// <summary>
    /// Pattern bodies already built are searched first. A match needs the same body type, bolt
    /// type, grade and holding-down spec, equal counts, and grip, diameter and pitches within 0.01.
    /// If none matches, the first single bolt that agrees on type, bolt type, grade, spec, grip and
    /// diameter is replicated by this bolt's counts and pitches into a new pattern body, which is
    /// stored for reuse.
    /// </summary>
    public Body GetBoltBody(AttributeCollection bodyAttributes)
    {
      AttributeDefinition bodyTypeDef = mModel.GetAttributeDefinition("BodyType");
      AttributeDefinition boltTypeDef = mModel.GetAttributeDefinition("BoltType");
      AttributeDefinition gradeDef = mModel.GetAttributeDefinition("Grade");
      AttributeDefinition holdingDownDef = mModel.GetAttributeDefinition("HoldingDownSpec");
      AttributeDefinition gripDef = mModel.GetAttributeDefinition("Grip");
      AttributeDefinition diameterDef = mModel.GetAttributeDefinition("BoltDiameter");
      AttributeDefinition numberInXDef = mModel.GetAttributeDefinition("NumberInX");
      AttributeDefinition numberInYDef = mModel.GetAttributeDefinition("NumberInY");
      AttributeDefinition pitchInXDef = mModel.GetAttributeDefinition("PitchInX");
      AttributeDefinition pitchInYDef = mModel.GetAttributeDefinition("PitchInY");
      AttributeDefinition lengthDef = mModel.GetAttributeDefinition("Length");
      foreach (Body body in mGroupedBolts)
      {
        if (body.Attributes.TryGetValue(bodyTypeDef, default(Body.BodyType)) != bodyAttributes.TryGetValue(bodyTypeDef, default(Body.BodyType)))
          continue;
        if (body.Attributes.TryGetValue(boltTypeDef, string.Empty) != bodyAttributes.TryGetValue(boltTypeDef, string.Empty))
          continue;
        if (body.Attributes.TryGetValue(gradeDef, string.Empty) != bodyAttributes.TryGetValue(gradeDef, string.Empty))
          continue;
        if (body.Attributes.TryGetValue(holdingDownDef, string.Empty) != bodyAttributes.TryGetValue(holdingDownDef, string.Empty))
          continue;
        if (Math.Abs(body.Attributes.TryGetValue(gripDef, Length.Zero) - bodyAttributes.TryGetValue(gripDef, Length.Zero)) > 0.01)
          continue;
        if (Math.Abs(body.Attributes.TryGetValue(diameterDef, Length.Zero) - bodyAttributes.TryGetValue(diameterDef, Length.Zero)) > 0.01)
          continue;
        if (body.Attributes.TryGetValue(numberInXDef, 0) != bodyAttributes.TryGetValue(numberInXDef, 0))
          continue;
        if (body.Attributes.TryGetValue(numberInYDef, 0) != bodyAttributes.TryGetValue(numberInYDef, 0))
          continue;
        if (Math.Abs(body.Attributes.TryGetValue(pitchInXDef, Length.Zero) - bodyAttributes.TryGetValue(pitchInXDef, Length.Zero)) > 0.01)
          continue;
        if (Math.Abs(body.Attributes.TryGetValue(pitchInYDef, Length.Zero) - bodyAttributes.TryGetValue(pitchInYDef, Length.Zero)) > 0.01)
          continue;

        return body;
      }

      foreach (KeyValuePair<Body, BrepSolid> kvp in mIndividualBolts)
      {
        Body body = kvp.Key;
        if (body.Attributes.TryGetValue(bodyTypeDef, default(Body.BodyType)) != bodyAttributes.TryGetValue(bodyTypeDef, default(Body.BodyType)))
          continue;
        if (body.Attributes.TryGetValue(boltTypeDef, string.Empty) != bodyAttributes.TryGetValue(boltTypeDef, string.Empty))
          continue;
        if (body.Attributes.TryGetValue(gradeDef, string.Empty) != bodyAttributes.TryGetValue(gradeDef, string.Empty))
          continue;
        if (body.Attributes.TryGetValue(holdingDownDef, string.Empty) != bodyAttributes.TryGetValue(holdingDownDef, string.Empty))
          continue;
        if (Math.Abs(body.Attributes.TryGetValue(gripDef, Length.Zero) - bodyAttributes.TryGetValue(gripDef, Length.Zero)) > 0.01)
          continue;
        if (Math.Abs(body.Attributes.TryGetValue(diameterDef, Length.Zero) - bodyAttributes.TryGetValue(diameterDef, Length.Zero)) > 0.01)
          continue;

        // Counts and pitches come from the bolt being read; a 2 by 3 pattern at pitches 70 and 80
        // asks ReplicateSolid for that layout from the single-bolt solid.
        int numX = (int)bodyAttributes[mModel.GetAttributeDefinition("NumberInX")];
        int numY = (int)bodyAttributes[mModel.GetAttributeDefinition("NumberInY")];
        double pitchX = (Length)bodyAttributes[mModel.GetAttributeDefinition("PitchInX")];
        double pitchY = (Length)bodyAttributes[mModel.GetAttributeDefinition("PitchInY")];
        BrepSolid newSolid;
        ReplicateSolid(kvp.Value, numX, numY, pitchX, pitchY, out newSolid);
        Body matchedBody = new Body(mModel, newSolid, false, 0);
        foreach (var attribute in bodyAttributes)
        {
          matchedBody.Attributes.Add(attribute.Key, attribute.Value);
        }
        // Length is copied from the single bolt's body, not from this bolt. Length is also not
        // compared above, so later bolts that differ only in length share this pattern and its
        // length.
        matchedBody.Attributes[lengthDef] = kvp.Key.Attributes[lengthDef];
        mGroupedBolts.Add(matchedBody);

        return matchedBody;
      }

      // Returning null makes ReadBody skip this bolt's entity.
      return null;
    }

    #endregion
  }
}
