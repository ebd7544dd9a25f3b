using System.Diagnostics;
using System.Net;
using App.Analysis;
using App.Controls;
using VulnerabilityFeeds;

namespace ActivationClient;

/// <summary>
/// The theme that windows without their own theme notifier style with: the main window's.
/// </summary>
internal static class ResourceText
{
    internal static ThemeDefinition? Current { get; set; }
}

/// <summary>
/// The net48 form of the .NET 6 generated ApplicationConfiguration: visual styles and the default
/// text rendering, set before the first window is made.
/// </summary>
internal static class ApplicationConfiguration
{
    internal static void Initialize()
    {
        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);
    }
}

/// <summary>
/// What a batch scan covers: the running processes' executables, or the files of a chosen folder.
/// </summary>
internal enum WatchScope
{
    RunningProcesses,
    Custom
}

/// <summary>
/// Asks which targets a batch scan covers.
/// </summary>
internal sealed class LaunchModeDialog : Form
{
    private readonly RadioButton processes = new() { Text = "Running processes", Checked = true, AutoSize = true };
    private readonly RadioButton folder = new() { Text = "Files in a folder", AutoSize = true };

    internal LaunchModeDialog(ThemeDefinition palette)
    {
        Text = "Batch scan";
        FormBorderStyle = FormBorderStyle.FixedDialog;
        StartPosition = FormStartPosition.CenterParent;
        MinimizeBox = false;
        MaximizeBox = false;
        ClientSize = new Size(320, 140);
        var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(140, 100) };
        var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(225, 100) };
        processes.Location = new Point(16, 16);
        folder.Location = new Point(16, 48);
        Controls.AddRange(new Control[] { processes, folder, ok, cancel });
        AcceptButton = ok;
        CancelButton = cancel;
        ThemeApplier.ApplyTheme(this, palette, 1);
    }

    internal WatchScope SelectedOption => folder.Checked ? WatchScope.Custom : WatchScope.RunningProcesses;
}

/// <summary>
/// The files below the folder chosen in its dialog, for a batch scan.
/// </summary>
internal sealed class FolderListLoader
{
    private const int MaximumFiles = 10_000;

    internal FolderBrowserDialog Dialog { get; set; } = new();

    /// <summary>
    /// Every file below the folder, at most 10,000; folders that can't be read are passed over.
    /// </summary>
    internal IReadOnlyList<string> GetFolderPaths()
    {
        var files = new List<string>();
        var pending = new Stack<string>();
        pending.Push(Dialog.SelectedPath);
        while (pending.Count > 0 && files.Count < MaximumFiles)
        {
            string directory = pending.Pop();
            try
            {
                files.AddRange(Directory.EnumerateFiles(directory).Take(MaximumFiles - files.Count));
                foreach (string child in Directory.EnumerateDirectories(directory))
                {
                    pending.Push(child);
                }
            }
            catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
            {
            }
        }

        return files;
    }
}

/// <summary>
/// Cancels a batch scan from its progress window.
/// </summary>
internal sealed class CancelHandler
{
    internal CancellationTokenSource CancelSource { get; set; } = new();

    internal void OnCancel(object sender, EventArgs e) => CancelSource.Cancel();
}

/// <summary>
/// The row and target projections the scan pages use.
/// </summary>
internal sealed class CachedRowSelectors
{
    internal static CachedRowSelectors Instance { get; } = new();

    internal string GetSummary(Observation observation) => observation.Summary;

    internal bool IsVerdictMatch(WorkflowMessage message) => message.Verdict == MatchVerdict.IndicatorMatch;

    internal LaunchTarget CreateFileTarget(string path) => new("File", Path.GetFileName(path), null, path);

    /// <summary>
    /// The executable of every running process whose path can be read.
    /// </summary>
    internal IReadOnlyList<LaunchTarget> GetProcessTargets()
    {
        var targets = new List<LaunchTarget>();
        foreach (Process process in Process.GetProcesses())
        {
            using (process)
            {
                try
                {
                    string? path = process.MainModule?.FileName;
                    if (!string.IsNullOrEmpty(path))
                    {
                        targets.Add(new LaunchTarget("Process", process.ProcessName, process.Id, path!));
                    }
                }
                catch (Exception exception) when (exception is InvalidOperationException or System.ComponentModel.Win32Exception or NotSupportedException)
                {
                }
            }
        }

        return targets;
    }
}

/// <summary>
/// Keys of stored preferences.
/// </summary>
internal static class PreferenceHelper
{
    internal static string PrefixKey(string key) => typeof(PreferenceHelper).Assembly.GetName().Name + "." + key;
}

/// <summary>
/// Small HTML views of a CVE alert and a threat-news item.
/// </summary>
internal static class FeedItemView
{
    internal static string RenderSummary(QueryOptions alert, bool pinned, ColorTheme theme) =>
        Page(theme, alert.Keyword, new[] { alert.Label, alert.Region, alert.Severity, alert.Scope, pinned ? "Pinned" : string.Empty });

    internal static string RenderPage(Draft item, bool known, ColorTheme theme) =>
        Page(theme, item.Title, new[] { item.Summary, item.Message, item.Author, string.Join(", ", item.Tags), known ? "Seen before" : string.Empty });

    private static string Page(ColorTheme theme, string title, IEnumerable<string> paragraphs) =>
        "<!DOCTYPE html><html data-theme=\"" + theme.ToString().ToLowerInvariant() + "\"><body><h1>" + WebUtility.HtmlEncode(title) + "</h1>"
        + string.Concat(paragraphs.Where(text => !string.IsNullOrWhiteSpace(text)).Select(text => "<p>" + WebUtility.HtmlEncode(text) + "</p>"))
        + "</body></html>";
}
