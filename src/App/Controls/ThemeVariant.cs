namespace App.Controls;

/// <summary>
/// The visual family of a theme preset.
/// </summary>
internal enum ThemeVariant
{
    Dense,
    Functional,
    Material,
    Quiet,
    Semantic
}
