namespace Inventory;

/// <summary>
/// The inventory contracts' names for the program's built-in string table; both forward to
/// Resources.ResourceStrings.
/// </summary>
internal static class Messages
{
    internal static string s(int id) => global::Resources.ResourceStrings.GetString(id);

    internal static string Get(int id) => global::Resources.ResourceStrings.GetString(id);
}
