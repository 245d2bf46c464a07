using System;

namespace TALLENEX.Applications.StruWalker.Controls
{
    /// <summary>
    /// Describes one attribute of a model: its key (null for a user attribute), the name shown and its data type.
    /// </summary>
    [Serializable]
    public class AttributeDefinition
    {
        /// <summary>
        /// What a definition applies to; as an int, the position definitions for parts are inserted at.
        /// </summary>
        public enum AttributeTargetType { Part = 3 }

        internal AttributeDefinition(string key, string name, Type dataType)
        {
            Key = key;
            Name = name;
            DataType = dataType;
        }

        public string Key { get; set; }
        public string Name { get; set; }
        public Type DataType { get; private set; }
    }
}
