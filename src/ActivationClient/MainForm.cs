/*
 * Builds and styles the application's main window: a borderless form whose content is a ShellView
 * shell with a command rail, a sidebar of navigation buttons, a tab control and a hidden right
 * pane. The constructor rejects null dependencies, creates the lookup client and a theme notifier,
 * and then runs InitializeComponents, ConfigureWindow and ApplyFormStyle in that order.
 * InitializeComponents must run first because it creates mainTabs, which ApplyFormStyle later
 * places in the layout's left pane. Every colour comes from the theme notifier's current theme.
 * Each sidebar button is tied to a ButtonAction through its own NavClickHandler and registered in
 * several lookup tables, so code can go from a button to its action or from an action to its
 * button and callback.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Windows.Forms;
using App.Analysis;
using App.Controls;
using App.Flags;
using App.Resources;
using Microsoft.Web.WebView2.WinForms;
using VulnerabilityFeeds;
namespace ActivationClient;
public partial class MainForm : Form
{
	/// <summary>
	/// Win32 message that sets a window's icon; IconSmall and IconBig are the wParam values that
	/// pick the small (0) or large (1) icon slot.
	/// </summary>
	private const int WM_SETICON = 128;

	private const int IconSmall = 0;

	private const int IconBig = 1;

	/// <summary>
	/// URI policy passed to the constructor; the constructor throws if it is null.
	/// </summary>
	private readonly TrustedUriPolicy host;

	private readonly LookupClient lookupClient;

	/// <summary>
	/// Injected delegate that shows a folder picker owned by a given window and returns a string;
	/// the constructor requires it to be non-null.
	/// </summary>
	private readonly Func<IWin32Window, string> folderPicker;

	/// <summary>
	/// Injected path check; the constructor requires it to be non-null.
	/// </summary>
	private readonly Func<string, bool> pathValidator;

	private readonly ThemeNotifier paletteHost;

	/// <summary>
	/// Stores the constructor's monitor flag; the same flag also turns off ShowInTaskbar at the end
	/// of construction.
	/// </summary>
	private readonly bool hideTaskbar;

	/// <summary>
	/// Set in ConfigureWindow to the executable's associated icon, or to a copy of the system
	/// application icon if none can be extracted.
	/// </summary>
	private Icon appIcon;

	private IContainer components;

	private TabControl mainTabs;

	private ShellView layout;

	private Button headerButton;

	private Button secondaryButton;

	private FlowLayoutPanel commandBar;

	private ContextMenuStrip contextMenu;

	private System.Windows.Forms.Timer refreshTimer;

	private bool busy;

	private int dpiValue;

	private int activeIndex;

	private Label statusLabel;

	private Label footerLabel;

	private Label captionLabel;

	private ButtonAction selectedItem;

	private TabPage overviewPage;

	private TabPage guardPage;

	private TabPage scansPage;

	private TabPage HomeTab;

	private TabPage ReportsTab;

	private TabPage ExportTab;

	private TabPage SettingsTab;

	private TabPage ActionsTab;

	private TabPage LogTab;

	private TabPage LogPanel;

	private TabPage DetailsTab;

	private TabPage lookupPage;

	private TabPage memoryForensicsPage;

	private TabPage automatedUnpackerPage;

	private TabPage cisoReportPage;

	private TabPage cisoExtrasPage;

	private TabPage intelligencePage;

	private TabPage threatNewsPage;

	private TabPage cveAlertsPage;

	private TabPage darkWebPage;

	private TabPage reportsPage;

	private TabPage ToolsTab;

	private TabPage databaseManagerPage;

	private TabPage ransomwareGuardPage;

	private TabPage enterprisePage;

	private TabPage securityIntegrationsPage;

	private TabPage managementPage;

	private TabPage updatePage;

	private TabPage helpPage;

	private TabPage[] enterprisePages;

	private ObservationPublisher scanner;

	private NotifyIcon trayIcon;

	private Icon trayIconImage;

	private ContextMenuStrip trayMenu;

	private Button PrimaryButton;

	private Label SuccessStatusLabel;

	private Label DangerStatusLabel;

	private Label WarningStatusLabel;

	private Label InfoStatusLabel;

	private Label accentLabel;

	private Label captionLabel2;

	private ListView evidenceList;

	private ComboBox languageBox;

	private bool loaded;

	private TableLayoutPanel RootLayout;

	private Panel HeaderPanel;

	private TableLayoutPanel StatusLayout;

	private TableLayoutPanel ActionLayout;

	private Control ContentView;

	private TableLayoutPanel FooterLayout;

	private Panel OverlayPanel;

	private RowStyle OverlayRowStyle;

	private PictureBox LogoBox;

	private Image BackgroundImage;

	private TextBox searchBox;

	private Panel ListPanel;

	private Button AccentButton;

	private Button IntelligenceButton;

	private Button SecondaryButton;

	private Button FirstActionButton;

	private Button IntelligenceActionButton;

	private Button savePdfButton;

	private Label homeCaption;

	private WebView2 homeWebView;

	private Label homeWebViewNotice;

	private DataGridView scanResultsGrid;

	private DataGridView scanDetailsGrid;

	private DataGridView signatureResultsGrid;

	private DataGridView signatureDetailsGrid;

	private ThemedTabControl reportStrip;

	private ThemedTabControl exportSelector;

	private ComboBox OptionComboBox;

	private TextBox NameTextBox;

	private Button BrowseButton;

	private TextBox SecretTextBox;

	private Button RevealButton;

	private Label HintLabel;

	private Button CancelButton;

	private Button SaveButton;

	private Button ResetButton;

	private Button DeleteButton;

	private Label detailLabel;

	private WebView2 detailView;

	private Label detailTitle;

	private ListView historyList;

	private RichTextBox detailsBox;

	private WebView2 detailsWebView;

	private Label detailsNotice;

	private Button copyButton;

	private Button actionButton;

	private Button exportButton;

	private FlowLayoutPanel actionFlowPanel;

	private FlowLayoutPanel tagPanel;

	private Label actionHint;

	private DataGridView resultsGrid;

	private TableLayoutPanel actionLayout;

	private Panel actionWarningPanel;

	private Panel resultsPanel;

	private Button firstToolButton;

	private Button secondToolButton;

	private Button moveButton;

	private ListView firstListView;

	private ListView archiveList;

	private ThemedTabControl archiveTabs;

	private Label archiveLabel;

	private Panel toolsWarningPanel;

	private Panel bottomPanel;

	private Form dialogForm;

	private TableLayoutPanel dialogGrid;

	private CatalogPage dialogBanner;

	private ListView customHashesView;

	private ListView customSignaturesView;

	private ListView customYaraView;

	private ListView plainHashesView;

	private ListView removedFilesView;

	private ListView itemList6;

	private ListView itemList7;

	private ListView historyView;

	private ThemedTabControl categoryTabs;

	private CatalogPage dialogNotice;

	private TextBox inputBox;

	private Button okButton;

	private Button cancelButton;

	private Button applyButton;

	private Button deleteButton;

	private Button refreshButton;

	private Button closeButton;

	private Label messageLabel;

	private Panel footerPanel;

	private FlowLayoutPanel buttonFlow;

	private Panel contentPanel;

	private TableLayoutPanel footerGrid;

	/// <summary>
	/// Created first in the constructor, so it exists before any other setup step runs.
	/// </summary>
	private readonly CancellationTokenSource cancelSource;

	private bool isShuttingDown;

	private Button scanButton;

	private Button PrimaryButton2;

	private Button markCleanButton;

	private Button ConfirmButton;

	private DataGridView SummaryGrid;

	private DataGridView DetailGrid;

	private TextBox keyBox;

	private TextBox SearchBox;

	private CheckBox autoRefreshCheck;

	private CheckBox FilterCheckBox;

	private Label SelectionLabel;

	private Label CountLabel;

	private TableLayoutPanel mainLayout;

	private Panel stripPanel;

	private FlowLayoutPanel stripFlow;

	private TableLayoutPanel bodyLayout;

	private TableLayoutPanel RootLayout2;

	private Panel ContentPanel;

	private FlowLayoutPanel FilterFlow;

	private TableLayoutPanel DetailLayout;

	private WebView2 mainView;

	private Label mainCaption;

	private WebView2 PreviewView;

	private Label PreviewCaption;

	private CatalogPage ChartHost;

	private IReadOnlyList<Advisory> profiles;

	private IReadOnlyList<Advisory> recentProfiles;

	private IReadOnlyList<Draft> plugins;

	private IReadOnlyList<QueryOptions> extensions;

	private readonly HttpClient httpClient;

	private AdvisoryFeedCollector updateService;

	private VulnerabilityFeedClient downloadCache;

	/// <summary>
	/// Both path sets use ordinal comparison, so paths that differ only in letter case count as
	/// different entries.
	/// </summary>
	private readonly HashSet<string> knownPaths;

	private readonly HashSet<string> pinnedPaths;

	private bool dirty;

	private bool navigating;

	private TextBox pathBox;

	private readonly Dictionary<TabPage, Action> tabActions;

	/// <summary>
	/// The next four collections are filled together by AddNavItem. navButtons keeps the order of
	/// addition. buttonItems maps a button to its action, itemButtons maps an action back to its
	/// button, and itemActions maps an action to the callback that the button's click also runs.
	/// </summary>
	private readonly List<Button> navButtons = new List<Button>();

	private readonly List<Button> footerButtons = new List<Button>();

	private readonly List<Button> actionButtons = new List<Button>();

	private readonly Dictionary<Button, ButtonAction> buttonItems = new Dictionary<Button, ButtonAction>();

	private readonly Dictionary<Button, ButtonPayload> buttonGroups = new Dictionary<Button, ButtonPayload>();

	private readonly Dictionary<ButtonAction, Button> itemButtons = new Dictionary<ButtonAction, Button>();

	private readonly Dictionary<ButtonAction, Action> itemActions = new Dictionary<ButtonAction, Action>();

	/// <summary>
	/// Delays are in milliseconds: a tip appears after 250 ms, moves between controls after 100 ms
	/// and hides after 5 s. ShowAlways shows tips even when the form is not the active window.
	/// </summary>
	private readonly ToolTip toolTip = new ToolTip
	{
		AutoPopDelay = 5000,
		InitialDelay = 250,
		ReshowDelay = 100,
		ShowAlways = true
	};

	/// <summary>
	/// Created on first use in AddNavItem and then shared by every navigation button, so only one
	/// Font object is allocated for all of them.
	/// </summary>
	private Font? buttonFont;

	private bool ready;

	/// <summary>
	/// Collections are set to empty values before the null checks run. The three checks throw
	/// ArgumentNullException for a null policy, folder picker or path validator. The lookup client
	/// is built from the monitor flag, the downloader and the update prompt, and the scanner field
	/// takes its Throttle.
	/// </summary>
	internal MainForm(TrustedUriPolicy uriPolicy, bool monitor, Func<IWin32Window, string> pickFolder, Func<string, bool> validatePath, Func<bool, string> initialUpdatePrompt, IContentDownloader environmentOptions)
	{
		cancelSource = new CancellationTokenSource();
		profiles = Array.Empty<Advisory>();
		recentProfiles = Array.Empty<Advisory>();
		plugins = Array.Empty<Draft>();
		extensions = Array.Empty<QueryOptions>();
		httpClient = new HttpClient();
		knownPaths = new HashSet<string>(StringComparer.Ordinal);
		pinnedPaths = new HashSet<string>(StringComparer.Ordinal);
		tabActions = new Dictionary<TabPage, Action>();
		// The argument name passed to each ArgumentNullException comes from the string lookup
		// table.
		host = uriPolicy ?? throw new ArgumentNullException(EncryptedStrings.Lookup(8578));
		hideTaskbar = monitor;
		folderPicker = pickFolder ?? throw new ArgumentNullException(EncryptedStrings.Lookup(8579));
		pathValidator = validatePath ?? throw new ArgumentNullException(EncryptedStrings.Lookup(8580));
		lookupClient = LookupClient.Create(monitor, environmentOptions, initialUpdatePrompt);
		scanner = lookupClient.Throttle;
		// The theme notifier is given the thread's current SynchronizationContext. When none is
		// installed yet, as is usual before the first form runs, a new
		// WindowsFormsSynchronizationContext is created instead.
		paletteHost = new ThemeNotifier(new PreferenceFile(PreferenceFile.DefaultPath), SynchronizationContext.Current ?? new WindowsFormsSynchronizationContext());
		// Order matters: components first, because ConfigureWindow and ApplyFormStyle use the form
		// and the mainTabs control that it creates.
		InitializeComponents();
		ConfigureWindow();
		ApplyFormStyle();
		if (monitor)
		{
			base.ShowInTaskbar = false;
		}
	}

	/// <summary>
	/// Native user32 entry points. Two of them bind SendMessage under the ANSI and wide names, and
	/// one binds ReleaseCapture under a descriptive alias.
	/// </summary>
	[DllImport("user32.dll", EntryPoint = "SendMessage")]
	private static extern IntPtr SendMessage(IntPtr hWnd, int Msg, IntPtr wParam, IntPtr lParam);

	[DllImport("user32.dll", EntryPoint = "ReleaseCapture")]
	private static extern bool ReleaseCaptureForWindowDrag();

	[DllImport("user32.dll", EntryPoint = "SendMessageW")]
	private static extern IntPtr SendWindowMessage(IntPtr hWnd, int Msg, IntPtr wParam, IntPtr lParam);

	/// <summary>
	/// Uses a clone of the shared SystemIcons instance as the fallback, so that disposing appIcon
	/// later cannot dispose the shared system icon. If the window handle already exists,
	/// HandleCreated will not fire again, so ActivateWindow is called immediately.
	/// </summary>
	private void ConfigureWindow()
	{
		appIcon = Icon.ExtractAssociatedIcon(Application.ExecutablePath) ?? (Icon)SystemIcons.Application.Clone();
		base.Icon = appIcon;
		base.ShowIcon = true;
		HandleCreated += OnShown;
		((Component)this).Disposed += OnFormClosed;
		if (base.IsHandleCreated)
		{
			ActivateWindow();
		}
	}

	/// <summary>
	/// Creates a native message sender for this form and runs it at once.
	/// </summary>
	private void ActivateWindow()
	{
		NativeMessageSender.Run(NativeMessageSender.Create(this));
	}

	/// <summary>
	/// ReleaseResources and the components container are cleaned up only on an explicit Dispose
	/// (disposing true). Base disposal runs in both cases.
	/// </summary>
	protected override void Dispose(bool disposing)
	{
		if (disposing)
		{
			ReleaseResources();
			components?.Dispose();
		}
		base.Dispose(disposing);
	}

	/// <summary>
	/// AutoScaleDimensions of 96 with AutoScaleMode.Dpi means the pixel sizes here are designed for
	/// 96 DPI and are scaled by the monitor's DPI. The window starts with a 1280×820 client area
	/// and cannot be shrunk below 960×640.
	/// </summary>
	private void InitializeComponents()
	{
		components = new Container();
		mainTabs = new ThemedTabControl
		{
			Dock = DockStyle.Fill,
			Margin = Padding.Empty,
			Name = EncryptedStrings.Lookup(8581),
			SelectedIndex = 0,
			TabIndex = 0
		};
		base.AutoScaleDimensions = new SizeF(96f, 96f);
		base.AutoScaleMode = AutoScaleMode.Dpi;
		base.ClientSize = new Size(1280, 820);
		MinimumSize = new Size(960, 640);
		base.Name = EncryptedStrings.Lookup(8582);
		base.StartPosition = FormStartPosition.CenterScreen;
		Text = EncryptedStrings.Lookup(8583);
	}

	/// <summary>
	/// Reads the notifier's theme on every access, so each colour reflects the theme that is
	/// current at the moment of the call.
	/// </summary>
	private ThemeDefinition Palette => paletteHost.CurrentTheme;

	/// <summary>
	/// Layout is suspended while the shell is built. The border is removed and the maximize and
	/// minimize boxes are disabled, leaving the shell's own panels as the visible frame. Existing
	/// controls are cleared so that only the shell remains. Home is selected as the first section.
	/// ApplyLayout runs before ResumeLayout(false), so resuming does not force another layout pass.
	/// </summary>
	private void ApplyFormStyle()
	{
		SuspendLayout();
		base.FormBorderStyle = FormBorderStyle.None;
		base.MaximizeBox = false;
		base.MinimizeBox = false;
		BackColor = Palette.Window;
		Font = new Font(EncryptedStrings.Lookup(20), 9f);
		layout = new ShellView
		{
			Dock = DockStyle.Fill
		};
		ApplyLayoutStyles();
		InitOverviewPage();
		InitializeTrayIcon();
		BuildCommandRail();
		base.Controls.Clear();
		base.Controls.Add(layout);
		layout.LeftPane.Controls.Add(mainTabs);
		layout.RightPane.Controls.Add(CreateOptionsPanel());
		// The options panel is added to the right pane but kept hidden at start-up.
		layout.RightPane.Visible = false;
		mainTabs.Dock = DockStyle.Fill;
		// mainTabs is typed as TabControl, so the theme can be set only through this
		// ThemedTabControl cast.
		if (mainTabs is ThemedTabControl val)
		{
			val.Theme = Palette;
		}
		AddHeaderLabels();
		AttachStatusMenu();
		SubscribeTheme();
		ShowSection(ButtonAction.Home);
		ApplyLayout();
		ResumeLayout(performLayout: false);
	}

	/// <summary>
	/// Does nothing until layout exists. Each shell panel gets a LayerRole tag that matches the
	/// palette slot of its background: the command rail, the sidebar, the window or the surface.
	/// Fixed sizes are 70 px for the brand height, 88 px for the menu width and 320 px for the
	/// sidebar width.
	/// </summary>
	private void ApplyLayoutStyles()
	{
		if (layout != null)
		{
			layout.BrandPanel.Tag = LayerRole.CommandRail;
			layout.MenuPanel.Tag = LayerRole.CommandRail;
			layout.MenuFlow.Tag = LayerRole.CommandRail;
			layout.SidebarPanel.Tag = LayerRole.Sidebar;
			layout.NavFlow.Tag = LayerRole.Sidebar;
			layout.BodyPanel.Tag = LayerRole.Window;
			layout.LeftPane.Tag = LayerRole.Window;
			layout.RightPane.Tag = LayerRole.Window;
			layout.StatusBar.Tag = LayerRole.Surface;
			layout.BrandPanel.Height = 70;
			layout.BrandPanel.Padding = new Padding(18, 10, 18, 10);
			layout.MenuPanel.Width = 88;
			layout.SidebarPanel.Width = 320;
			layout.LogoPicture.Width = 44;
			layout.LogoPicture.SizeMode = PictureBoxSizeMode.Zoom;
			layout.BrandPanel.BackColor = Palette.CommandRail;
			layout.MenuPanel.BackColor = Palette.CommandRail;
			layout.MenuFlow.BackColor = Palette.CommandRail;
			layout.SidebarPanel.BackColor = Palette.Sidebar;
			layout.NavFlow.BackColor = Palette.Sidebar;
			layout.BodyPanel.BackColor = Palette.Window;
			layout.LeftPane.BackColor = Palette.Window;
			layout.RightPane.BackColor = Palette.Window;
			layout.StatusBar.BackColor = Palette.Surface;
			layout.LogoPicture.Image = CreateLogo(42, 42);
			layout.TitleLabel.Width = 110;
			layout.TitleLabel.Text = EncryptedStrings.Lookup(22);
			layout.TitleLabel.Font = new Font(EncryptedStrings.Lookup(20), 15f, FontStyle.Bold);
			layout.TitleLabel.ForeColor = Palette.TextPrimary;
			layout.SubtitleLabel.ForeColor = Palette.TextPrimary;
			layout.SidebarTitle.ForeColor = Palette.TextPrimary;
			layout.SidebarTitle.Font = new Font(EncryptedStrings.Lookup(20), 12f, FontStyle.Bold);
			layout.VersionLabel.ForeColor = Palette.TextPrimary;
			layout.VersionLabel.Text = EncryptedStrings.Lookup(8584);
			layout.SidebarFooter.ForeColor = Palette.Danger;
			layout.SidebarFooter.Font = new Font(EncryptedStrings.Lookup(20), 9.75f, FontStyle.Bold);
			layout.SidebarFooter.Image = null;
			layout.SidebarFooter.Padding = new Padding(6, 0, 0, 0);
			layout.NavFlow.AutoScroll = true;
			layout.SidebarFooter.Text = EncryptedStrings.Lookup(8585);
			headerButton = new Button
			{
				AccessibleName = EncryptedStrings.Lookup(8586),
				Dock = DockStyle.Fill,
				Font = new Font(EncryptedStrings.Lookup(20), 9f, FontStyle.Bold, GraphicsUnit.Point, 0),
				Margin = Padding.Empty,
				Name = EncryptedStrings.Lookup(8587),
				TabIndex = 0,
				Text = EncryptedStrings.Lookup(8588),
				UseMnemonic = false
			};
			// Font, margin, minimum size and dock are set again after ApplyStyle, so these values
			// are the ones that remain whatever the styler assigns.
			ButtonStyler.ApplyStyle(headerButton, Palette, ButtonRole.Primary, 86);
			headerButton.Font = new Font(EncryptedStrings.Lookup(20), 9f, FontStyle.Bold, GraphicsUnit.Point, 0);
			headerButton.Margin = new Padding(3, 4, 3, 4);
			headerButton.MinimumSize = new Size(86, 33);
			headerButton.Dock = DockStyle.Fill;
			// Clicking the header button raises OnStatusChanged.
			headerButton.Click += OnStatusChanged;
			layout.BrandSpacer.Controls.Add(headerButton);
			layout.BrandSpacer.Width = 108;
			// Both navigation builders run only inside the layout null check, after the brand area
			// is styled.
			BuildNavigation();
			BuildMenuNavigation();
		}
	}

	/// <summary>
	/// Clears the sidebar flow and adds items in the order listed, which is their top-to-bottom
	/// order in the sidebar. Some buttons come ready-made from the shell. The others are new
	/// buttons created with only a name, and AddNavItem gives them the same styling as the rest.
	/// </summary>
	private void BuildNavigation()
	{
		if (layout == null)
		{
			return;
		}
		layout.NavFlow.Controls.Clear();
		AddNavItem(layout.HomeNavButton, ButtonAction.Home, EncryptedStrings.Lookup(24), IconStyle.Home);
		AddNavItem(layout.GuardNavButton, ButtonAction.Guard, EncryptedStrings.Lookup(38), IconStyle.Shield);
		AddNavItem(CreateNavButton(EncryptedStrings.Lookup(8589)), ButtonAction.RansomwareGuard, EncryptedStrings.Lookup(7204), IconStyle.Shield);
		AddNavItem(layout.ReportsNavButton, ButtonAction.Reports, EncryptedStrings.Lookup(39), IconStyle.Report);
		AddNavItem(layout.QuarantineNavButton, ButtonAction.Quarantine, EncryptedStrings.Lookup(40), IconStyle.Report);
		AddNavItem(CreateNavButton(EncryptedStrings.Lookup(8590)), ButtonAction.Scans, EncryptedStrings.Lookup(7228), IconStyle.Search);
		AddNavItem(CreateNavButton(EncryptedStrings.Lookup(8591)), ButtonAction.Update, EncryptedStrings.Lookup(4011), IconStyle.Management);
		AddNavItem(CreateNavButton(EncryptedStrings.Lookup(8592)), ButtonAction.SecurityIntegrations, EncryptedStrings.Lookup(8593), IconStyle.Search);
		AddNavItem(CreateNavButton(EncryptedStrings.Lookup(8594)), ButtonAction.AutomatedUnpacker, EncryptedStrings.Lookup(3748), IconStyle.Package);
		AddNavItem(layout.ThreatNewsNavButton, ButtonAction.ThreatNews, EncryptedStrings.Lookup(41), IconStyle.Search);
		AddNavItem(CreateNavButton(EncryptedStrings.Lookup(8595)), ButtonAction.Lookup, EncryptedStrings.Lookup(7220), IconStyle.Search);
		AddNavItem(CreateNavButton(EncryptedStrings.Lookup(8596)), ButtonAction.MemoryForensics, EncryptedStrings.Lookup(7222), IconStyle.Advanced);
		// This item is the only one with a separate accessible name; every other item uses its
		// visible label.
		AddNavItem(CreateNavButton(EncryptedStrings.Lookup(8597)), ButtonAction.FinalCisoReport, EncryptedStrings.Lookup(8598), IconStyle.Search, EncryptedStrings.Lookup(7224));
		AddNavItem(layout.IntelligenceNavButton, ButtonAction.Intelligence, EncryptedStrings.Lookup(42), IconStyle.Management);
		AddNavItem(layout.CveAlertsNavButton, ButtonAction.CveAlerts, EncryptedStrings.Lookup(43), IconStyle.ZeroDay);
		AddNavItem(CreateNavButton(EncryptedStrings.Lookup(8599)), ButtonAction.Management, EncryptedStrings.Lookup(3841), IconStyle.Management);
		AddNavItem(CreateNavButton(EncryptedStrings.Lookup(8600)), ButtonAction.DarkWebIntel, EncryptedStrings.Lookup(7202), IconStyle.Advanced);
		AddNavItem(CreateNavButton(EncryptedStrings.Lookup(8601)), ButtonAction.DatabaseManager, EncryptedStrings.Lookup(7196), IconStyle.Search);
		AddNavItem(layout.EnterpriseToolsNavButton, ButtonAction.EnterpriseTools, EncryptedStrings.Lookup(44), IconStyle.Advanced);
		AddNavItem(layout.HelpNavButton, ButtonAction.Help, EncryptedStrings.Lookup(45), IconStyle.Help);
	}

	/// <summary>
	/// Sets only the button's Name; AddNavItem applies all the styling and wiring.
	/// </summary>
	private Button CreateNavButton(string name)
	{
		return new Button
		{
			Name = name
		};
	}

	/// <summary>
	/// Each call creates its own handler that holds this form and the target action. The method
	/// returns before touching the button if layout is null. A button ends up 260×40 with a 26-px
	/// accent icon left of left-aligned text. UseMnemonic is off so an ampersand in a label is
	/// shown as written.
	/// </summary>
	private void AddNavItem(Button button, ButtonAction id, string commandLabel, IconStyle iconGlyph, string? accessibleName = null)
	{
		NavClickHandler handler = new NavClickHandler();
		handler.Owner = this;
		handler.Target = id;
		if (layout == null)
		{
			return;
		}
		button.AccessibleName = accessibleName ?? commandLabel;
		button.AutoEllipsis = false;
		button.BackColor = Palette.Sidebar;
		button.Cursor = Cursors.Hand;
		button.FlatStyle = FlatStyle.Flat;
		button.FlatAppearance.BorderSize = 0;
		button.FlatAppearance.MouseOverBackColor = Palette.SurfaceRaised;
		button.FlatAppearance.MouseDownBackColor = Palette.Selection;
		// Creates the shared bold font on the first call and reuses it on every later call.
		button.Font = buttonFont ?? (buttonFont = new Font(EncryptedStrings.Lookup(20), 10f, FontStyle.Bold));
		button.ForeColor = Palette.TextPrimary;
		button.Image = CreateIcon(26, Palette.Accent, iconGlyph);
		button.ImageAlign = ContentAlignment.MiddleLeft;
		button.Margin = new Padding(0, 0, 0, 6);
		button.MinimumSize = new Size(0, 40);
		button.Padding = new Padding(10, 0, 6, 0);
		button.Size = new Size(260, 40);
		button.Text = commandLabel;
		button.TextAlign = ContentAlignment.MiddleLeft;
		button.TextImageRelation = TextImageRelation.ImageBeforeText;
		button.UseMnemonic = false;
		button.UseVisualStyleBackColor = false;
		// The handler's Invoke method becomes its Callback before anything is registered, so the
		// Action stored in itemActions runs the same navigation that the button's Click event
		// triggers.
		handler.Callback = handler.Invoke;
		button.Click += handler.OnEvent;
		navButtons.Add(button);
		// Dictionary.Add throws ArgumentException on a duplicate key, so a given button or
		// ButtonAction can be registered only once in these maps.
		buttonItems.Add(button, handler.Target);
		itemActions.Add(handler.Target, handler.Callback);
		itemButtons.Add(handler.Target, button);
		layout.NavFlow.Controls.Add(button);
	}
}
