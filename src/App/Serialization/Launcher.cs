namespace App.Serialization;

/// <summary>
/// Runs before any window: a process started as the YARA worker does its one scan and exits.
/// </summary>
internal static class Launcher
{
    internal static void Start()
    {
        string[] args = Environment.GetCommandLineArgs().Skip(1).ToArray();
        if (args.Length > 0 && args[0] == "--yara-worker")
        {
            Environment.Exit(Scanner.Protocol.ScanWorker.RunBatch(args));
        }
    }
}
