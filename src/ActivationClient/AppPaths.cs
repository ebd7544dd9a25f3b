namespace ActivationClient;

/// <summary>
/// Where the program keeps its data: the signature database beside the executable, and the
/// plug-in folder, which also takes the scan logs.
/// </summary>
internal static class AppPaths
{
    internal static string DataRoot => AppContext.BaseDirectory;

    internal static string PluginsFolder => Path.Combine(DataRoot, "plugins");
}
