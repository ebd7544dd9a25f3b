namespace App.Controls;

/// <summary>
/// The colour tone of a label or badge.
/// </summary>
internal enum ToneKind
{
    Accent,
    Secondary,
    Muted,
    Success,
    Warning,
    Danger,
    Intelligence
}
