namespace App.Controls;

/// <summary>
/// What a button does, which sets its colours.
/// </summary>
internal enum ButtonRole
{
    Primary,
    Secondary,
    Destructive,
    Default
}
