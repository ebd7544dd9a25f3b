/*
 * Writes a timestamped, tab-separated session log to a newly created, uniquely named file. The
 * constructor picks the name and writes a STARTED entry, Info, Warning and Error append through
 * one auto-flushing writer, and Dispose writes CLOSED and releases the file, after which entries
 * are dropped.
 */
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
        writer = new StreamWriter(new FileStream(LogPath, FileMode.CreateNew, FileAccess.Write, FileShare.Read), new UTF8Encoding(encoderShouldEmitUTF8Identifier: true))
        {
            AutoFlush = true
        };
        Write("SESSION ", "STARTED");
    }

    internal void Info(string message)
    {
        Write("SESSION ", message ?? "");
    }

    internal void Warning(string message)
    {
        Write("WARN", message ?? "");
    }

    internal void Error(string message)
    {
        Write("ERROR", message ?? "");
    }

    public void Dispose()
    {
        if (!disposed)
        {
            // Set before writing so that later calls are dropped, while the CLOSED entry still
            // passes the guard in Write.
            disposed = true;
            Write("SESSION ", "CLOSED");
            writer.Dispose();
        }
    }

    private void Write(string level, string message)
    {
        if (disposed && !message.Equals("CLOSED", StringComparison.Ordinal))
        {
            return;
        }
        // Line breaks become spaces and the text is capped at 2048 characters, so each call yields
        // exactly one log line.
        string text = (message ?? "").Replace('\r', ' ').Replace('\n', ' ');
        if (text.Length > 2048)
        {
            text = text[..2048];
        }
        writer.WriteLine($"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff}\t{level}\t{text}");
    }

    private static string CreateLogPath(string directory)
    {
        string timestamp = DateTime.Now.ToString("yyyyMMdd-HHmmss");
        // Names have one-second resolution; the first try has no suffix, later tries add the
        // counter 1 to 99, and once all 100 names exist an IOException is thrown.
        for (int i = 0; i < 100; i++)
        {
            string fileName = (i != 0) ? $"SmartMalwareScanner-{timestamp}-{i.ToString(EncryptedStrings.Lookup(9629))}.log" : "SmartMalwareScanner-" + timestamp + ".log";
            string path = Path.Combine(directory, fileName);
            if (!File.Exists(path))
            {
                return path;
            }
        }
        throw new IOException("Unable to allocate a unique log file name.");
    }
}
