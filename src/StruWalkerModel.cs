using System;
using System.Collections.Generic;
using System.Linq;
using TALLENEX.Shared.Geometry;
using TALLENEX.Shared.Geometry.SolidModel;
using TALLENEX.Shared.Utility;

namespace TALLENEX.Applications.StruWalker.Controls
{
    /// <summary>
    /// One imported model: its entities, assemblies, attribute definitions, grid and clashes.
    /// </summary>
    [Serializable]
    public class StruWalkerModel
    {
        public enum ModelSource { BSW, DWG, Graitec, IModel, MBS, Physical, SDSTwo, Walk }

        public StruWalkerModel(ModelSource source)
        {
            Source = source;
            ModelScale = Vector3.One;
            ModelTransform = Matrix4.Identity;
            Entities = new List<Entity>();
            Assemblies = new List<Assembly>();
            AttributeDefinitions = new List<AttributeDefinition>();
            Clashes = new List<StruWalkerClash>();
            Annotations = new List<object>();
            Grid = new Grid();
            DrawingsContainer = new DrawingsContainer();
            CamFileContainer = new CamFileContainer();
            // The built-in definitions every model holds.
            AddAttributeDefinition("Model", typeof(string));
            AddAttributeDefinition("FileAttachments", typeof(FileListAttribute));
            AddAttributeDefinition("LinkAttachments", typeof(FileListAttribute));
        }

        public ModelSource Source { get; set; }
        public string Name { get; set; }
        public string Identifier { get; set; }
        public bool DataValidityUncertain { get; set; }
        public Vector3 ModelScale { get; set; }
        public Matrix4 ModelTransform { get; set; }
        public List<Entity> Entities { get; private set; }
        public List<Assembly> Assemblies { get; private set; }
        public List<AttributeDefinition> AttributeDefinitions { get; private set; }
        public List<StruWalkerClash> Clashes { get; private set; }
        public List<object> Annotations { get; private set; }
        public Grid Grid { get; private set; }
        public DrawingsContainer DrawingsContainer { get; private set; }
        public CamFileContainer CamFileContainer { get; private set; }

        /// <summary>
        /// The box round the entities' solids where they are placed; not defined while there are none.
        /// </summary>
        public Box BoundingBox
        {
            get
            {
                Box bounds = new Box();
                foreach (Entity entity in Entities)
                {
                    BrepSolid brep = entity.Body.SourceSolid as BrepSolid;
                    FacetedSolid faceted = entity.Body.SourceSolid as FacetedSolid;
                    if (brep != null)
                    {
                        bounds.Expand(brep.GetBoundingBox(entity.EntityTransform));
                    }
                    else if (faceted != null)
                    {
                        bounds.Expand(faceted.GetBoundingBox(entity.EntityTransform));
                    }
                }
                return bounds;
            }
        }

        public void AddEntity(Entity entity)
        {
            Entities.Add(entity);
        }

        public void RemoveEntity(Entity entity)
        {
            Entities.Remove(entity);
        }

        public void RemoveEntities(IEnumerable<Entity> entities)
        {
            HashSet<Entity> remove = new HashSet<Entity>(entities);
            Entities.RemoveAll(remove.Contains);
        }

        public void AddAssembly(Assembly assembly)
        {
            Assemblies.Add(assembly);
        }

        /// <summary>
        /// A system definition: its key is also its name until LocaliseAttributeStrings names it.
        /// </summary>
        public AttributeDefinition AddAttributeDefinition(string key, Type dataType)
        {
            return InsertAttributeDefinition(AttributeDefinitions.Count, key, dataType, false);
        }

        /// <summary>
        /// As AddAttributeDefinition, at a position in the list; the flag is not used.
        /// </summary>
        public AttributeDefinition InsertAttributeDefinition(int index, string key, Type dataType, bool flag)
        {
            AttributeDefinition definition = new AttributeDefinition(key, key, dataType);
            AttributeDefinitions.Insert(index, definition);
            return definition;
        }

        /// <summary>
        /// A user definition: it has a name and no key.
        /// </summary>
        public AttributeDefinition AddUserAttributeDefinition(string name, Type dataType)
        {
            AttributeDefinition definition = new AttributeDefinition(null, name, dataType);
            AttributeDefinitions.Add(definition);
            return definition;
        }

        public AttributeDefinition GetAttributeDefinition(string key)
        {
            return AttributeDefinitions.FirstOrDefault(x => x.Key == key);
        }

        public AttributeDefinition GetAttributeDefinitionByName(string name)
        {
            return AttributeDefinitions.FirstOrDefault(x => x.Name == name);
        }

        public void DeleteAttributeDefinition(AttributeDefinition definition)
        {
            AttributeDefinitions.Remove(definition);
        }

        // The model raises no change notifications, so a batch of edits needs no work at its start or end.
        public void BeginModelUpdate()
        {
        }

        public void EndModelUpdate()
        {
        }

        /// <summary>
        /// The named sections the model's parts are made from, one per name.
        /// </summary>
        public List<TALLENEX.Applications.StruWalker.Controls.Profiles.Profile> Profiles
        {
            get { return mProfiles ?? (mProfiles = new List<TALLENEX.Applications.StruWalker.Controls.Profiles.Profile>()); }
        }

        private List<TALLENEX.Applications.StruWalker.Controls.Profiles.Profile> mProfiles;

        /// <summary>
        /// Adds a section unless one of its name is there already.
        /// </summary>
        public void AddProfile(TALLENEX.Applications.StruWalker.Controls.Profiles.Profile profile)
        {
            if (!Profiles.Any(x => x.Name == profile.Name))
            {
                Profiles.Add(profile);
            }
        }
    }
}
