namespace App.Controls;

/// <summary>
/// How densely the shell lays out its controls for the window's size.
/// </summary>
internal enum DensityMode
{
    Compact,
    Standard,
    Expanded
}
