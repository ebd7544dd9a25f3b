namespace App.Controls;

/// <summary>
/// The nine window theme presets; WindowsXpGray is the default.
/// </summary>
internal enum ThemePalette
{
    WindowsXpGray,
    Windows98Blue,
    Windows7Aero,
    WindowsNtDesktop,
    TripleLaneBlue,
    TripleLaneWhiteTeal,
    Client3DRed,
    PlexMetal,
    TripleLaneRed
}
