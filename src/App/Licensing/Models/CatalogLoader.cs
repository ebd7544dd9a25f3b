namespace App.Licensing.Models;

/// <summary>
/// Maps help IDs to immutable display entries without exposing feature-services or WPF types.
/// </summary>
public static partial class CatalogLoader
{
    /// <summary>
    /// Identifies the expected format of the embedded help content; it is a compile-time constant,
    /// so other assemblies bake in its value.
    /// </summary>
    public const string Schema = "syvirio.free-help.en.v1";

    /// <summary>
    /// Loads the embedded help map. The helper never falls back to mutable culture files at runtime.
    /// </summary>
    public static HelpCatalog LoadCatalog()
    {
        // Content always comes from the embedded resource, never from files on disk.
        return ParseCatalog(BoundedCatalogReader.ReadCatalogResource());
    }
}
