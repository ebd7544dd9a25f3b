namespace Inventory;

/// <summary>
/// The inventory contracts' name for the program's built-in string table, forwarding to
/// Resources.ResourceStrings.
/// </summary>
internal static class Messages
{
    internal static string Get(int id) => global::Resources.ResourceStrings.GetString(id);
}
