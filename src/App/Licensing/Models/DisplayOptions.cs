using System.Text.Json.Serialization;

namespace App.Licensing.Models;

/// <summary>
/// One preview entry as the preview resource holds it; unknown fields are rejected and presence
/// is checked after reading.
/// </summary>
[JsonUnmappedMemberHandling(JsonUnmappedMemberHandling.Disallow)]
internal sealed class DisplayOptions
{
    public string? Descriptor { get; init; }

    public string? AnalystValue { get; init; }

    public string? Workflow { get; init; }

    public string? Safety { get; init; }

    public string? Limitations { get; init; }

    public bool IsDemonstration { get; init; }

    public string? DemonstrationLabel { get; init; }

    public string? DemonstrationResult { get; init; }

    public string? UpgradeUrl { get; init; }
}
