using System.Collections.Generic;

namespace StrumxDocument.Interfaces
{
    /// <summary>
    /// A document as the Strumx writer reads it: its name and models.
    /// </summary>
    public interface IDocument
    {
        /// <summary>
        /// The document's name.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// The models.
        /// </summary>
        IEnumerable<IModel> Models { get; }
    }

    /// <summary>
    /// A model: its name, placement and entities.
    /// </summary>
    public interface IModel
    {
        /// <summary>
        /// The model's name.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// The model's transform, 16 numbers column by column.
        /// </summary>
        double[] Transform { get; }

        /// <summary>
        /// The entities.
        /// </summary>
        IEnumerable<IEntity> Entities { get; }
    }

    /// <summary>
    /// A placed body with its colour and attributes.
    /// </summary>
    public interface IEntity
    {
        /// <summary>
        /// The body placed; entities may share one.
        /// </summary>
        IBody Body { get; }

        /// <summary>
        /// The display colour as ARGB.
        /// </summary>
        int Colour { get; }

        /// <summary>
        /// The entity's transform, 16 numbers column by column.
        /// </summary>
        double[] Transform { get; }

        /// <summary>
        /// The attributes of the body and the entity, by name, as text.
        /// </summary>
        IEnumerable<KeyValuePair<string, string>> Attributes { get; }
    }

    /// <summary>
    /// The shape of one or more entities.
    /// </summary>
    public interface IBody
    {
        /// <summary>
        /// The kind of part (member, plate, bolt ...).
        /// </summary>
        string Type { get; }

        /// <summary>
        /// The triangles: x y z of each vertex, its normal, and three vertex indices per triangle.
        /// </summary>
        void GetTriangles(out double[] positions, out double[] normals, out uint[] indices);
    }
}
