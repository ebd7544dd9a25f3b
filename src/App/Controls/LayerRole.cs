namespace App.Controls;

/// <summary>
/// Which layer of the window a panel is, which sets its background.
/// </summary>
internal enum LayerRole
{
    Window,
    CommandRail,
    Sidebar,
    Surface,
    SurfaceRaised,
    Card,
    Input
}
