using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using StrumxDocument.Interfaces;
using TALLENEX.Shared.Geometry;

namespace TALLENEX.Applications.StruWalker.Controls
{
    /// <summary>
    /// One placed object of a model: a body at a transform, with its own attributes and display state.
    /// </summary>
    [Serializable]
    public class Entity : IEntity
    {
        private Color mInitialColor;
        private string mInstanceID;

        public Entity(StruWalkerModel model, Body body, Matrix4 transform)
        {
            ParentModel = model;
            Body = body;
            EntityTransform = transform;
            Attributes = new AttributeCollection();
            DisplayFlags = 3;
        }

        public Entity(StruWalkerModel model, Body body, Matrix4 transform, Color colour)
            : this(model, body, transform)
        {
            mInitialColor = colour;
            DisplayColor = colour;
        }

        public AttributeCollection Attributes { get; private set; }
        public Body Body { get; private set; }
        public StruWalkerModel ParentModel { get; private set; }
        public Assembly ParentAssembly { get; internal set; }
        public Entity ParentEntity { get; set; }
        public Matrix4 EntityTransform { get; set; }
        public Color DisplayColor { get; set; }
        public float Transparency { get; set; }
        public byte EdgeTransparency { get; set; }
        public bool Hidden { get; set; }

        /// <summary>
        /// Bit 0 shows the edges, bit 1 the faces.
        /// </summary>
        public int DisplayFlags { get; set; }

        public bool ShowEdges
        {
            get { return (DisplayFlags & 1) != 0; }
            set { DisplayFlags = value ? DisplayFlags | 1 : DisplayFlags & ~1; }
        }

        public bool ShowFaces
        {
            get { return (DisplayFlags & 2) != 0; }
            set { DisplayFlags = value ? DisplayFlags | 2 : DisplayFlags & ~2; }
        }

        public bool GetAttribute<T>(string key, out T value)
        {
            return Attributes.Get(ParentModel, key, out value);
        }

        /// <summary>
        /// The model must hold the key's definition.
        /// </summary>
        public void SetAttribute<T>(string key, T value)
        {
            Attributes.Set(ParentModel, key, value);
        }

        public void RemoveAttribute(string key)
        {
            AttributeDefinition definition = ParentModel.GetAttributeDefinition(key);
            if (definition != null)
            {
                Attributes.Remove(definition);
            }
        }

        /// <summary>
        /// The colour from the file or layer; SetDisplayDefaults shows it unless a display colour was chosen.
        /// </summary>
        public void SetInitialColor(Color colour)
        {
            mInitialColor = colour;
        }

        public void SetDisplayDefaults()
        {
            if (DisplayColor.IsEmpty)
            {
                DisplayColor = mInitialColor;
            }
        }

        public void SetInstanceID(string id)
        {
            mInstanceID = id;
        }

        /// <summary>
        /// The full path of the body's "CamFile", found in the model's CAM files; null when there is none.
        /// </summary>
        public string GetCamFileName()
        {
            string name = null;
            Body.GetAttribute("CamFile", ref name);
            string folder = name == null ? null : ParentModel.CamFileContainer.GetFolder(name);
            return folder == null ? null : Path.Combine(folder, name);
        }

        /// <summary>
        /// A copy of the list of the model's entities whose ParentEntity is this one (and theirs, if recursive).
        /// </summary>
        public IEnumerable<Entity> GetChildEntities(bool recursive)
        {
            List<Entity> children = ParentModel.Entities.Where(x => x.ParentEntity == this).ToList();
            return recursive ? children.Concat(children.SelectMany(x => x.GetChildEntities(true))).ToList() : children;
        }

        IBody IEntity.Body
        {
            get { return Body; }
        }

        int IEntity.Colour
        {
            get { return DisplayColor.ToArgb(); }
        }

        double[] IEntity.Transform
        {
            get { return EntityTransform.ToArray(); }
        }

        IEnumerable<KeyValuePair<string, string>> IEntity.Attributes
        {
            get { return Body.Attributes.Concat(Attributes).Select(x => new KeyValuePair<string, string>(x.Key.Name, Convert.ToString(x.Value, CultureInfo.InvariantCulture))); }
        }
    }
}
