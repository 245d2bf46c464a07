using System;

namespace StruMIS.BIMReview.Interop.IFC
{
    /// <summary>
    /// An entity instance of a STEP physical file (ISO 10303-21). Equality stays by reference: the converters key
    /// dictionaries by instance.
    /// </summary>
    public abstract class StepEntity
    {
        /// <summary>
        /// The instance number, #n in the file.
        /// </summary>
        public int Number { get; set; }
    }

    /// <summary>
    /// Marks a property as the attribute at the given position (from 0, counted over the whole supertype chain) of
    /// the entity's STEP instance. Where a subtype declares a position its supertype also declares, the subtype's
    /// property takes it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class StepAttribute : Attribute
    {
        public StepAttribute(int position)
        {
            Position = position;
        }

        public int Position { get; }
    }
}
