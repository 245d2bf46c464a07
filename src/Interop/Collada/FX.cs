using StruMIS.BIMReview.Interop.Collada.Types;

namespace StruMIS.BIMReview.Interop.Collada.FX.TechniqueCommon
{
    using StruMIS.BIMReview.Interop.Collada.FX.Materials;

    /// <summary>
    /// A colour (or texture) of a shading model, e.g. diffuse.
    /// </summary>
    public class CommonColorOrTextureType
    {
        /// <summary>
        /// The colour.
        /// </summary>
        public Core.Lighting.Color Color;
    }

    /// <summary>
    /// A number (or parameter) of a shading model, e.g. transparency.
    /// </summary>
    public class CommonFloatOrParameterType
    {
        /// <summary>
        /// The number.
        /// </summary>
        public SIDFloat Float;
    }

    /// <summary>
    /// The common technique of a material binding (technique_common).
    /// </summary>
    public class TechniqueCommonBindMaterial
    {
        /// <summary>
        /// The materials bound.
        /// </summary>
        public InstanceMaterialGeometry[] InstanceMaterial;
    }
}

namespace StruMIS.BIMReview.Interop.Collada.FX.Rendering
{
    using StruMIS.BIMReview.Interop.Collada.FX.TechniqueCommon;

    /// <summary>
    /// Phong shading (phong).
    /// </summary>
    public class Phong
    {
        /// <summary>
        /// The emitted colour.
        /// </summary>
        public CommonColorOrTextureType Emission;

        /// <summary>
        /// The ambient colour.
        /// </summary>
        public CommonColorOrTextureType Ambient;

        /// <summary>
        /// The diffuse colour.
        /// </summary>
        public CommonColorOrTextureType Diffuse;

        /// <summary>
        /// The specular colour.
        /// </summary>
        public CommonColorOrTextureType Specular;

        /// <summary>
        /// The transparent colour.
        /// </summary>
        public CommonColorOrTextureType Transparent;

        /// <summary>
        /// The amount of transparency.
        /// </summary>
        public CommonFloatOrParameterType Transparency;
    }
}

namespace StruMIS.BIMReview.Interop.Collada.FX.Profiles.COMMON
{
    /// <summary>
    /// The common effect profile (profile_COMMON).
    /// </summary>
    public class ProfileCOMMON
    {
        /// <summary>
        /// The profile's technique.
        /// </summary>
        public TechniqueCOMMON Technique;
    }

    /// <summary>
    /// The technique of the common profile (technique).
    /// </summary>
    public class TechniqueCOMMON
    {
        /// <summary>
        /// The technique's scoped id.
        /// </summary>
        public string SID;

        /// <summary>
        /// The shading.
        /// </summary>
        public Rendering.Phong Phong;
    }
}

namespace StruMIS.BIMReview.Interop.Collada.FX.Effects
{
    using StruMIS.BIMReview.Interop.Collada.FX.Profiles.COMMON;

    /// <summary>
    /// How a surface looks (effect).
    /// </summary>
    public class Effect
    {
        /// <summary>
        /// The effect's id.
        /// </summary>
        public string ID;

        /// <summary>
        /// The effect's name.
        /// </summary>
        public string Name;

        /// <summary>
        /// The effect's profiles.
        /// </summary>
        public ProfileCOMMON[] ProfileCOMMON;
    }

    /// <summary>
    /// A use of an effect by a material (instance_effect).
    /// </summary>
    public class InstanceEffect
    {
        /// <summary>
        /// The URL of the effect.
        /// </summary>
        public string URL;
    }
}

namespace StruMIS.BIMReview.Interop.Collada.FX.Materials
{
    using StruMIS.BIMReview.Interop.Collada.FX.Effects;

    /// <summary>
    /// A material: an effect in use (material).
    /// </summary>
    public class Material
    {
        /// <summary>
        /// The material's id.
        /// </summary>
        public string ID;

        /// <summary>
        /// The material's name.
        /// </summary>
        public string Name;

        /// <summary>
        /// The effect used.
        /// </summary>
        public InstanceEffect InstanceEffect;
    }

    /// <summary>
    /// The materials of a placed geometry (bind_material).
    /// </summary>
    public class BindMaterial
    {
        /// <summary>
        /// The binding's common technique.
        /// </summary>
        public StruMIS.BIMReview.Interop.Collada.FX.TechniqueCommon.TechniqueCommonBindMaterial TechniqueCommon;
    }

    /// <summary>
    /// A material bound to a geometry's material symbol (instance_material).
    /// </summary>
    public class InstanceMaterialGeometry
    {
        /// <summary>
        /// The symbol in the geometry.
        /// </summary>
        public string Symbol;

        /// <summary>
        /// The URL of the material.
        /// </summary>
        public string Target;
    }
}
