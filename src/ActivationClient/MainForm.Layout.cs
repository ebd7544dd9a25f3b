/*
 * Sizes and shows the main window's panels, navigation and footer controls for the current client
 * size and DPI, and draws the logo and navigation icons as bitmaps at runtime. ApplyLayout gets
 * density metrics for the window, converts every design value from 96-DPI units through
 * ScaleForDpi, and resizes the controls in one suspended layout pass. When the DPI or icon size
 * changes, it calls RefreshIcons, which redraws images with CreateLogo and CreateIcon and disposes
 * the ones they replace. Each navigation action is mapped to a page title, an icon style and a
 * group, and the group picks the footer button icon.
 */
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Text.Json;
using App.Controls;

namespace ActivationClient;

public partial class MainForm : Form
{
    /// <summary>
    /// Rebuilds the whole shell layout from the current client size and DPI; the busy flag plus the
    /// early return stop re-entry when resizing controls raises further layout events, and a
    /// minimised or zero-sized window is skipped.
    /// </summary>
    private void ApplyLayout()
    {
        refreshTimer?.Stop();
        if (busy || layout is null || ClientSize.Width <= 0 || ClientSize.Height <= 0) return;
        busy = true;
        try
        {
            // DPI below 96 is passed as 96, so metrics are never chosen for a
            // smaller-than-standard scale.
            ShellLayoutMetrics metrics = IntMath.GetShellMetrics(ClientSize, Math.Max(96, DeviceDpi));
            var contentPadding = ScaleForDpi(metrics.ContentPadding);
            // Vertical padding is the content padding minus 4, never below 10, before scaling: a
            // content padding of 20 gives 16, which becomes 24 at 144 DPI.
            var verticalPadding = ScaleForDpi(Math.Max(10, metrics.ContentPadding - 4));
            var sidebarPadding = ScaleForDpi(metrics.ViewportClass == DensityMode.Expanded ? 14 : 10);
            layout.SuspendLayout();
            layout.BrandPanel.Height = ScaleForDpi(70);
            layout.BrandPanel.Padding = new(ScaleForDpi(18), ScaleForDpi(10), ScaleForDpi(18), ScaleForDpi(10));
            layout.StatusBar.Height = ScaleForDpi(30);
            layout.MenuPanel.Width = ScaleForDpi(88);
            layout.MenuPanel.Padding = new(ScaleForDpi(10), ScaleForDpi(18), ScaleForDpi(10), ScaleForDpi(12));
            layout.MenuButton.Visible = metrics.ShowCompactNavigation;
            layout.MenuButton.Height = ScaleForDpi(40);
            layout.MenuButton.AccessibleDescription = "Section tabs for " + PageTitle(selectedItem) + " workflows.";
            layout.MenuFlow.AutoScroll = true;
            layout.MenuFlow.Padding = new(0, metrics.ShowCompactNavigation ? ScaleForDpi(8) : 0, 0, 0);
            layout.SidebarPanel.Visible = metrics.ShowSidebar;
            // A hidden sidebar gets width 0 so it takes no space in the docked layout.
            layout.SidebarPanel.Width = metrics.ShowSidebar ? ScaleForDpi(metrics.SidebarWidth) : 0;
            layout.SidebarPanel.Padding = new(sidebarPadding, 0, sidebarPadding, ScaleForDpi(12));
            layout.SidebarTitle.Height = ScaleForDpi(58);
            layout.SidebarTitle.AutoEllipsis = true;
            layout.SidebarFooter.Height = ScaleForDpi(58);
            layout.NavFlow.Padding = new(0, ScaleForDpi(6), 0, 0);
            layout.BodyPanel.Padding = new(contentPadding, verticalPadding, contentPadding, verticalPadding);
            layout.LogoPicture.Width = ScaleForDpi(44);
            layout.TitleLabel.Visible = metrics.ShowBrandText;
            layout.TitleLabel.Width = metrics.ShowBrandText ? ScaleForDpi(238) : 0;
            layout.VersionLabel.Visible = metrics.ShowHeaderEdition;
            layout.VersionLabel.Width = ScaleForDpi(190);
            layout.BrandSpacer.Width = ScaleForDpi(108);
            if (commandBar is not null) commandBar.Width = ScaleForDpi(138);
            foreach (var actionButton in actionButtons) actionButton.Size = new(ScaleForDpi(46), ScaleForDpi(50));
            if (footerLabel is not null) { footerLabel.Visible = metrics.ShowFooterDetails; footerLabel.Width = ScaleForDpi(180); }
            if (captionLabel is not null) { captionLabel.Visible = metrics.ShowFooterDetails; captionLabel.Width = ScaleForDpi(360); }
            if (statusLabel is not null) statusLabel.Padding = new(ScaleForDpi(16), 0, ScaleForDpi(8), 0);
            if (metrics.ShowSidebar)
            {
                // Usable button width is the scaled sidebar width less padding on both sides, the
                // scroll bar and a 4-unit margin, floored at 132 scaled units. At 96 DPI with
                // SidebarWidth 240, padding 14 and a 17-pixel scroll bar: 240 - 28 - 17 - 4 = 191,
                // and the cap of 260 on the next line leaves 191.
                var available = Math.Max(ScaleForDpi(132), ScaleForDpi(metrics.SidebarWidth) - sidebarPadding * 2 - SystemInformation.VerticalScrollBarWidth - ScaleForDpi(4));
                var navWidth = Math.Min(ScaleForDpi(260), available);
                foreach (var navButton in navButtons)
                {
                    navButton.Width = navWidth;
                    navButton.MinimumSize = new(0, ScaleForDpi(metrics.NavigationButtonHeight));
                    navButton.Height = ScaleForDpi(metrics.NavigationButtonHeight);
                    navButton.Margin = new(0, 0, 0, ScaleForDpi(metrics.NavigationButtonGap));
                    navButton.Padding = new(ScaleForDpi(metrics.NavigationHorizontalPadding), 0, ScaleForDpi(metrics.ViewportClass == DensityMode.Compact ? 2 : 6), 0);
                    // Only the expanded density has room for full labels; other modes cut long
                    // text with an ellipsis.
                    navButton.AutoEllipsis = metrics.ViewportClass != DensityMode.Expanded;
                }
                ApplyNavFontSize(metrics.NavigationFontSize);
            }
            foreach (var footerButton in footerButtons)
            {
                footerButton.Size = new(ScaleForDpi(IntMath.InnerExtent(88, 10)), ScaleForDpi(54));
                footerButton.Margin = new(0, 0, 0, ScaleForDpi(8));
            }
            // activeIndex holds the icon size last drawn, so icons are redrawn, forced, when
            // either the monitor DPI or the metric's icon size changes.
            if (dpiValue != DeviceDpi || activeIndex != metrics.NavigationIconSize) { activeIndex = metrics.NavigationIconSize; RefreshIcons(true); }
            layout.ResumeLayout(true);
            // Runs after ResumeLayout so the tabs are added to a pane that already has its final
            // size.
            LayoutHelper.AddAndRefreshTab(layout.LeftPane, mainTabs);
        }
        finally { busy = false; }
    }

    /// <summary>
    /// Converts a 96-DPI design value to device pixels, rounding to nearest with .NET's default
    /// round-half-to-even. Zero stays zero, and any other value comes out as at least 1: 70 at 120
    /// DPI is 87.5, which rounds to 88. A DeviceDpi of zero or less is treated as 96.
    /// </summary>
    private int ScaleForDpi(int value)
    {
        if (value == 0) return 0;
        int dpi = DeviceDpi > 0 ? DeviceDpi : 96;
        return Math.Max(1, (int)Math.Round(value * dpi / 96d));
    }

    /// <summary>
    /// Sizes within 0.01 points of the current font count as equal, so repeated layout passes do
    /// not recreate the font.
    /// </summary>
    private void ApplyNavFontSize(float size)
    {
        if (buttonFont is not null && Math.Abs(buttonFont.SizeInPoints - size) < 0.01f) return;
        var previous = buttonFont;
        buttonFont = new("Segoe UI", size, FontStyle.Bold);
        foreach (var navButton in navButtons) navButton.Font = buttonFont;
        // The old font is disposed only after every button has been moved to the new one, so no
        // button is left holding a disposed font.
        previous?.Dispose();
    }

    /// <summary>
    /// Without force, icons are only rebuilt when the DPI differs from the one last drawn at.
    /// </summary>
    private void RefreshIcons(bool force)
    {
        if (layout is null || (!force && dpiValue == DeviceDpi)) return;
        var oldLogo = layout.LogoPicture.Image;
        layout.LogoPicture.Image = CreateLogo(ScaleForDpi(42), ScaleForDpi(42));
        oldLogo?.Dispose();
        // Navigation icons use the stored icon size, or 27 before one is set. Each old image is
        // disposed only after its replacement is assigned.
        foreach (var navButton in navButtons) { var style = IconFor(buttonItems[navButton]); var oldImage = navButton.Image; navButton.Image = CreateIcon(ScaleForDpi(activeIndex > 0 ? activeIndex : 27), Palette.Accent, style); oldImage?.Dispose(); }
        // Footer icons follow the button's group; the Administration group and any other unlisted
        // group use the management icon.
        foreach (var footerButton in footerButtons) { var groupStyle = buttonGroups[footerButton] switch { ButtonPayload.Home => IconStyle.Home, ButtonPayload.Protection => IconStyle.Shield, ButtonPayload.Analyze => IconStyle.Scan, ButtonPayload.Intelligence => IconStyle.Intelligence, ButtonPayload.Respond => IconStyle.Report, _ => IconStyle.Management }; var oldImage = footerButton.Image; footerButton.Image = CreateIcon(ScaleForDpi(30), Palette.TextSecondary, groupStyle); oldImage?.Dispose(); }
        // Recorded last, so a later non-forced call at the same DPI does nothing.
        dpiValue = DeviceDpi;
    }

    /// <summary>
    /// Clears the status text when the host validates against the home URI. Otherwise it shows the
    /// returned message cut to 256 characters, and gives screen readers the same text.
    /// </summary>
    private void OnStatusChanged(object? sender, EventArgs e)
    {
        string message;
        if (host.TryValidate(TrustedUriPolicy.TrustedHomeUri, out message))
        {
            if (statusLabel is not null) statusLabel.Text = "";
            return;
        }
        if (statusLabel is not null) { statusLabel.Text = message.Length <= 256 ? message : message[..256]; statusLabel.AccessibleDescription = statusLabel.Text; }
    }

    /// <summary>
    /// Home and any action not listed share the "Home" title.
    /// </summary>
    private static string PageTitle(ButtonAction action) => action switch
    {
        ButtonAction.Guard => "Guard",
        ButtonAction.Scans => "Scan",
        ButtonAction.Lookup => "Lookup",
        ButtonAction.MemoryForensics => "Memory Forensics",
        ButtonAction.AutomatedUnpacker => "Automated Unpacker",
        ButtonAction.FinalCisoReport => "Final CISO Report",
        ButtonAction.Intelligence => "Intel",
        ButtonAction.ThreatNews => "Threat News",
        ButtonAction.CveAlerts => "CVE Alerts",
        ButtonAction.DarkWebIntel => "Dark Web Intel",
        ButtonAction.Reports => "Reports",
        ButtonAction.Quarantine => "Quarantine",
        ButtonAction.DatabaseManager => "Databases",
        ButtonAction.RansomwareGuard => "Ransomware Guard",
        ButtonAction.EnterpriseTools => "Enterprise",
        ButtonAction.SecurityIntegrations => "Integrations",
        ButtonAction.Management => "Manage",
        ButtonAction.Update => "Update",
        ButtonAction.Help => "Help",
        _ => "Home",
    };

    /// <summary>
    /// Actions that share a meaning share a drawing, and unlisted actions get the management icon.
    /// </summary>
    private static IconStyle IconFor(ButtonAction action) => action switch
    {
        ButtonAction.Home => IconStyle.Home,
        ButtonAction.Guard or ButtonAction.RansomwareGuard => IconStyle.Shield,
        ButtonAction.Scans => IconStyle.Scan,
        ButtonAction.Lookup => IconStyle.Search,
        ButtonAction.MemoryForensics or ButtonAction.EnterpriseTools => IconStyle.Advanced,
        ButtonAction.AutomatedUnpacker => IconStyle.Package,
        ButtonAction.FinalCisoReport or ButtonAction.Reports => IconStyle.Report,
        ButtonAction.Intelligence or ButtonAction.ThreatNews or ButtonAction.DarkWebIntel => IconStyle.Intelligence,
        ButtonAction.CveAlerts => IconStyle.ZeroDay,
        ButtonAction.Quarantine => IconStyle.Quarantine,
        ButtonAction.Update => IconStyle.Download,
        ButtonAction.Help => IconStyle.Help,
        _ => IconStyle.Management,
    };

    /// <summary>
    /// Assigns each action to one footer group; actions not listed here, such as Update, Help,
    /// DatabaseManager and Management, go to Administration.
    /// </summary>
    private static ButtonPayload GroupFor(ButtonAction action) => action switch
    {
        ButtonAction.Home => ButtonPayload.Home,
        ButtonAction.Guard or ButtonAction.RansomwareGuard => ButtonPayload.Protection,
        ButtonAction.Scans or ButtonAction.Lookup or ButtonAction.MemoryForensics or ButtonAction.AutomatedUnpacker or ButtonAction.FinalCisoReport or ButtonAction.EnterpriseTools => ButtonPayload.Analyze,
        ButtonAction.Intelligence or ButtonAction.ThreatNews or ButtonAction.CveAlerts or ButtonAction.DarkWebIntel => ButtonPayload.Intelligence,
        ButtonAction.Reports or ButtonAction.Quarantine => ButtonPayload.Respond,
        _ => ButtonPayload.Administration,
    };

    /// <summary>
    /// Administration and any other unlisted group are titled "Manage".
    /// </summary>
    private static string GroupTitle(ButtonPayload group) => group switch { ButtonPayload.Home => "Home", ButtonPayload.Protection => "Protect", ButtonPayload.Analyze => "Analyze", ButtonPayload.Intelligence => "Intel", ButtonPayload.Respond => "Respond", _ => "Manage" };

    /// <summary>
    /// Returns a transparent bitmap the caller owns and must dispose. If the embedded resource is
    /// missing, the blank bitmap is returned as is.
    /// </summary>
    private static Bitmap CreateLogo(int width, int height)
    {
        var bitmap = new Bitmap(width, height);
        using (Graphics graphics = Graphics.FromImage(bitmap))
        {
            graphics.CompositingQuality = CompositingQuality.HighQuality;
            graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
            graphics.SmoothingMode = SmoothingMode.HighQuality;
            graphics.Clear(Color.Transparent);
            using Stream? stream = typeof(ShellView).Assembly.GetManifestResourceStream("SyviRio.Free.Assets.Branding.syvirio-logo-transparent.png");
            if (stream is null) return bitmap;
            using Image logo = Image.FromStream(stream);
            // One scale factor for both axes keeps the aspect ratio, and the offsets centre the
            // image: a 200x100 logo in a 42x42 box scales by 0.21 to 42x21 and sits 10.5 pixels
            // from the top.
            float scale = Math.Min((float)width / logo.Width, (float)height / logo.Height);
            RectangleF target = new((width - logo.Width * scale) / 2f, (height - logo.Height * scale) / 2f, logo.Width * scale, logo.Height * scale);
            graphics.DrawImage(logo, target);
            return bitmap;
        }
    }

    /// <summary>
    /// Draws a square line icon whose coordinates are all fractions of size, so every style scales
    /// with it; a style with no case yields a blank transparent bitmap.
    /// </summary>
    private static Bitmap CreateIcon(int size, Color color, IconStyle style)
    {
        var bitmap = new Bitmap(size, size);
        using (Graphics graphics = Graphics.FromImage(bitmap))
        {
            graphics.SmoothingMode = SmoothingMode.AntiAlias;
            graphics.Clear(Color.Transparent);
            // Stroke width grows with the icon but never drops below 1.8: size 27 gives about
            // 2.45, while size 18 stays at 1.8.
            Pen createdPen = new(color, Math.Max(1.8f, size / 11f)) { StartCap = LineCap.Round, EndCap = LineCap.Round, LineJoin = LineJoin.Round };
            using (Pen pen = createdPen)
            using (SolidBrush fill = new(Color.FromArgb(32, color)))
            {
                float s = size;
                // Shared frame inset by 16% on each side, used by the circle and box styles.
                RectangleF bounds = new(s * .16f, s * .16f, s * .68f, s * .68f);
                switch (style)
                {
                    case IconStyle.Home:
                        graphics.DrawLines(pen, [new PointF(s * .16f, s * .45f), new(s * .5f, s * .17f), new(s * .84f, s * .45f)]);
                        graphics.DrawRectangle(pen, s * .25f, s * .43f, s * .5f, s * .4f);
                        break;
                    case IconStyle.Shield:
                    // ZeroDay reuses the shield outline and adds a vertical bar inside it.
                    case IconStyle.ZeroDay:
                        PointF[] shield =
                        [
                            new(s * .5f, s * .1f),
                            new(s * .82f, s * .23f),
                            new(s * .76f, s * .67f),
                            new(s * .5f, s * .9f),
                            new(s * .24f, s * .67f),
                            new(s * .18f, s * .23f),
                        ];
                        graphics.FillPolygon(fill, shield);
                        graphics.DrawPolygon(pen, shield);
                        if (style == IconStyle.ZeroDay)
                        {
                            graphics.DrawLine(pen, s * .5f, s * .29f, s * .5f, s * .58f);
                        }
                        break;
                    case IconStyle.Scan:
                    // Scan and Search share the magnifier ring and handle; Scan adds a crosshair
                    // inside the lens.
                    case IconStyle.Search:
                        graphics.DrawEllipse(pen, bounds);
                        graphics.DrawLine(pen, s * .68f, s * .68f, s * .88f, s * .88f);
                        if (style == IconStyle.Scan)
                        {
                            graphics.DrawLine(pen, s * .5f, s * .27f, s * .5f, s * .73f);
                            graphics.DrawLine(pen, s * .27f, s * .5f, s * .73f, s * .5f);
                        }
                        break;
                    // Three small circles, two above and one below, joined by two lines.
                    case IconStyle.Intelligence:
                        graphics.DrawEllipse(pen, s * .18f, s * .19f, s * .26f, s * .26f);
                        graphics.DrawEllipse(pen, s * .56f, s * .19f, s * .26f, s * .26f);
                        graphics.DrawEllipse(pen, s * .37f, s * .57f, s * .26f, s * .26f);
                        graphics.DrawLine(pen, s * .4f, s * .4f, s * .47f, s * .6f);
                        graphics.DrawLine(pen, s * .6f, s * .4f, s * .53f, s * .6f);
                        break;
                    // Filled frame with three text lines, the last one shorter.
                    case IconStyle.Report:
                        graphics.FillRectangle(fill, bounds);
                        graphics.DrawRectangle(pen, bounds.X, bounds.Y, bounds.Width, bounds.Height);
                        graphics.DrawLine(pen, s * .29f, s * .38f, s * .7f, s * .38f);
                        graphics.DrawLine(pen, s * .29f, s * .52f, s * .7f, s * .52f);
                        graphics.DrawLine(pen, s * .29f, s * .66f, s * .58f, s * .66f);
                        break;
                    case IconStyle.Quarantine:
                        graphics.DrawRectangle(pen, s * .17f, s * .31f, s * .66f, s * .5f);
                        graphics.DrawLine(pen, s * .12f, s * .27f, s * .88f, s * .27f);
                        graphics.DrawEllipse(pen, s * .39f, s * .45f, s * .22f, s * .22f);
                        break;
                    // Same filled frame as Report, with a cross inside instead of text lines.
                    case IconStyle.Management:
                        graphics.FillRectangle(fill, bounds);
                        graphics.DrawRectangle(pen, bounds.X, bounds.Y, bounds.Width, bounds.Height);
                        graphics.DrawLine(pen, s * .5f, s * .22f, s * .5f, s * .78f);
                        graphics.DrawLine(pen, s * .26f, s * .42f, s * .74f, s * .42f);
                        break;
                    case IconStyle.Help:
                        graphics.DrawEllipse(pen, bounds);
                        // Open arc starting at 190 degrees and sweeping 245 degrees clockwise
                        // inside the circle.
                        graphics.DrawArc(pen, s * .36f, s * .28f, s * .28f, s * .3f, 190, 245);
                        break;
                    case IconStyle.Download:
                        graphics.DrawLine(pen, s * .5f, s * .25f, s * .5f, s * .73f);
                        graphics.DrawLines(pen, [new PointF(s * .31f, s * .55f), new(s * .5f, s * .74f), new(s * .69f, s * .55f)]);
                        graphics.DrawLine(pen, s * .2f, s * .84f, s * .8f, s * .84f);
                        break;
                    // Outer ring, inner ring, and two short ticks, one above the ring and one to
                    // its left.
                    case IconStyle.Advanced:
                        graphics.DrawEllipse(pen, bounds);
                        graphics.DrawEllipse(pen, s * .38f, s * .38f, s * .24f, s * .24f);
                        graphics.DrawLine(pen, s * .5f, s * .05f, s * .5f, s * .2f);
                        graphics.DrawLine(pen, s * .05f, s * .5f, s * .2f, s * .5f);
                        break;
                    // Filled box with a peaked lid line from its top corners up to the middle.
                    case IconStyle.Package:
                        RectangleF box = new(s * .18f, s * .3f, s * .64f, s * .52f);
                        graphics.FillRectangle(fill, box);
                        graphics.DrawRectangle(pen, box.X, box.Y, box.Width, box.Height);
                        graphics.DrawLines(pen, [new PointF(s * .18f, s * .3f), new(s * .5f, s * .14f), new(s * .82f, s * .3f)]);
                        break;
                }
            }
            return bitmap;
        }
    }
}
