namespace ActivationClient;

/// <summary>
/// One figure of a scan summary: its label, its value and the tone it is shown in.
/// </summary>
internal sealed record Badge(string Label, string Value, string Tone);
