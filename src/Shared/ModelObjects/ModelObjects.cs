namespace TALLENEX.Shared.ModelObjects
{
    // Targets of the 'Entity' and 'Assembly' aliases some importers declare; the document model's own Entity and
    // Assembly (in the importers' namespace) are the types those files use.

    /// <summary>
    /// Alias target only.
    /// </summary>
    public class Entity { }

    /// <summary>
    /// Alias target only.
    /// </summary>
    public class Assembly { }
}

namespace TALLENEX.Shared.ModelObjects.PieceImplementations.Fitting
{
    /// <summary>
    /// Who makes or fixes a fitting.
    /// </summary>
    public enum OwnershipType { Shop, Field, Coupler }
}
