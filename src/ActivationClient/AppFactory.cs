/*
 * Builds the main form and hands it its collaborators. The public and internal entry points all go
 * through Build, which checks the required arguments and passes them to MainForm. The default
 * paths supply a file-dialog picker and a shell opener, and pass null for describe and downloader.
 * The class also gives out one downloader, created once when the class is first used, and a new
 * reputation client on each call.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using App.Resources;

namespace ActivationClient;

public static class AppFactory
{
    private static readonly SecureDownloader Downloader = SecureDownloader.Create();

    public static MainForm CreateDefault()
    {
        return Build(new TrustedUriPolicy(), false, PickFile, OpenWithShell, null, null);
    }

    internal static MainForm Create(TrustedUriPolicy policy, bool demoMode)
    {
        return Build(policy, demoMode, PickFile, OpenWithShell, null, null);
    }

    internal static MainForm Build(
        TrustedUriPolicy policy,
        bool demoMode,
        Func<IWin32Window, string> filePicker,
        Func<string, bool> processOpener,
        Func<bool, string> describe,
        IContentDownloader downloader)
    {
        // describe and downloader are not checked, so callers such as CreateDefault may pass null
        // for both.
        ArgumentNullException.ThrowIfNull(policy, EncryptedStrings.Lookup(8578));
        ArgumentNullException.ThrowIfNull(filePicker, EncryptedStrings.Lookup(8579));
        ArgumentNullException.ThrowIfNull(processOpener, EncryptedStrings.Lookup(8580));
        return new MainForm(policy, demoMode, filePicker, processOpener, describe, downloader);
    }

    private static string PickFile(IWin32Window owner)
    {
        var dialog = new OpenFileDialog
        {
            CheckFileExists = true,
            Filter = EncryptedStrings.Lookup(9635),
            Multiselect = false,
            Title = EncryptedStrings.Lookup(9636),
        };
        using (dialog)
        {
            // Null, not an empty string, means the user cancelled or closed the dialog.
            return dialog.ShowDialog(owner) == DialogResult.OK ? dialog.FileName : null;
        }
    }

    private static bool OpenWithShell(string path)
    {
        var startInfo = new ProcessStartInfo
        {
            FileName = path,
            UseShellExecute = true,
            Verb = EncryptedStrings.Lookup(9637),
        };
        // A null process means no new process was started. The handle is disposed at once because
        // only success is reported.
        using (Process process = Process.Start(startInfo))
        {
            return process != null;
        }
    }

    /// <summary>
    /// Every call returns the same shared instance held in the static field.
    /// </summary>
    public static IContentDownloader GetSettings()
    {
        return Downloader;
    }

    public static HttpTransportOptions Configuration => Downloader.Options;

    public static ISha256Lookup CreateSessionFactory()
    {
        return new ReputationClient();
    }

    internal static ReputationClient CreateSession(IndicatorRegistry registry)
    {
        return new ReputationClient(registry);
    }
}
