/*
 * Builds and drives the main window's section navigation: sidebar buttons, per-section tab pages,
 * the title-bar command rail, status bar labels and a grouped context menu. ShowSection is the
 * central path. It gets the pages for an action from GetSectionPages, which creates pages lazily
 * and caches them in fields, then swaps them into mainTabs with layout and redraw suspended. After
 * that it applies chart scope, theme, navigation highlighting and the header. The selectedItem
 * field is the shared state: ShowSection writes it, and RefreshNavigationState and
 * RebuildSectionMenu read it to mark the active button, group and menu item. The builder methods
 * return early while layout is null, so layout must be assigned before they can do anything.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using App.Analysis;
using App.Controls;
using App.Resources;

namespace ActivationClient;

public partial class MainForm : Form
{
    /// <summary>
    /// Clears MenuFlow before adding, so calling this again rebuilds the six buttons instead of
    /// appending a second set. Buttons are added in the order listed, each with a text, group
    /// payload, action and icon.
    /// </summary>
    private void BuildMenuNavigation()
    {
        if (layout == null)
        {
            return;
        }

        layout.MenuFlow.Controls.Clear();
        AddNavigationButton(EncryptedStrings.Lookup(24), ButtonPayload.Home, ButtonAction.Home, IconStyle.Home);
        AddNavigationButton(EncryptedStrings.Lookup(8602), ButtonPayload.Protection, ButtonAction.Guard, IconStyle.Shield);
        AddNavigationButton(EncryptedStrings.Lookup(8603), ButtonPayload.Analyze, ButtonAction.Scans, IconStyle.Scan);
        AddNavigationButton(EncryptedStrings.Lookup(8604), ButtonPayload.Intelligence, ButtonAction.ThreatNews, IconStyle.Intelligence);
        AddNavigationButton(EncryptedStrings.Lookup(8605), ButtonPayload.Respond, ButtonAction.Reports, IconStyle.Report);
        AddNavigationButton(EncryptedStrings.Lookup(44), ButtonPayload.Administration, ButtonAction.Update, IconStyle.Download);
    }

    /// <summary>
    /// Creation and registration are left to ButtonBuilder; this wrapper only forwards the four
    /// values to it.
    /// </summary>
    private void AddNavigationButton(string text, ButtonPayload group, ButtonAction action, IconStyle icon)
    {
        ButtonBuilder.Run(ButtonBuilder.Create(this, text, group, action, icon));
    }

    private void InitOverviewPage()
    {
        overviewPage = CreateOverviewPage();
    }

    /// <summary>
    /// The page name is the title with spaces removed plus a looked-up suffix, so "Threat News"
    /// becomes "ThreatNews" followed by that suffix. UseVisualStyleBackColor is false so that the
    /// BackColor set here is actually painted.
    /// </summary>
    private TabPage CreateTabPage2(string title)
    {
        return new TabPage(title)
        {
            BackColor = Palette.Surface,
            ForeColor = Palette.TextPrimary,
            Name = string.Concat(title.Replace(" ", string.Empty), EncryptedStrings.Lookup(8606)),
            Padding = new Padding(18),
            UseVisualStyleBackColor = false
        };
    }
    private void ShowSection(ButtonAction section)
    {
        // Pages are resolved first, which may create them, so their split containers exist when
        // nextSplits is collected.
        TabPage[] pages = GetSectionPages(section);
        // Captures the split containers on the pages still in mainTabs before the swap, skipping
        // disposed ones, so they can be hidden while still attached.
        SplitContainer[] previousSplits = Enumerable.ToArray(Enumerable.Where(Enumerable.SelectMany(mainTabs.TabPages.Cast<TabPage>(), EnumerateSplitContainers), (SplitContainer split) => !split.IsDisposed));
        SplitContainer[] nextSplits = Enumerable.ToArray(Enumerable.SelectMany(pages, EnumerateSplitContainers));
        // Set before the refresh calls below, which read selectedItem to highlight the new
        // section.
        selectedItem = section;
        // Redraw is suspended on layout, or on the form itself when layout is null, and stays
        // suspended until the using block ends, so the post-swap steps below also run without
        // repainting.
        using (SuspendRedraw(((Control)layout) ?? this))
        {
            this.SuspendLayout();
            mainTabs.SuspendLayout();
            // The finally block makes sure both ResumeLayout calls run even if the page swap
            // throws; without it the form and tabs would stay layout-suspended.
            try
            {
                foreach (SplitContainer split in previousSplits)
                {
                    split.Visible = false;
                }

                // Clearing only detaches the pages. The page objects stay cached in their fields,
                // so GetSectionPage can hand the same instances back later.
                mainTabs.TabPages.Clear();
                mainTabs.TabPages.AddRange(pages);
                // Every array returned by GetSectionPages has at least one page, so index 0 always
                // exists here.
                mainTabs.SelectedIndex = 0;
                foreach (SplitContainer split in nextSplits)
                {
                    split.Visible = true;
                }
            }
            finally
            {
                mainTabs.ResumeLayout(true);
                this.ResumeLayout(true);
            }

            ApplySectionScope(section);
            ThemeApplier.ApplyTheme(mainTabs, Palette, paletteHost.Version);
            RefreshNavigationState();
            // The right pane is shown only for Scans and Lookup; every other section hides it.
            layout.RightPane.Visible = section == ButtonAction.Scans || section == ButtonAction.Lookup;
            UpdateSectionHeader(section);
            LayoutHelper.AddAndRefreshTab(layout.LeftPane, mainTabs);
        }
    }

    /// <summary>
    /// Maps the navigation action to the chart source of the same name and passes it to ChartHost.
    /// Nothing happens while ChartHost is null.
    /// </summary>
    private void ApplySectionScope(ButtonAction action)
    {
        if (ChartHost == null)
        {
            return;
        }

        NavigationSection section;
        switch (action)
        {
            case ButtonAction.Scans:
                section = NavigationSection.Scans;
                break;
            case ButtonAction.Lookup:
                section = NavigationSection.Lookup;
                break;
            case ButtonAction.Intelligence:
                section = NavigationSection.Intelligence;
                break;
            case ButtonAction.ThreatNews:
                section = NavigationSection.ThreatNews;
                break;
            case ButtonAction.CveAlerts:
                section = NavigationSection.CveAlerts;
                break;
            case ButtonAction.DarkWebIntel:
                section = NavigationSection.DarkWebIntel;
                break;
            case ButtonAction.Update:
                section = NavigationSection.Update;
                break;
            case ButtonAction.Management:
                section = NavigationSection.Management;
                break;
            case ButtonAction.DatabaseManager:
                section = NavigationSection.DatabaseManager;
                break;
            case ButtonAction.Reports:
                section = NavigationSection.Reports;
                break;
            case ButtonAction.Guard:
                section = NavigationSection.Guard;
                break;
            case ButtonAction.RansomwareGuard:
                section = NavigationSection.RansomwareGuard;
                break;
            case ButtonAction.Quarantine:
                section = NavigationSection.Quarantine;
                break;
            case ButtonAction.SecurityIntegrations:
                section = NavigationSection.SecurityIntegrations;
                break;
            // FinalCisoReport and EnterpriseTools share one chart source. Actions not listed here,
            // such as Home and Help, fall to Overview.
            case ButtonAction.FinalCisoReport:
            case ButtonAction.EnterpriseTools:
                section = NavigationSection.EnterpriseTools;
                break;
            case ButtonAction.MemoryForensics:
                section = NavigationSection.MemoryForensics;
                break;
            case ButtonAction.AutomatedUnpacker:
                section = NavigationSection.AutomatedUnpacker;
                break;
            default:
                section = NavigationSection.Overview;
                break;
        }

        // The color theme is fixed to EmeraldGold here, whatever Palette currently holds.
        ChartHost.ApplySourceAndTheme(section, ColorTheme.EmeraldGold);
    }

    /// <summary>
    /// Returns the ordered tab set for a section; mainTabs selects the first entry. Scans, Lookup,
    /// EnterpriseTools and FinalCisoReport have their own multi-page sets. Every other action goes
    /// through GetSectionPage.
    /// </summary>
    private TabPage[] GetSectionPages(ButtonAction section)
    {
        if (section == ButtonAction.Scans)
        {
            // Runs before the array is built, because the array reads HomeTab, ReportsTab and the
            // other tab fields at that moment.
            EnsureScanTabs();
            PrepareSectionTabs(section);
            // Scans yields six pages with Help last. The scansPage field from GetSectionPage is
            // not used on this path.
            return
            [
                HomeTab, ReportsTab, ExportTab, SettingsTab, ActionsTab, GetSectionPage(ButtonAction.Help)
            ];
        }

        if (section == ButtonAction.Lookup)
        {
            EnsureLookupTabs();
            PrepareSectionTabs(section);
            // HomeTab is shared with Scans. This works because mainTabs is cleared before new
            // pages are added, so the same page moves between the two sections.
            return [HomeTab, LogTab, LogPanel, DetailsTab, GetSectionPage(ButtonAction.Help)];
        }

        if (section == ButtonAction.EnterpriseTools)
        {
            // The enterprise set is created once and reused. CreateEnterprisePages must return at
            // least one page, since index 0 is read next.
            if (enterprisePages == null)
            {
                enterprisePages = CreateEnterprisePages();
            }

            // Storing the first page lets GetSectionPage(EnterpriseTools) return this same page
            // instead of building a new set.
            enterprisePage = enterprisePages[0];
            return [.. enterprisePages, GetSectionPage(ButtonAction.Help)];
        }

        // FinalCisoReport is the only section besides Home and Help that gets no Help tab.
        if (section == ButtonAction.FinalCisoReport)
        {
            // Both pages are created on first use only and then reused.
            cisoReportPage ??= CreateCisoReportPage();
            cisoExtrasPage ??= CreateCisoExtrasPage();
            return [cisoReportPage, cisoExtrasPage];
        }

        TabPage page = GetSectionPage(section);
        // Home and Help get a single page. Any other action that falls through to here gets
        // its own page followed by Help.
        if (section != ButtonAction.Home && section != ButtonAction.Help)
        {
            // For example, Guard yields guardPage followed by helpPage.
            return [page, GetSectionPage(ButtonAction.Help)];
        }

        return [page];
    }

    /// <summary>
    /// Each case returns the cached page field, or creates the page and stores it on first request.
    /// Quarantine is stored in ToolsTab. Home, and any action without a case, falls to the overview
    /// page.
    /// </summary>
    private TabPage GetSectionPage(ButtonAction section)
    {
        return section switch
        {
            ButtonAction.Guard => guardPage ?? (guardPage = CreateGuardPage()),
            ButtonAction.Scans => scansPage ?? (scansPage = CreateScansPage()),
            ButtonAction.Lookup => lookupPage ?? (lookupPage = CreateLookupPage()),
            ButtonAction.MemoryForensics => memoryForensicsPage ?? (memoryForensicsPage = CreateMemoryForensicsPage()),
            ButtonAction.AutomatedUnpacker => automatedUnpackerPage ?? (automatedUnpackerPage = CreateAutomatedUnpackerPage()),
            ButtonAction.FinalCisoReport => cisoReportPage ?? (cisoReportPage = CreateCisoReportPage()),
            ButtonAction.Intelligence => intelligencePage ?? (intelligencePage = CreateIntelligencePage()),
            ButtonAction.ThreatNews => threatNewsPage ?? (threatNewsPage = CreateThreatNewsPage()),
            ButtonAction.CveAlerts => cveAlertsPage ?? (cveAlertsPage = CreateCveAlertsPage()),
            ButtonAction.DarkWebIntel => darkWebPage ?? (darkWebPage = CreateDarkWebPage()),
            ButtonAction.Reports => reportsPage ?? (reportsPage = CreateReportsPage()),
            ButtonAction.Quarantine => ToolsTab ?? (ToolsTab = CreateQuarantinePage()),
            ButtonAction.DatabaseManager => databaseManagerPage ?? (databaseManagerPage = CreateDatabaseManagerPage()),
            ButtonAction.RansomwareGuard => ransomwareGuardPage ?? (ransomwareGuardPage = CreateRansomwareGuardPage()),
            ButtonAction.EnterpriseTools => enterprisePage ?? (enterprisePage = CreateEnterprisePages()[0]),
            ButtonAction.SecurityIntegrations => securityIntegrationsPage ?? (securityIntegrationsPage = CreateSecurityIntegrationsPage()),
            ButtonAction.Management => managementPage ?? (managementPage = CreateManagementPage()),
            ButtonAction.Update => updatePage ?? (updatePage = CreateUpdatePage()),
            ButtonAction.Help => helpPage ?? (helpPage = CreateHelpPage()),
            _ => overviewPage ?? (overviewPage = CreateOverviewPage()),
        };
    }
    /// <summary>
    /// Syncs the sidebar and footer with selectedItem. The sidebar title shows the selected
    /// action's group, and the subtitle and menu-button description show its page title.
    /// </summary>
    private void RefreshNavigationState()
    {
        if (layout == null)
        {
            return;
        }

        ButtonPayload group = GroupFor(selectedItem);
        layout.SidebarTitle.Text = GroupTitle(group);
        layout.SubtitleLabel.Text = PageTitle(selectedItem);
        // The description is a looked-up prefix joined with the page title. It becomes both the
        // accessible description and the tooltip, replacing the tooltip set in AttachStatusMenu.
        string description = EncryptedStrings.Lookup(8607) + PageTitle(selectedItem);
        layout.MenuButton.AccessibleDescription = description;
        layout.MenuButton.BackColor = Palette.SurfaceRaised;
        layout.MenuButton.ForeColor = Palette.TextPrimary;
        toolTip.SetToolTip(layout.MenuButton, description);
        // Every button in navButtons must have an entry in buttonItems, or the indexer throws.
        // Only buttons in the selected action's group stay visible, and the selected one gets the
        // Selection color.
        foreach (Button button in navButtons)
        {
            ButtonAction action = buttonItems[button];
            button.Visible = GroupFor(action) == group;
            button.BackColor = ((action == selectedItem) ? Palette.Selection : Palette.Sidebar);
        }

        // Footer buttons are matched through buttonGroups, which likewise needs an entry per
        // button. The active group gets the Selection background and an Accent border, and the
        // others get CommandRail with a plain border.
        foreach (Button button in footerButtons)
        {
            bool active = buttonGroups[button] == group;
            button.BackColor = (active ? Palette.Selection : Palette.CommandRail);
            button.FlatAppearance.BorderSize = 1;
            button.FlatAppearance.BorderColor = (active ? Palette.Accent : Palette.Border);
            button.FlatAppearance.MouseOverBackColor = Palette.SurfaceRaised;
        }
    }

    private void AddHeaderLabels()
    {
        if (layout == null)
        {
            return;
        }

        // The Fill label is added first, so it takes whatever width the two right-docked labels
        // leave. The caption, added last, docks first at the far right edge, and the footer sits
        // to its left.
        statusLabel = new Label
        {
            Dock = DockStyle.Fill,
            ForeColor = Palette.TextSecondary,
            Padding = new Padding(16, 0, 8, 0),
            Text = EncryptedStrings.Lookup(8608),
            TextAlign = ContentAlignment.MiddleLeft,
        };
        captionLabel = new Label
        {
            Dock = DockStyle.Right,
            Font = new Font(EncryptedStrings.Lookup(20), 8.5f, FontStyle.Bold),
            ForeColor = Palette.TextSecondary,
            Text = EncryptedStrings.Lookup(8584),
            TextAlign = ContentAlignment.MiddleCenter,
            Width = 360,
        };
        footerLabel = new Label
        {
            Dock = DockStyle.Right,
            Font = new Font(EncryptedStrings.Lookup(20), 8.5f),
            ForeColor = Palette.TextSecondary,
            Text = PreferenceHelper.PrefixKey(EncryptedStrings.Lookup(8609)),
            TextAlign = ContentAlignment.MiddleCenter,
            Width = 180,
        };
        layout.StatusBar.Controls.Add(statusLabel);
        layout.StatusBar.Controls.Add(footerLabel);
        layout.StatusBar.Controls.Add(captionLabel);
    }

    /// <summary>
    /// Builds the window command buttons inside BrandPanel and wires title-bar mouse handling, a
    /// 120 ms timer and resize handlers. The timer is created but not started here.
    /// </summary>
    private void BuildCommandRail()
    {
        if (layout == null)
        {
            return;
        }

        // The width of 138 equals three 46-pixel buttons, and WrapContents false keeps them in a
        // single row.
        commandBar = new BufferedFlowPanel
        {
            BackColor = Palette.CommandRail,
            Dock = DockStyle.Right,
            FlowDirection = FlowDirection.LeftToRight,
            Margin = Padding.Empty,
            Padding = Padding.Empty,
            Width = 138,
            WrapContents = false,
        };
        Button firstButton = CreateCommandButton(EncryptedStrings.Lookup(8610), EncryptedStrings.Lookup(8611), false);
        secondaryButton = CreateCommandButton(EncryptedStrings.Lookup(8612), EncryptedStrings.Lookup(8613), false);
        Button closeButton = CreateCommandButton(EncryptedStrings.Lookup(8614), EncryptedStrings.Lookup(8615), true);
        firstButton.Click += OnMaximizeClick;
        secondaryButton.Click += OnSettingsClick;
        closeButton.Click += OnCloseClick;
        commandBar.Controls.AddRange([firstButton, secondaryButton, closeButton]);
        layout.BrandPanel.Controls.Add(commandBar);
        // Moves the rail to index 0, the front of BrandPanel's z-order, which also sets where it
        // docks among its siblings.
        layout.BrandPanel.Controls.SetChildIndex(commandBar, 0);
        // The panel, logo, title and subtitle all route mouse presses to the same OnTitleMouseDown
        // handler.
        HookMouseDown(layout.BrandPanel);
        HookMouseDown(layout.LogoPicture);
        HookMouseDown(layout.TitleLabel);
        HookMouseDown(layout.SubtitleLabel);
        refreshTimer = new System.Windows.Forms.Timer
        {
            Interval = 120,
        };
        refreshTimer.Tick += OnCancelClick;
        Resize += OnRefreshClick;
        ResizeEnd += OnPauseClick;
        // Runs last because it returns early until secondaryButton has been assigned above.
        UpdateWindowToggle();
    }

    /// <summary>
    /// Every command button is 46 by 50 pixels, kept out of the tab order, and registered in
    /// actionButtons. The danger variant uses a 15-point font, a Danger hover color and a fixed red
    /// when pressed. The others use 12 points, SurfaceRaised on hover and Selection when pressed.
    /// </summary>
    private Button CreateCommandButton(string text, string accessibleName, bool isDanger)
    {
        Button button = new Button();
        button.AccessibleName = accessibleName;
        button.AccessibleDescription = string.Concat(accessibleName, EncryptedStrings.Lookup(8616));
        button.BackColor = Palette.CommandRail;
        button.FlatStyle = FlatStyle.Flat;
        button.Font = new Font(EncryptedStrings.Lookup(31), isDanger ? 15f : 12f, FontStyle.Regular);
        button.ForeColor = Palette.TextPrimary;
        button.Margin = Padding.Empty;
        button.Padding = Padding.Empty;
        button.Size = new Size(46, 50);
        button.TabStop = false;
        button.Text = text;
        button.UseVisualStyleBackColor = false;
        button.FlatAppearance.BorderSize = 0;
        button.FlatAppearance.MouseOverBackColor = (isDanger ? Palette.Danger : Palette.SurfaceRaised);
        button.FlatAppearance.MouseDownBackColor = (isDanger ? Color.FromArgb(198, 40, 40) : Palette.Selection);
        actionButtons.Add(button);
        return button;
    }

    private void HookMouseDown(Control control)
    {
        control.MouseDown += OnTitleMouseDown;
    }

    private void RunPrimaryAction()
    {
        WindowStateToggler.Run(WindowStateToggler.Create(this));
    }

    /// <summary>
    /// Gives the secondary button one text and accessible name while maximized. In any other window
    /// state it uses the same strings it was created with.
    /// </summary>
    private void UpdateWindowToggle()
    {
        if (secondaryButton == null)
        {
            return;
        }

        secondaryButton.Text = ((base.WindowState == FormWindowState.Maximized) ? EncryptedStrings.Lookup(8617) : EncryptedStrings.Lookup(8612));
        secondaryButton.AccessibleName = ((base.WindowState == FormWindowState.Maximized) ? EncryptedStrings.Lookup(4159) : EncryptedStrings.Lookup(8613));
    }

    /// <summary>
    /// The handler is created before the layout check and is simply dropped when layout is null.
    /// The context menu is created once, registered with the components container, and reused on
    /// later calls.
    /// </summary>
    private void AttachStatusMenu()
    {
        MenuOpeningHandler handler = new MenuOpeningHandler();
        handler.Owner = this;
        if (layout == null)
        {
            return;
        }

        handler.MenuStrip = contextMenu ?? (contextMenu = new ContextMenuStrip(components));
        handler.MenuStrip.Opening += handler.OnClosing;
        layout.MenuButton.ContextMenuStrip = handler.MenuStrip;
        layout.MenuButton.FlatAppearance.BorderSize = 1;
        layout.MenuButton.FlatAppearance.BorderColor = Palette.Border;
        layout.MenuButton.FlatAppearance.MouseOverBackColor = Palette.SurfaceRaised;
        layout.MenuButton.FlatAppearance.MouseDownBackColor = Palette.Selection;
        // Clicking the menu button goes to handler.OnShowMenu, and the menu's Opening event is
        // wired to handler.OnClosing.
        layout.MenuButton.Click += handler.OnShowMenu;
        toolTip.SetToolTip(layout.MenuButton, EncryptedStrings.Lookup(30));
    }

    /// <summary>
    /// Rebuilds the context menu from scratch. It creates one submenu per ButtonPayload value, in
    /// the order Enum.GetValues returns, and each submenu holds the nav buttons whose action
    /// belongs to that group. It does nothing until AttachStatusMenu has created the menu, or once
    /// the menu is disposed.
    /// </summary>
    private void RebuildSectionMenu()
    {
        if (contextMenu == null || contextMenu.IsDisposed)
        {
            return;
        }

        // Old items are removed from index 0 one at a time and disposed, so replaced menu items do
        // not linger.
        while (contextMenu.Items.Count > 0)
        {
            ToolStripItem oldItem = contextMenu.Items[0];
            contextMenu.Items.RemoveAt(0);
            oldItem.Dispose();
        }

        ThemeDefinition palette = Palette;
        contextMenu.BackColor = palette.Surface;
        contextMenu.ForeColor = palette.TextPrimary;
        contextMenu.ShowCheckMargin = true;
        contextMenu.ShowImageMargin = false;
        ButtonPayload[] groups = Enum.GetValues<ButtonPayload>();
        for (int index = 0; index < groups.Length; index++)
        {
            ButtonPayload group = groups[index];
            ToolStripMenuItem groupItem = new ToolStripMenuItem(GroupTitle(group))
            {
                BackColor = palette.Surface,
                ForeColor = palette.TextPrimary
            };
            foreach (Button button in navButtons)
            {
                // A separate handler per item keeps each click tied to its own action. A single
                // shared handler would end up holding only the last key assigned.
                PendingActionHandler pending = new PendingActionHandler();
                pending.Owner = this;
                ButtonAction value;
                // TryGetValue skips buttons that have no entry in buttonItems instead of throwing.
                if (buttonItems.TryGetValue(button, out value) && GroupFor(value) == group)
                {
                    // Disabled buttons become disabled items with secondary text and use the plain
                    // button text as their tooltip. The item matching selectedItem is checked.
                    ToolStripMenuItem item = new ToolStripMenuItem(button.Text)
                    {
                        AccessibleName = EncryptedStrings.Lookup(8618) + PageTitle(value),
                        BackColor = palette.Surface,
                        Checked = (value == selectedItem),
                        CheckOnClick = false,
                        Enabled = button.Enabled,
                        ForeColor = (button.Enabled ? palette.TextPrimary : palette.TextSecondary),
                        Tag = value,
                        ToolTipText = (button.Enabled ? (EncryptedStrings.Lookup(8618) + PageTitle(value)) : button.Text)
                    };
                    pending.Key = value;
                    item.Click += pending.OnEvent;
                    groupItem.DropDownItems.Add(item);
                }
            }

            // Groups with no matching buttons are disposed and left out of the menu.
            if (groupItem.DropDownItems.Count == 0)
            {
                groupItem.Dispose();
                continue;
            }

            groupItem.Checked = (GroupFor(selectedItem) == group);
            contextMenu.Items.Add(groupItem);
        }
    }

    /// <summary>
    /// Does nothing once the form is disposed or disposing. Before the window handle exists, the
    /// action runs at once on the calling thread, since BeginInvoke needs a handle. After that, it
    /// is queued to the UI thread and this method returns without waiting.
    /// </summary>
    private void InvokeWhenReady(Action action)
    {
        if (!IsDisposed && !Disposing)
        {
            if (!IsHandleCreated)
            {
                action();
            }
            else
            {
                BeginInvoke(action);
            }
        }
    }
}
