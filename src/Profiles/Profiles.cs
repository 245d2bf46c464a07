/*
 * Describes steel cross-sections as a base class that holds only a name, with one subclass per
 * shape adding its own settable dimensions. The name is fixed by the constructor because its
 * setter is private, while every dimension starts at 0 until set and is never checked against the
 * others. Each class carries [Serializable] itself, because the attribute is not inherited and
 * binary serialisation needs it on every type in the hierarchy.
 */
using System;

namespace TALLENEX.Applications.StruWalker.Controls.Profiles
{
    /// <summary>
    /// A named cross-section that a model's parts are made from; dimensions in mm, slopes as tangents.
    /// </summary>
    [Serializable]
    public class Profile
    {
        /// <summary>
        /// The name is stored as given, with no check for null or empty.
        /// </summary>
        public Profile(string name)
        {
            Name = name;
        }

        /// <summary>
        /// The section's name, e.g. "HEA200".
        /// </summary>
        public string Name { get; private set; }
    }

    /// <summary>
    /// A rectangular hollow section.
    /// </summary>
    [Serializable]
    public class RHSProfile : Profile
    {
        public RHSProfile(string name)
            : base(name)
        {
        }

        public double Height { get; set; }
        public double Width { get; set; }
        public double Thickness { get; set; }
        public double InnerFilletRadius { get; set; }
        /// <summary>
        /// Inner and outer radii are set separately; neither is derived from Thickness.
        /// </summary>
        public double OuterFilletRadius { get; set; }
    }

    /// <summary>
    /// A circular hollow section.
    /// </summary>
    [Serializable]
    public class CHSProfile : Profile
    {
        public CHSProfile(string name)
            : base(name)
        {
        }

        /// <summary>
        /// A radius, not a diameter: a 60.3 mm tube has OuterRadius 30.15.
        /// </summary>
        public double OuterRadius { get; set; }
        public double Thickness { get; set; }
    }

    /// <summary>
    /// An I section.
    /// </summary>
    [Serializable]
    public class IProfile : Profile
    {
        public IProfile(string name)
            : base(name)
        {
        }

        public double Depth { get; set; }
        public double Width { get; set; }
        public double FlangeThickness { get; set; }
        public double WebThickness { get; set; }
        public double FilletRadius { get; set; }
    }

    /// <summary>
    /// A T section.
    /// </summary>
    [Serializable]
    public class TProfile : Profile
    {
        public TProfile(string name)
            : base(name)
        {
        }

        public double Depth { get; set; }
        public double FlangeWidth { get; set; }
        public double WebThickness { get; set; }
        public double FlangeThickness { get; set; }
        public double FilletRadius { get; set; }
        public double FlangeEdgeRadius { get; set; }
        /// <summary>
        /// A tangent, so a slope of 0.08 rises 8 mm over 100 mm of flange.
        /// </summary>
        public double FlangeSlope { get; set; }
    }

    /// <summary>
    /// An angle (L section).
    /// </summary>
    [Serializable]
    public class LProfile : Profile
    {
        public LProfile(string name)
            : base(name)
        {
        }

        public double Depth { get; set; }
        public double Width { get; set; }
        public double Thickness { get; set; }
        public double FilletRadius { get; set; }
        public double EdgeRadius { get; set; }
        public double LegSlope { get; set; }
    }

    /// <summary>
    /// A channel (U section).
    /// </summary>
    [Serializable]
    public class UProfile : Profile
    {
        public UProfile(string name)
            : base(name)
        {
        }

        /// <summary>
        /// UProfile lists FlangeWidth before Depth, unlike IProfile and TProfile; properties are
        /// set by name, so the order has no effect.
        /// </summary>
        public double FlangeWidth { get; set; }
        public double Depth { get; set; }
        public double WebThickness { get; set; }
        public double FlangeThickness { get; set; }
        public double FilletRadius { get; set; }
        public double EdgeRadius { get; set; }
        public double FlangeSlope { get; set; }
    }
}
