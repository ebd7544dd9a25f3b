namespace p;

/// <summary>
/// Short name of the program's built-in string table, forwarding to Resources.ResourceStrings.
/// </summary>
internal static class c
{
    internal static string s(int id) => global::Resources.ResourceStrings.GetString(id);
}
