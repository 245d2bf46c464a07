using System;

namespace TALLENEX.Applications.StruWalker.Controls
{
    /// <summary>
    /// Geometry that entities share, with its attributes (mark, size, grade ...).
    /// </summary>
    [Serializable]
    public class Body
    {
        public enum BodyType { UnkownBody, Invalid, NotSpecified, Member, Plate, Cleat, Bolt, Weld, Curve, Adviewo, Assembly, Fitting, Geometry, Other }

        private StruWalkerModel mModel;
        private BodyType mType;

        public Body(StruWalkerModel model)
            : this(model, null, false, BodyType.NotSpecified)
        {
        }

        public Body(StruWalkerModel model, object solid)
            : this(model, solid, false, BodyType.NotSpecified)
        {
        }

        public Body(StruWalkerModel model, object solid, bool valid)
            : this(model, solid, valid, BodyType.NotSpecified)
        {
        }

        /// <summary>
        /// The solid is a BrepSolid, CompressedBrepSolid or FacetedSolid; valid tells whether it is closed, which
        /// nothing here needs.
        /// </summary>
        public Body(StruWalkerModel model, object solid, bool valid, BodyType type)
        {
            mModel = model;
            SourceSolid = solid;
            mType = type;
            Attributes = new AttributeCollection();
        }

        public AttributeCollection Attributes { get; private set; }

        public object SourceSolid { get; private set; }

        /// <summary>
        /// The "BodyType" attribute when set, else the type the body was made with.
        /// </summary>
        public BodyType Type
        {
            get { return Attributes.TryGetValue(mModel.GetAttributeDefinition("BodyType"), mType); }
        }

        public bool GetAttribute<T>(string key, ref T value)
        {
            return Attributes.TryGetValue(mModel.GetAttributeDefinition(key), ref value);
        }

        public void SetAttribute<T>(string key, T value)
        {
            Attributes.Set(mModel, key, value);
        }
    }
}
