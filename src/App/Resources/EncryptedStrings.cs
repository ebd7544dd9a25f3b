namespace App.Resources;

/// <summary>
/// The client's name for the program's built-in string table, forwarding to
/// Resources.ResourceStrings.
/// </summary>
internal static class EncryptedStrings
{
    internal static string Lookup(int id) => global::Resources.ResourceStrings.GetString(id);
}
