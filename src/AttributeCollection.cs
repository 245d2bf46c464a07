using System;
using System.Collections.Generic;

namespace TALLENEX.Applications.StruWalker.Controls
{
    /// <summary>
    /// Attribute values by definition.
    /// </summary>
    [Serializable]
    public class AttributeCollection : Dictionary<AttributeDefinition, object>
    {
        public AttributeCollection() { }

        protected AttributeCollection(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context) { }

        /// <summary>
        /// The value, or defaultValue when it is missing or not a T.
        /// </summary>
        public T TryGetValue<T>(AttributeDefinition key, T defaultValue)
        {
            T value = defaultValue;
            TryGetValue(key, ref value);
            return value;
        }

        /// <summary>
        /// True and the value when it is there and a T; otherwise false, and the value is left as it was.
        /// </summary>
        public bool TryGetValue<T>(AttributeDefinition key, ref T value)
        {
            object found;
            if (key == null || !base.TryGetValue(key, out found) || !(found is T))
            {
                return false;
            }
            value = (T)found;
            return true;
        }

        public void Add(KeyValuePair<AttributeDefinition, object> item)
        {
            Add(item.Key, item.Value);
        }

        /// <summary>
        /// Sets the value under the definition that has the key; the model must hold that definition.
        /// </summary>
        internal void Set<T>(StruWalkerModel model, string key, T value)
        {
            AttributeDefinition definition = model.GetAttributeDefinition(key);
            if (definition == null)
            {
                throw new KeyNotFoundException("No attribute definition '" + key + "'");
            }
            this[definition] = value;
        }

        internal bool Get<T>(StruWalkerModel model, string key, out T value)
        {
            value = default(T);
            return TryGetValue(model.GetAttributeDefinition(key), ref value);
        }
    }
}
