namespace ActivationClient;

/// <summary>
/// One item of a batch scan: what kind of target it is, its name, the process it belongs to if
/// any, and the file to scan.
/// </summary>
internal sealed record LaunchTarget(string TargetType, string DisplayName, int? ProcessId, string FilePath)
{
    /// <summary>
    /// A process target is shown under its process name, which is its display name.
    /// </summary>
    internal string ProcessName => DisplayName;
}

/// <summary>
/// The result of importing rule files: how many were copied and where to.
/// </summary>
internal sealed record ImportSpec(int CopiedFiles, string DestinationPath);
