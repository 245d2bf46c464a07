using System;
using System.Collections.Generic;
using System.Linq;

namespace TALLENEX.Applications.StruWalker.Controls
{
    /// <summary>
    /// A group of entities shipped or built as one piece, with its own attributes.
    /// </summary>
    [Serializable]
    public class Assembly
    {
        private StruWalkerModel mModel;

        public Assembly(StruWalkerModel model)
        {
            mModel = model;
            Attributes = new AttributeCollection();
            Entities = new List<Entity>();
        }

        public AttributeCollection Attributes { get; private set; }
        public List<Entity> Entities { get; private set; }
        public Assembly ParentAssembly { get; set; }
        public string InstanceID { get; set; }

        public void AddEntity(Entity entity)
        {
            Entities.Add(entity);
            entity.ParentAssembly = this;
        }

        public void RemoveEntity(Entity entity)
        {
            Entities.Remove(entity);
            entity.ParentAssembly = null;
        }

        /// <summary>
        /// The assembly's entities other than the main part, whose "ID" attribute is mainPartId.
        /// </summary>
        public List<Entity> GetSecondaryParts(int mainPartId)
        {
            int id;
            return Entities.Where(x => !(x.GetAttribute("ID", out id) && id == mainPartId)).ToList();
        }

        public bool GetAttribute<T>(string key, out T value)
        {
            return Attributes.Get(mModel, key, out value);
        }

        public void SetAttribute<T>(string key, T value)
        {
            Attributes.Set(mModel, key, value);
        }
    }
}
