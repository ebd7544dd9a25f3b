namespace ActivationClient;

/// <summary>
/// The main window's frame: a brand bar on top (logo, title, edition, header button), the
/// command rail on the left (compact menu button above the rail buttons), the sidebar (title,
/// navigation, footer), the body (content pane and options pane) and the status bar at the
/// bottom. The window fills and styles the parts.
/// </summary>
internal sealed class ShellView : Panel
{
    public ShellView()
    {
        BrandPanel.Controls.Add(BrandSpacer);
        BrandPanel.Controls.Add(VersionLabel);
        BrandPanel.Controls.Add(SubtitleLabel);
        BrandPanel.Controls.Add(TitleLabel);
        BrandPanel.Controls.Add(LogoPicture);
        // Docked children are laid out from the last added to the first. Each Fill control is
        // added before its siblings so it takes only the space they leave. Here the menu button
        // sits on top and the rail fills below it.
        MenuPanel.Controls.Add(MenuFlow);
        MenuPanel.Controls.Add(MenuButton);
        // In the same way, the navigation fills whatever the title at the top and the footer at
        // the bottom leave.
        SidebarPanel.Controls.Add(NavFlow);
        SidebarPanel.Controls.Add(SidebarFooter);
        SidebarPanel.Controls.Add(SidebarTitle);
        // RightPane is added after LeftPane, so it is laid out first and keeps its 320 pixels;
        // LeftPane fills the rest.
        BodyPanel.Controls.Add(LeftPane);
        BodyPanel.Controls.Add(RightPane);
        // The brand bar is laid out first and spans the full width. The status bar then spans the
        // bottom, the command rail takes the left edge, the sidebar the next strip, and the body
        // the remainder. Reordering these adds changes which strip spans which.
        Controls.Add(BodyPanel);
        Controls.Add(SidebarPanel);
        Controls.Add(MenuPanel);
        Controls.Add(StatusBar);
        Controls.Add(BrandPanel);
    }

    internal Panel BrandPanel { get; } = new() { Dock = DockStyle.Top };

    internal PictureBox LogoPicture { get; } = new() { Dock = DockStyle.Left };

    internal Label TitleLabel { get; } = new() { Dock = DockStyle.Left, TextAlign = ContentAlignment.MiddleLeft };

    internal Label SubtitleLabel { get; } = new() { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleLeft };

    internal Label VersionLabel { get; } = new() { Dock = DockStyle.Right, TextAlign = ContentAlignment.MiddleRight };

    internal Panel BrandSpacer { get; } = new() { Dock = DockStyle.Right };

    internal Panel MenuPanel { get; } = new() { Dock = DockStyle.Left };

    internal Button MenuButton { get; } = new() { Dock = DockStyle.Top, FlatStyle = FlatStyle.Flat };

    /// <summary>
    /// The command rail's buttons.
    /// </summary>
    internal FlowLayoutPanel MenuFlow { get; } = new() { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, WrapContents = false };

    /// <summary>
    /// This is the same panel as MenuFlow, so buttons added through either name land in one rail.
    /// </summary>
    internal FlowLayoutPanel CommandRail => MenuFlow;

    internal Panel SidebarPanel { get; } = new() { Dock = DockStyle.Left };

    internal Label SidebarTitle { get; } = new() { Dock = DockStyle.Top, TextAlign = ContentAlignment.MiddleLeft };

    internal FlowLayoutPanel NavFlow { get; } = new() { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, WrapContents = false };

    internal Label SidebarFooter { get; } = new() { Dock = DockStyle.Bottom, TextAlign = ContentAlignment.MiddleLeft };

    /// <summary>
    /// The constructor adds none of the navigation buttons to NavFlow; they stay hidden until added
    /// to it.
    /// </summary>
    internal Button HomeNavButton { get; } = new();

    internal Button GuardNavButton { get; } = new();

    internal Button ReportsNavButton { get; } = new();

    internal Button QuarantineNavButton { get; } = new();

    internal Button ThreatNewsNavButton { get; } = new();

    internal Button IntelligenceNavButton { get; } = new();

    internal Button CveAlertsNavButton { get; } = new();

    internal Button EnterpriseToolsNavButton { get; } = new();

    internal Button HelpNavButton { get; } = new();

    internal Panel BodyPanel { get; } = new() { Dock = DockStyle.Fill };

    internal Panel LeftPane { get; } = new() { Dock = DockStyle.Fill };

    internal Panel RightPane { get; } = new() { Dock = DockStyle.Right, Width = 320 };

    internal Panel StatusBar { get; } = new() { Dock = DockStyle.Bottom };
}
