namespace Resources.Text;

/// <summary>
/// The scanner's name for the program's built-in string table, forwarding to ResourceStrings.
/// </summary>
internal static class ResourceStringTable
{
	internal static string GetText(int id) => global::Resources.ResourceStrings.GetString(id);
}
