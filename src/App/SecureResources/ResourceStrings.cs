namespace App.SecureResources;

/// <summary>
/// The licensing models' name for the program's built-in string table, forwarding to
/// Resources.ResourceStrings.
/// </summary>
internal static class ResourceStrings
{
    internal static string GetString(int id) => global::Resources.ResourceStrings.GetString(id);
}
