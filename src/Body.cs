using System;
using System.Linq;
using StrumxDocument.Interfaces;
using TALLENEX.Shared.Geometry.SolidModel;
using TALLENEX.Shared.Graphics3D;

namespace TALLENEX.Applications.StruWalker.Controls
{
    /// <summary>
    /// Geometry that entities share, with its attributes (mark, size, grade ...).
    /// </summary>
    [Serializable]
    public class Body : IBody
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

        /// <summary>
        /// True for a compressed solid, whose coarser level (3) the export prefers to its finest (16).
        /// </summary>
        public bool HasMediumDetailSolid
        {
            get { return SourceSolid is CompressedBrepSolid; }
        }

        /// <summary>
        /// The triangles of the solid at the coarser level; other solids than compressed ones have one level only.
        /// </summary>
        public RenderableSolid GetMediumDetailSolid()
        {
            return GetRenderableSolid(3);
        }

        /// <summary>
        /// The triangles of the solid at the finest level; none when the body has no solid.
        /// </summary>
        public RenderableSolid GetHighDetailSolid()
        {
            return GetRenderableSolid(16);
        }

        private RenderableSolid GetRenderableSolid(int level)
        {
            return new RenderableSolid(SourceSolid as BrepSolid ?? (SourceSolid as CompressedBrepSolid)?.ExtractBrepSolid(level)
                ?? (SourceSolid as FacetedSolid)?.ConvertToBrepSolid(FacetedSolid.StitchAction.Merge));
        }

        string IBody.Type
        {
            get { return Type.ToString(); }
        }

        void IBody.GetTriangles(out double[] positions, out double[] normals, out uint[] indices)
        {
            RenderableSolid solid = GetHighDetailSolid();
            positions = solid.GetSafeVerticesList().SelectMany(x => new[] { x.X, x.Y, x.Z }).ToArray();
            normals = solid.GetSafeNormalsList().SelectMany(x => new[] { x.X, x.Y, x.Z }).ToArray();
            indices = solid.GetSafeIndicesList().ToArray();
        }
    }
}
