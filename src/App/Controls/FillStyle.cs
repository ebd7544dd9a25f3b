namespace App.Controls;

/// <summary>
/// How a control's background is filled.
/// </summary>
internal enum FillStyle
{
    None,
    Solid,
    Filled,
    Gradient,
    Glass,
    Outline,
    Underline
}
