using System.Reflection;
using System.Windows.Forms;
using ActivationClient;
using App.Resources;

namespace Tests;

/// <summary>
/// The window's own logic, called on the window's private helpers: the window itself can't be
/// built here, because its constructor creates the look-up services, whose workspace stops at a
/// hidden owner-identifier prefix (Contracts.cs IdentifierValidator).
/// </summary>
public class MainWindowTests
{
    /// <summary>
    /// Only private static members resolve. A wrong name fails on the null method.
    /// </summary>
    private static object? Call(string name, params object?[] arguments) =>
        typeof(MainForm).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Static)!.Invoke(null, arguments);

    [Fact]
    public void CsvRowsKeepQuotedCommasAndEscapedQuotes()
    {
        // The blank line between "\r\n" pairs yields no row, and a lone "\n" also ends a row. A
        // trailing comma adds an empty field. Doubled quotes inside quotes become one quote.
        var rows = ((IEnumerable<List<string>>)Call("ParseCsvRows", "a,\"b,c\",\"say \"\"hi\"\"\"\r\n\r\nlast,\n")!).ToList();
        Assert.Equal(2, rows.Count);
        Assert.Equal(new[] { "a", "b,c", "say \"hi\"" }, rows[0]);
        Assert.Equal(new[] { "last", "" }, rows[1]);
    }

    [Fact]
    public void ExportTextHoldsTheHeaderAndTheSelectedRowsInGridOrder()
    {
        using var grid = new DataGridView();
        grid.Columns.Add("name", "Name");
        grid.Columns.Add("verdict", "Verdict");
        grid.Rows.Add("a.exe", "IndicatorMatch");
        grid.Rows.Add("b.exe", null);
        grid.Rows.Add("c.exe", "NoKnownMatch");
        using var form = new Form();
        form.Controls.Add(grid);
        // Reading Handle creates the controls, so the selections below take effect.
        _ = form.Handle;
        grid.ClearSelection();
        // Rows are selected in the order 2, then 1, yet the output lists them in grid order.
        grid.Rows[2].Selected = true;
        grid.Rows[1].Selected = true;

        string separator = EncryptedStrings.Lookup(8893);
        string text = (string)Call("BuildSelectedRowsText", grid)!;
        // The null cell turns into empty text after the separator.
        Assert.Equal(new[] { "Name" + separator + "Verdict", "b.exe" + separator, "c.exe" + separator + "NoKnownMatch" }, text.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries));
        grid.ClearSelection();
        // With nothing selected the result is empty, not the header alone.
        Assert.Equal(string.Empty, Call("BuildSelectedRowsText", grid));
    }

    [Fact]
    public void EverySectionHasItsGroupAndPageTitle()
    {
        Type action = typeof(MainForm).GetNestedType("ButtonAction", BindingFlags.NonPublic)!;
        var groups = Enum.GetValues(action).Cast<object>().ToDictionary(value => value.ToString()!, value => Call("GroupTitle", Call("GroupFor", value))!.ToString());
        // ButtonAction has 20 values; each new one needs a group and a title.
        Assert.Equal(20, groups.Count);
        Assert.Equal(("Home", "Protect", "Analyze", "Intel", "Respond", "Manage"), (groups["Home"], groups["RansomwareGuard"], groups["Lookup"], groups["CveAlerts"], groups["Quarantine"], groups["Help"]));
        Assert.Equal("Memory Forensics", Call("PageTitle", Enum.Parse(action, "MemoryForensics")));
    }
}
