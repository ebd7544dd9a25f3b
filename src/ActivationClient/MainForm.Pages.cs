using System.Text.Json;
using App.Analysis;
using App.Controls;
using App.Resources;
using Microsoft.Web.WebView2.WinForms;

namespace ActivationClient;

/// <summary>
/// The section pages. Scans, Lookup, the three feed pages, the database manager and Help carry
/// the operations the window has handlers for; the paid edition's pages stay navigable with their
/// controls shown, disabled and wired to nothing.
/// </summary>
public partial class MainForm : Form
{
    private DataGridView mainGrid;

    private TabPage CreateOverviewPage() => CreateTabPage(PageTitle(ButtonAction.Home), CreateSplitLayout());

    private TabPage CreatePaidPage(ButtonAction section)
    {
        var body = new BufferedTablePanel { ColumnCount = 1, Dock = DockStyle.Fill, RowCount = 3 };
        // An 80-pixel header row, a list card taking the remaining height, and a 48-pixel row of
        // buttons.
        body.RowStyles.Add(new RowStyle(SizeType.Absolute, 80f));
        body.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
        body.RowStyles.Add(new RowStyle(SizeType.Absolute, 48f));
        body.Controls.Add(CreateHeaderPanel(PageTitle(section), ProductEdition.Notices[0]), 0, 0);
        body.Controls.Add(CreateListCard(PageTitle(section)), 0, 1);
        body.Controls.Add(CreateButtonGrid(), 0, 2);
        return CreateTabPage(PageTitle(section), body);
    }

    private TabPage CreateGuardPage() => CreatePaidPage(ButtonAction.Guard);

    private TabPage CreateMemoryForensicsPage() => CreatePaidPage(ButtonAction.MemoryForensics);

    private TabPage CreateAutomatedUnpackerPage() => CreatePaidPage(ButtonAction.AutomatedUnpacker);

    private TabPage CreateCisoReportPage() => CreatePaidPage(ButtonAction.FinalCisoReport);

    private TabPage CreateCisoExtrasPage() => CreateTabPage(PageTitle(ButtonAction.FinalCisoReport), CreateDetailPanel());

    private TabPage CreateDarkWebPage() => CreatePaidPage(ButtonAction.DarkWebIntel);

    private TabPage CreateReportsPage() => CreatePaidPage(ButtonAction.Reports);

    private TabPage CreateQuarantinePage() => CreatePaidPage(ButtonAction.Quarantine);

    private TabPage CreateRansomwareGuardPage() => CreatePaidPage(ButtonAction.RansomwareGuard);

    private TabPage CreateSecurityIntegrationsPage() => CreatePaidPage(ButtonAction.SecurityIntegrations);

    private TabPage CreateManagementPage() => CreatePaidPage(ButtonAction.Management);

    private TabPage CreateUpdatePage() => CreatePaidPage(ButtonAction.Update);

    private TabPage[] CreateEnterprisePages() => [CreateOverviewTab(), CreatePaidPage(ButtonAction.EnterpriseTools)];

    /// <summary>
    /// The help view of the shown section, and the display language.
    /// </summary>
    private TabPage CreateHelpPage()
    {
        ChartHost = new CatalogPage { Dock = DockStyle.Fill };
        var body = new BufferedTablePanel { ColumnCount = 1, Dock = DockStyle.Fill, RowCount = 2 };
        body.RowStyles.Add(new RowStyle(SizeType.Absolute, 44f));
        body.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
        body.Controls.Add(BuildLanguagePanel(), 0, 0);
        body.Controls.Add(ChartHost, 0, 1);
        return CreateTabPage(PageTitle(ButtonAction.Help), body);
    }

    private void EnsureScanTabs()
    {
        // Each ??= builds its tab only once. The grid and selector fields inside an argument are
        // assigned only on that first build, because ??= skips the right side when the tab exists.
        scansPage ??= CreateScansPage();
        ReportsTab ??= CreateResultTabs("Results", scanResultsGrid = CreateOverviewGrid(), scanDetailsGrid = CreateSectionsGrid(), out reportStrip);
        ExportTab ??= CreateResultTabs("Signature results", signatureResultsGrid = CreateImportsGrid(), signatureDetailsGrid = CreateStringsGrid(), out exportSelector);
        SettingsTab ??= CreateTabPage("Settings", CreateButtonGrid());
        ActionsTab ??= CreateTabPage("Actions", CreateSelectorPanel());
    }

    private void EnsureLookupTabs()
    {
        lookupPage ??= CreateLookupPage();
        // As above, the web views and labels are created and assigned only when their tab is still
        // null.
        LogTab ??= CreateTabPage("Report", CreateViewPanel(detailView = new WebView2 { Dock = DockStyle.Fill }, detailTitle = CreateEllipsisLabel(string.Empty)));
        LogPanel ??= CreateTabPage("Document", CreateViewPanel(detailsWebView = new WebView2 { Dock = DockStyle.Fill }, detailsNotice = CreateEllipsisLabel(string.Empty)));
        if (DetailsTab == null)
        {
            detailsBox = new RichTextBox { Dock = DockStyle.Fill, ReadOnly = true };
            historyList = CreateListView(["Item", "Value"]);
            var body = new SplitContainer { Dock = DockStyle.Fill, Orientation = Orientation.Horizontal };
            body.Panel1.Controls.Add(detailsBox);
            body.Panel2.Controls.Add(historyList);
            DetailsTab = CreateTabPage("Details", body);
        }
    }

    /// <summary>
    /// Scans and Lookup share the first tab's place; it holds the section's own home page.
    /// </summary>
    private void PrepareSectionTabs(ButtonAction section)
    {
        // Until EnsureScanTabs or EnsureLookupTabs has run, the chosen page field is null and so
        // is HomeTab.
        HomeTab = section == ButtonAction.Lookup ? lookupPage : scansPage;
    }

    private TabPage CreateScansPage()
    {
        homeCaption = CreateEllipsisLabel(string.Empty);
        homeCaption.Dock = DockStyle.Top;
        homeWebViewNotice = CreateEllipsisLabel(string.Empty);
        homeWebView = new WebView2 { Dock = DockStyle.Fill };
        FirstActionButton = CreateActionButton("hashScan", "Hash scan", true, Palette.TextPrimary);
        FirstActionButton.Click += OnLoadDataAsync;
        IntelligenceActionButton = CreateActionButton("patternScan", "Signature and YARA scan", true, Palette.TextPrimary);
        IntelligenceActionButton.Click += OnRunAsync;
        Button batchHash = CreateActionButton("batchHash", "Batch hash scan", true, Palette.TextPrimary);
        batchHash.Click += async (_, _) => await RunComparisonAsync(batchHash, false);
        Button batchPattern = CreateActionButton("batchPattern", "Batch signature scan", true, Palette.TextPrimary);
        batchPattern.Click += async (_, _) => await RunComparisonAsync(batchPattern, true);
        savePdfButton = CreateActionButton("savePdf", "Save report as PDF", true, Palette.TextPrimary);
        savePdfButton.Click += OnFormLoadAsync;
        // Hidden at first; the button stays out of the row until something makes it visible.
        savePdfButton.Visible = false;
        searchBox = CreateSearchBox(string.Empty, 200, false);
        var buttons = new BufferedFlowPanel { Dock = DockStyle.Top, AutoSize = true };
        buttons.Controls.AddRange([FirstActionButton, IntelligenceActionButton, batchHash, batchPattern, searchBox, savePdfButton]);
        var status = new BufferedFlowPanel { Dock = DockStyle.Top, AutoSize = true };
        status.Controls.AddRange([SuccessStatusLabel = new Label { AutoSize = true, ForeColor = Palette.Success }, DangerStatusLabel = new Label { AutoSize = true, ForeColor = Palette.Danger }]);
        var body = new Panel { Dock = DockStyle.Fill };
        // Docking runs from the last added control to the first. The buttons take the top, then
        // the caption, then the status row, and the view fills what remains.
        body.Controls.Add(CreateViewPanel(homeWebView, homeWebViewNotice));
        body.Controls.Add(status);
        body.Controls.Add(homeCaption);
        body.Controls.Add(buttons);
        return CreateTabPage(PageTitle(ButtonAction.Scans), body);
    }

    private static Control CreateViewPanel(WebView2 view, Label notice)
    {
        var panel = new Panel { Dock = DockStyle.Fill };
        notice.Dock = DockStyle.Top;
        notice.Height = 28;
        panel.Controls.Add(view);
        // Added after the view, so the 28-pixel notice docks first at the top and the view fills
        // the rest.
        panel.Controls.Add(notice);
        return panel;
    }

    private TabPage CreateLookupPage()
    {
        // The indicator kinds are the enum's names; CreateComboBox2 preselects the first.
        OptionComboBox = CreateComboBox2("indicatorKind", 160, [.. Enum.GetNames(typeof(IndicatorType))]);
        NameTextBox = CreateTextBox2(string.Empty, "Indicator", 360);
        BrowseButton = CreateActionButton("lookup", "Look up", true, Palette.TextPrimary);
        BrowseButton.Click += OnSearchClickAsync;
        CancelButton = CreateActionButton("upload", "Upload a file", true, Palette.TextPrimary);
        CancelButton.Click += (_, _) => SubmitFileForAnalysis();
        SecretTextBox = CreateTextBox2(string.Empty, "API key", 360);
        // The key is masked as it is typed.
        SecretTextBox.UseSystemPasswordChar = true;
        RevealButton = CreateActionButton("apiKey", "Set API key", true, Palette.TextPrimary);
        RevealButton.Click += OnActivateClick;
        HintLabel = CreateEllipsisLabel(string.Empty);
        detailLabel = CreateEllipsisLabel(string.Empty);
        var form = new BufferedFlowPanel { Dock = DockStyle.Top, AutoSize = true, FlowDirection = FlowDirection.LeftToRight, WrapContents = true };
        form.Controls.AddRange([OptionComboBox, NameTextBox, BrowseButton, CancelButton, SecretTextBox, RevealButton]);
        var body = new BufferedTablePanel { ColumnCount = 1, Dock = DockStyle.Fill, RowCount = 3 };
        body.RowStyles.Add(new RowStyle(SizeType.AutoSize));
        body.RowStyles.Add(new RowStyle(SizeType.Absolute, 28f));
        body.RowStyles.Add(new RowStyle(SizeType.Absolute, 28f));
        body.Controls.Add(form, 0, 0);
        body.Controls.Add(detailLabel, 0, 1);
        body.Controls.Add(HintLabel, 0, 2);
        return CreateTabPage(PageTitle(ButtonAction.Lookup), body);
    }

    private TabPage CreateIntelligencePage()
    {
        SummaryGrid = CreateDataGrid([]);
        SummaryGrid.AutoGenerateColumns = true;
        // Starts an async load and returns at once; the grid fills when the feeds arrive.
        LoadFeedsIntoGrid(SummaryGrid, true, true);
        return CreateTabPage(PageTitle(ButtonAction.Intelligence), SummaryGrid);
    }

    private TabPage CreateCveAlertsPage()
    {
        DetailGrid = CreateDataGrid([]);
        DetailGrid.AutoGenerateColumns = true;
        PreviewView = new WebView2 { Dock = DockStyle.Fill };
        PreviewCaption = CreateEllipsisLabel(string.Empty);
        DetailGrid.SelectionChanged += (_, _) => ShowCveDetails();
        LoadFeedsIntoGrid(DetailGrid, false, true);
        return CreateTabPage(PageTitle(ButtonAction.CveAlerts), CreateSplit(DetailGrid, CreateViewPanel(PreviewView, PreviewCaption)));
    }

    private TabPage CreateThreatNewsPage()
    {
        mainGrid = CreateDataGrid([]);
        mainGrid.AutoGenerateColumns = true;
        mainView = new WebView2 { Dock = DockStyle.Fill };
        mainCaption = CreateEllipsisLabel(string.Empty);
        mainGrid.SelectionChanged += (_, _) => ShowAdvisoryDetails();
        LoadFeedsIntoGrid(mainGrid, true, false);
        return CreateTabPage(PageTitle(ButtonAction.ThreatNews), CreateSplit(mainGrid, CreateViewPanel(mainView, mainCaption)));
    }

    private static SplitContainer CreateSplit(Control first, Control second)
    {
        var split = new SplitContainer { Dock = DockStyle.Fill, Orientation = Orientation.Horizontal };
        split.Panel1.Controls.Add(first);
        split.Panel2.Controls.Add(second);
        return split;
    }

    /// <summary>
    /// Reads the advisories and/or known-exploited-vulnerabilities feeds into a grid; a feed that
    /// fails leaves its message in the status bar.
    /// </summary>
    private async void LoadFeedsIntoGrid(DataGridView grid, bool advisories, bool vulnerabilities)
    {
        // The list collects both feeds. If the second feed fails, the first one's items are still
        // shown.
        var items = new List<Advisory>();
        try
        {
            if (advisories)
            {
                profiles = (await lookupClient.FetchPrimaryFeedAsync(cancelSource.Token)).Items;
                items.AddRange(profiles);
            }

            if (vulnerabilities)
            {
                recentProfiles = (await lookupClient.FetchSecondaryFeedAsync(cancelSource.Token)).Items;
                items.AddRange(recentProfiles);
            }
        }
        catch (Exception exception) when (exception is HttpRequestException or InvalidDataException or InvalidOperationException or IOException or JsonException or System.Xml.XmlException or TaskCanceledException)
        {
            if (IsHandleReady() && statusLabel != null)
            {
                statusLabel.Text = exception.Message;
            }
        }

        // The window may have closed while the feeds were awaited, so the grid is touched only
        // while the handle exists.
        if (IsHandleReady())
        {
            // Set once with everything loaded; AutoGenerateColumns builds the columns from the
            // Advisory properties.
            grid.DataSource = items;
        }
    }

    private TabPage CreateDatabaseManagerPage()
    {
        categoryTabs = new ThemedTabControl { Dock = DockStyle.Fill, Theme = Palette };
        customHashesView = CreateListView(["Name", "Folder", "Size", "Status"]);
        customSignaturesView = CreateListView(["Name", "Folder", "Size", "Status"]);
        customYaraView = CreateListView(["Name", "Folder", "Size", "Status"]);
        plainHashesView = CreateListView(["Name", "Folder", "Size", "Status"]);
        removedFilesView = CreateListView(["Name", "Folder", "Size", "Status"]);
        // The tab order differs from FillRuleLists, which is fine: each tab's Tag carries its
        // category, and RunRuleAction reads it.
        foreach ((string title, IndicatorCategory category, ListView list) in new[] { ("Custom hashes", IndicatorCategory.CustomHashes, customHashesView), ("Plain hashes", IndicatorCategory.PlainHashes, plainHashesView), ("Set aside", IndicatorCategory.RemovedFiles, removedFilesView), ("Custom signatures", IndicatorCategory.CustomSignatures, customSignaturesView), ("Custom YARA rules", IndicatorCategory.CustomYaraRules, customYaraView) })
        {
            // Both a selection change and a tab switch refresh the state of the page's buttons.
            list.SelectedIndexChanged += (_, _) => SaveSettingsInBackground();
            TabPage tab = CreateTabPage(title, list);
            tab.Tag = category;
            categoryTabs.TabPages.Add(tab);
            ColumnResizer.Resize(ColumnResizer.Create(list));
        }

        categoryTabs.SelectedIndexChanged += (_, _) => SaveSettingsInBackground();
        okButton = CreateActionButton("Import", 130);
        cancelButton = CreateActionButton("Validate", 130);
        applyButton = CreateActionButton("Import folder", 130);
        deleteButton = CreateActionButton("Delete", 130);
        refreshButton = CreateActionButton("refresh", "Refresh", true, Palette.TextPrimary);
        refreshButton.Click += (_, _) => ReloadItemsInBackground();
        // The status is added last, so it docks first at the bottom, the buttons sit above it, and
        // the tabs fill the rest.
        var status = CreateEllipsisLabel(string.Empty);
        status.Dock = DockStyle.Bottom;
        status.Height = 28;
        // A null answer, such as no folder being picked, leaves the previous status text in place.
        okButton.Click += (_, _) => RunRuleAction(status, category => folderPicker(this) is { Length: > 0 } path ? $"Imported {lookupClient.Paths.ImportFiles(category, [path]).CopiedFiles} file(s)." : null);
        cancelButton.Click += (_, _) => RunRuleAction(status, category =>
        {
            var summary = lookupClient.Paths.SummarizeRules(category);
            return $"{summary.CheckedFiles} file(s) checked, {summary.RenamedInvalidFiles} set aside; {summary.ValidEntries} valid and {summary.InvalidEntries} invalid entries.";
        });
        applyButton.Click += (_, _) => RunRuleAction(status, category =>
        {
            using var dialog = new FolderBrowserDialog();
            return dialog.ShowDialog(this) == DialogResult.OK ? $"Imported {lookupClient.Paths.ImportFromFolder(category, dialog.SelectedPath).CopiedFiles} file(s)." : null;
        });
        // When DeleteRule returns false the entry was already absent, and the text says so instead
        // of "Deleted".
        deleteButton.Click += (_, _) => RunRuleAction(status, _ => GetSelectedEntry() is { } entry ? (lookupClient.Paths.DeleteRule(entry) ? "Deleted " : "Already gone: ") + entry.Name : null);
        var buttons = new BufferedFlowPanel { Dock = DockStyle.Bottom, Height = 48 };
        buttons.Controls.AddRange([okButton, cancelButton, applyButton, deleteButton, refreshButton]);
        var body = new Panel { Dock = DockStyle.Fill };
        body.Controls.Add(categoryTabs);
        body.Controls.Add(buttons);
        body.Controls.Add(status);
        // Runs after all five lists are assigned above, so every category is filled.
        FillRuleLists();
        return CreateTabPage(PageTitle(ButtonAction.DatabaseManager), body);
    }

    /// <summary>
    /// Lists each category's rule files; the entry rides on the item for GetSelectedEntry.
    /// </summary>
    private void FillRuleLists()
    {
        foreach ((IndicatorCategory category, ListView list) in new[] { (IndicatorCategory.CustomHashes, customHashesView), (IndicatorCategory.PlainHashes, plainHashesView), (IndicatorCategory.CustomSignatures, customSignaturesView), (IndicatorCategory.CustomYaraRules, customYaraView), (IndicatorCategory.RemovedFiles, removedFilesView) })
        {
            if (list == null)
            {
                // A list is null until the database manager page is built, and ReloadItemsAsync
                // can call this before that.
                continue;
            }

            list.Items.Clear();
            foreach (FileEntry entry in lookupClient.Paths.ListRules(category))
            {
                list.Items.Add(new ListViewItem([entry.Name, entry.Folder, entry.Length.ToString(), entry.Status]) { Tag = entry });
            }
        }

        ControlStateUpdater.Run(ControlStateUpdater.Create(this));
    }

    /// <summary>
    /// Runs one detection-library action on the current tab's category, shows its answer (or what
    /// the rule store refused) in the page's status text, and fills the lists again.
    /// </summary>
    private void RunRuleAction(Label status, Func<IndicatorCategory, string?> action)
    {
        try
        {
            // The current tab's Tag holds its category; a null answer keeps the previous text.
            status.Text = action((IndicatorCategory)categoryTabs.SelectedTab.Tag) ?? status.Text;
        }
        catch (Exception exception) when (exception is InvalidOperationException or InvalidDataException or IOException or UnauthorizedAccessException)
        {
            status.Text = exception.Message;
        }

        // The lists are refilled even when the action failed, so they match what the rule store
        // now holds.
        FillRuleLists();
    }

    private static string BuildReportText(JsonElement root, JsonElement section) =>
        string.Join(Environment.NewLine, section.EnumerateObject().Where(property => property.Value.ValueKind is JsonValueKind.String or JsonValueKind.Number).Select(property => property.Name + ": " + property.Value));

    private static string BuildVerdictHtml(JsonElement root, JsonElement section, string reportText) =>
        BuildCardHtml(GetJsonStringOrNull(root, "id") ?? string.Empty, GetJsonStringOrNull(root, "type") ?? string.Empty, "<pre>" + System.Net.WebUtility.HtmlEncode(reportText) + "</pre>");

    private static string BuildReportHtml(JsonElement root, JsonElement section, string json) =>
        BuildCardHtml(GetJsonStringOrNull(root, "id") ?? string.Empty, string.Empty, "<pre>" + System.Net.WebUtility.HtmlEncode(json) + "</pre>");

    private void PopulateResultList(JsonElement section)
    {
        if (historyList == null)
        {
            return;
        }

        historyList.Items.Clear();
        foreach (JsonProperty property in section.EnumerateObject())
        {
            // String values show without quotes; other values show as their raw JSON text.
            historyList.Items.Add(new ListViewItem([property.Name, property.Value.ToString()]));
        }
    }
}
