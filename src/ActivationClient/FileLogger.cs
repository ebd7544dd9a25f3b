using System.Text;
using App.Controls;
using App.Resources;

namespace ActivationClient;

internal sealed class FileLogger : IDisposable
{
    private readonly StreamWriter writer;
    private bool disposed;
    private readonly string logPath;
    internal string LogPath => logPath;

    internal FileLogger(string directory = null)
    {
        string text = string.IsNullOrWhiteSpace(directory) ? AppPaths.PluginsFolder : Path.GetFullPath(directory);
        Directory.CreateDirectory(text);
        logPath = FileLogger.CreateLogPath(text);
        // CreateNew throws if another process creates the same name between the check and the
        // open. FileShare.Read allows the log to be viewed while it is being written.
        writer = new StreamWriter(new FileStream(LogPath, FileMode.CreateNew, FileAccess.Write, FileShare.Read), new UTF8Encoding(encoderShouldEmitUTF8Identifier: true))
        {
            AutoFlush = true
        };
        Write("SESSION ".ToString(), "STARTED".ToString());
    }

    internal void Info(string message)
    {
        Write("SESSION ".ToString(), message ?? "");
    }

    internal void Warning(string message)
    {
        Write("WARN".ToString(), message ?? "");
    }

    internal void Error(string message)
    {
        Write("ERROR".ToString(), message ?? "");
    }

    /// <summary>
    /// The disposed flag is set before writing CLOSED. Write lets only that message through, so
    /// later calls are dropped.
    /// </summary>
    public void Dispose()
    {
        if (!disposed)
        {
            disposed = true;
            Write("SESSION ".ToString(), "CLOSED".ToString());
            writer.Dispose();
        }
    }

    private void Write(string level, string message)
    {
        if (disposed && !message.Equals("CLOSED".ToString(), StringComparison.Ordinal))
        {
            return;
        }
        // Newlines are replaced so each entry stays on one tab-separated line. Messages are cut at
        // 2048 characters.
        string text = (message ?? "").Replace('\r', ' ').Replace('\n', ' ');
        if (text.Length > 2048)
        {
            text = text[..2048];
        }
        writer.WriteLine($"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff}\t{level}\t{text}");
    }

    /// <summary>
    /// The name has one-second resolution. A suffix from 1 to 99 is added on a clash, and it throws
    /// after 100 tries.
    /// </summary>
    private static string CreateLogPath(string directory)
    {
        string text = DateTime.Now.ToString("yyyyMMdd-HHmmss");
        for (int i = 0; i < 100; i++)
        {
            string text2 = ((i != 0) ? $"SmartMalwareScanner-{text}-{i.ToString(EncryptedStrings.Lookup(9629))}.log" : ("SmartMalwareScanner-".ToString() + text + ".log".ToString()));
            string text3 = Path.Combine(directory, text2);
            if (!File.Exists(text3))
            {
                return text3;
            }
        }
        throw new IOException("Unable to allocate a unique log file name.".ToString());
    }
}
