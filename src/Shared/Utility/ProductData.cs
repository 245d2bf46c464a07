namespace TALLENEX.Shared.Utility
{
    /// <summary>
    /// The product's name, once the host has set it.
    /// </summary>
    public static class ProductData
    {
        public static bool Initialised;
        public static string ProductName;
    }
}
