using System.Globalization;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.Json;
using App.Analysis;
using App.Controls;
using App.Resources;
using Microsoft.Web.WebView2.WinForms;
using VulnerabilityFeeds;

namespace ActivationClient;

/// <summary>
/// The window's own helpers, handlers and small workers that its other parts call.
/// </summary>
public partial class MainForm : Form
{
    /// <summary>
    /// A non-client left-button-down on the caption hit-test makes the system run its own window
    /// move.
    /// </summary>
    private const int WmNcLeftButtonDown = 0xA1;
    private const int HitCaption = 2;
    private string? selectedPath;

    /// <summary>
    /// The window's DPI from its Graphics: Control.DeviceDpi is missing from Mono's WinForms.
    /// </summary>
    private new int DeviceDpi => ControlStyler.DeviceDpiOf(this);

    /// <summary>
    /// Once the window has a handle its icons are sent to the shell (Windows only) and the layout
    /// and tray text are brought up to date.
    /// </summary>
    private void OnShown(object sender, EventArgs e)
    {
        if (OperatingSystem.IsWindows())
        {
            ActivateWindow();
        }

        ApplyLayout();
        UpdateTrayStatus();
    }

    private void OnFormClosed(object sender, EventArgs e)
    {
        // The tray icon may never have been created, hence the null check.
        trayIcon?.Dispose();
    }

    private void OnMaximizeClick(object sender, EventArgs e)
    {
        WindowState = FormWindowState.Minimized;
    }

    private void OnSettingsClick(object sender, EventArgs e)
    {
        RunPrimaryAction();
    }

    private void OnCloseClick(object sender, EventArgs e)
    {
        Close();
    }

    /// <summary>
    /// Drags the borderless window by its title area (the system's caption drag, Windows only).
    /// </summary>
    private void OnTitleMouseDown(object sender, MouseEventArgs e)
    {
        if (e.Button != MouseButtons.Left || !OperatingSystem.IsWindows())
        {
            return;
        }

        // Capture is released first; while the title control holds the mouse, the system move does
        // not start.
        ReleaseCaptureForWindowDrag();
        SendWindowMessage(Handle, WmNcLeftButtonDown, (IntPtr)HitCaption, IntPtr.Zero);
    }

    /// <summary>
    /// The debounce timer ran out after the last resize: lay out once.
    /// </summary>
    private void OnCancelClick(object sender, EventArgs e)
    {
        refreshTimer.Stop();
        ApplyLayout();
    }

    private void OnRefreshClick(object sender, EventArgs e)
    {
        // Stop then Start restarts the countdown, so a burst of calls ends in one layout when the
        // timer finally runs out.
        refreshTimer.Stop();
        refreshTimer.Start();
        UpdateWindowToggle();
    }

    private void OnPauseClick(object sender, EventArgs e)
    {
        ApplyLayout();
    }

    private void SubscribeTheme()
    {
        paletteHost.ThemeChanged += (_, _) =>
        {
            BackColor = Palette.Window;
            ThemeApplier.ApplyTheme(this, Palette, paletteHost.Version);
        };
    }

    /// <summary>
    /// Suspends painting of a control while it is rebuilt; painting resumes on dispose.
    /// </summary>
    private static IDisposable SuspendRedraw(Control control) => ControlStyler.SuspendLayoutScope(control);

    private void UpdateSectionHeader(ButtonAction section)
    {
        if (layout != null)
        {
            layout.SubtitleLabel.Text = PageTitle(section);
        }
    }

    private Control CreateOptionsPanel()
    {
        var panel = new BufferedTablePanel { ColumnCount = 1, Dock = DockStyle.Fill, RowCount = 3, Tag = LayerRole.Surface };
        // Fixed rows of 44 and 160 pixels; the evidence panel takes whatever height remains.
        panel.RowStyles.Add(new RowStyle(SizeType.Absolute, 44f));
        panel.RowStyles.Add(new RowStyle(SizeType.Absolute, 160f));
        panel.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
        panel.Controls.Add(BuildLanguagePanel(), 0, 0);
        panel.Controls.Add(BuildThreatLevelPanel(), 0, 1);
        panel.Controls.Add(BuildEvidencePanel(), 0, 2);
        return panel;
    }

    private static Label CreateLabel(string text, bool bold, float size) =>
        new() { AutoEllipsis = true, Dock = DockStyle.Top, Font = new Font(EncryptedStrings.Lookup(20), size, bold ? FontStyle.Bold : FontStyle.Regular), Text = text, UseMnemonic = false, AutoSize = true };

    private static Label CreateEllipsisLabel(string text) =>
        new() { AutoEllipsis = true, Dock = DockStyle.Fill, Text = text, TextAlign = ContentAlignment.MiddleLeft, UseMnemonic = false };

    private static TextBox CreateSearchBox(string text, int width, bool readOnly) =>
        new() { Text = text, Width = width, ReadOnly = readOnly };

    private static TextBox CreateTextBox2(string text, string hint, int width) =>
        new() { Text = text, Width = width, AccessibleDescription = hint };

    private static ComboBox CreateComboBox2(string name, int width, string[] items)
    {
        var box = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Name = name, Width = width };
        box.Items.AddRange(items);
        // Setting SelectedIndex to 0 on an empty list throws, so an empty list is left with no
        // selection.
        if (items.Length > 0)
        {
            box.SelectedIndex = 0;
        }

        return box;
    }

    private static ComboBox CreateComboBox(string[] items) => CreateComboBox2(string.Empty, 200, items);

    private static CheckBox CreateCheckBox2(string text, string hint, bool isChecked) =>
        new ThemedCheckBox { AutoSize = true, Checked = isChecked, Text = text, AccessibleDescription = hint };

    private CheckBox CreateCheckBox(string text) => CreateCheckBox2(text, string.Empty, false);

    private static Button CreateButton(string text, string hint, bool primary, Color color)
    {
        Button button = CreateActionButton(text, text, true, color);
        button.AccessibleDescription = hint;
        button.Font = new Font(button.Font, primary ? FontStyle.Bold : FontStyle.Regular);
        return button;
    }

    /// <summary>
    /// A paid-edition control: shown, disabled and wired to nothing in this edition.
    /// </summary>
    private ThemedButton CreateActionButton(string text, int width)
    {
        var button = (ThemedButton)CreateActionButton(text, text, ProductEdition.PaidOperationalControlsEnabled, Palette.TextSecondary);
        // Width is at least 130: a request of 100 gives 130, one of 180 stays 180. Height is fixed
        // at 32.
        button.MinimumSize = new Size(Math.Max(width, 130), 32);
        return button;
    }

    private static TabPage CreateTabPage(string title) => new(title) { Padding = new Padding(12), UseVisualStyleBackColor = false };

    private static BufferedTablePanel CreateRowGrid(int columns, int[] widths)
    {
        var grid = new BufferedTablePanel { ColumnCount = columns, Dock = DockStyle.Fill, RowCount = 1 };
        for (int index = 0; index < columns; index++)
        {
            // A missing or non-positive width makes the column a percent column. With 3 columns
            // and widths [120], the first is 120 pixels and the other two share the rest equally.
            grid.ColumnStyles.Add(index < widths.Length && widths[index] > 0 ? new ColumnStyle(SizeType.Absolute, widths[index]) : new ColumnStyle(SizeType.Percent, 100f));
        }

        return grid;
    }

    private static DataGridView CreateDataGrid(string[] columns)
    {
        DataGridView grid = CreateSummaryGrid(string.Empty);
        // The summary grid's own columns are dropped. Each new column uses the same text as name
        // and header, which SetCellByColumn matches on.
        grid.Columns.Clear();
        foreach (string column in columns)
        {
            grid.Columns.Add(column, column);
        }

        return grid;
    }

    private DataGridView CreateResultGrid(string[] columns) => CreateDataGrid(columns);

    private static DataGridView BuildDefaultGrid() => CreateSummaryGrid(string.Empty);

    private static ListView CreateListView(string[] columns)
    {
        var list = new ListView { Dock = DockStyle.Fill, FullRowSelect = true, MultiSelect = false, View = View.Details };
        foreach (string column in columns)
        {
            list.Columns.Add(column, 160);
        }

        return list;
    }

    private static NumericUpDown CreateNumericInput(decimal minimum, decimal maximum, decimal value) =>
        new() { Minimum = minimum, Maximum = maximum, Value = Math.Min(maximum, Math.Max(minimum, value)) };

    private Panel CreateMetricPanel(string title, string value) => CreateSectionCard(title, value, IconStyle.Report, Palette.Accent);

    private Panel CreateStatPanel(string title, string value, string detail) => CreateSectionCard(title, value + Environment.NewLine + detail, IconStyle.Report, Palette.Accent);

    private Panel CreateInfoCard(string title, string text, Color color) => CreateSectionCard(title, text, IconStyle.Help, color);

    private Panel CreateSectionPanel(string title, string[] items)
    {
        Panel card = CreateListCard(title);
        // Expects the card from CreateListCard to hold a ListBox; First throws if it holds none.
        ListBox list = card.Controls.OfType<ListBox>().First();
        list.Items.AddRange(items);
        return card;
    }

    /// <summary>
    /// A row of the paid edition's operations: shown, disabled and wired to nothing.
    /// </summary>
    private BufferedFlowPanel CreateButtonRow(string[] labels)
    {
        var row = new BufferedFlowPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.LeftToRight, WrapContents = true };
        foreach (string label in labels)
        {
            row.Controls.Add(CreateActionButton(label, 130));
        }

        return row;
    }

    private BufferedFlowPanel CreateLinkRow(string[] labels) => CreateButtonRow(labels);

    private TableLayoutPanel BuildSummaryRow(string title, string subtitle, IconStyle icon, Color accent, out FlowLayoutPanel flow, out Label label, out TableLayoutPanel table)
    {
        table = new BufferedTablePanel { ColumnCount = 1, Dock = DockStyle.Fill, RowCount = 3 };
        table.Controls.Add(CreateSectionCard(title, subtitle, icon, accent), 0, 0);
        label = CreateEllipsisLabel(string.Empty);
        table.Controls.Add(label, 0, 1);
        flow = new BufferedFlowPanel { Dock = DockStyle.Fill };
        table.Controls.Add(flow, 0, 2);
        return table;
    }

    private TabPage[] CreateMainTabs() => [BuildMainTab(), BuildCurrentTab(), BuildSelectedTab(), BuildQueuedTab()];

    private TabPage BuildMainTab() => CreateTabPage(PageTitle(selectedItem), CreateInputSection());

    private TabPage BuildCurrentTab() => CreateTabPage(PageTitle(selectedItem), CreateDetailsSection());

    private TabPage BuildSelectedTab() => CreateTabPage(PageTitle(selectedItem), CreateFooterSection());

    private TabPage BuildQueuedTab() => CreateTabPage(PageTitle(selectedItem), CreateOptionsSection(false));

    private Control CreateInputSection() => CreateHeaderPanel(PageTitle(selectedItem), ProductEdition.Notices[0]);

    private Control CreateDetailsSection() => CreateSelectorPanel();

    private Control CreateFooterSection() => CreateDetailPanel();

    private Control CreateOptionsSection(bool visible)
    {
        Control control = CreateButtonGrid();
        control.Visible = visible;
        return control;
    }

    private void LoadPreviewAsync() => ReloadItemsInBackground();

    private void SaveSelectionAsync() => SaveSettingsInBackground();

    /// <summary>
    /// Re-reads the detection library's lists on the database manager page.
    /// </summary>
    private Task ReloadItemsAsync()
    {
        FillRuleLists();
        return Task.CompletedTask;
    }

    /// <summary>
    /// Applies the selection of the database manager page to its buttons.
    /// </summary>
    private Task SaveSettingsAsync()
    {
        ControlStateUpdater.Run(ControlStateUpdater.Create(this));
        return Task.CompletedTask;
    }

    private static string FormatDate(DateTimeOffset value, string format) =>
        value == default ? string.Empty : value.ToString(format, CultureInfo.InvariantCulture);

    private static string FormatUnixTime(long? value) =>
        value.HasValue ? DateTimeOffset.FromUnixTimeSeconds(value.Value).ToString("u", CultureInfo.InvariantCulture) : string.Empty;

    private static string GetJsonStringOrNull(JsonElement element, string propertyName) =>
        element.ValueKind == JsonValueKind.Object && element.TryGetProperty(propertyName, out JsonElement value) && value.ValueKind == JsonValueKind.String ? value.GetString()! : null!;

    private static long? ReadNullableLong(JsonElement element, string propertyName) =>
        element.ValueKind == JsonValueKind.Object && element.TryGetProperty(propertyName, out JsonElement value) && value.ValueKind == JsonValueKind.Number && value.TryGetInt64(out long number) ? number : null;

    /// <summary>
    /// Alpha is dropped: R 255, G 128, B 0 gives "#FF8000".
    /// </summary>
    private static string ToHexColor(Color color) => $"#{color.R:X2}{color.G:X2}{color.B:X2}";

    private static string BuildFieldHtml(string label, string value, string detail) =>
        "<div class=\"field\"><strong>" + WebUtility.HtmlEncode(label) + "</strong> " + WebUtility.HtmlEncode(value ?? string.Empty)
        + (string.IsNullOrEmpty(detail) ? string.Empty : " <span>" + WebUtility.HtmlEncode(detail) + "</span>") + "</div>";

    /// <summary>
    /// Title and subtitle are encoded, but bodyHtml is inserted as given, so callers encode its
    /// contents themselves.
    /// </summary>
    private static string BuildCardHtml(string title, string subtitle, string bodyHtml) =>
        "<!DOCTYPE html><html><body><h1>" + WebUtility.HtmlEncode(title) + "</h1><h2>" + WebUtility.HtmlEncode(subtitle) + "</h2>" + bodyHtml + "</body></html>";

    private static string FormatJson(string json)
    {
        // Blank input gives empty text instead of reaching Parse; other invalid JSON still throws
        // JsonException.
        if (string.IsNullOrWhiteSpace(json))
        {
            return string.Empty;
        }

        using JsonDocument document = JsonDocument.Parse(json);
        return JsonSerializer.Serialize(document.RootElement, new JsonSerializerOptions { WriteIndented = true });
    }

    /// <summary>
    /// Shows a document in a web view, or its text in the notice label when the view can't be used.
    /// </summary>
    private static async Task NavigateWebViewAsync(WebView2 view, Label notice, string html, string text)
    {
        if (view == null)
        {
            if (notice != null)
            {
                notice.Text = text;
                notice.Visible = true;
            }

            return;
        }

        // CoreWebView2 is only usable after this initialization completes.
        await view.EnsureCoreWebView2Async();
        view.CoreWebView2!.NavigateToString(html);
        view.Visible = true;
        if (notice != null)
        {
            notice.Visible = false;
        }
    }

    private static Task RenderPreviewAsync(WebView2 view, Label notice, string text, string? html) =>
        NavigateWebViewAsync(view, notice, html ?? BuildCardHtml(string.Empty, string.Empty, "<pre>" + WebUtility.HtmlEncode(text) + "</pre>"), text);

    /// <summary>
    /// The plain-text form of a scan summary.
    /// </summary>
    private static string BuildPromptText(string productName, string version, IReadOnlyList<Badge> filters, IReadOnlyList<string> keywords, string sourceName) =>
        string.Join(Environment.NewLine, new[] { productName + " " + version, sourceName }
            .Concat(filters.Select(badge => badge.Label + ": " + badge.Value))
            .Concat(keywords));

    /// <summary>
    /// The HTML form of a scan summary: its figures as badges in their tones, and its notes.
    /// </summary>
    private string BuildDocument(string productName, string version, IReadOnlyList<Badge> filters, IReadOnlyList<string> keywords, string sourceName, SearchOptions options)
    {
        var html = new StringBuilder();
        // The options value's name, lowercased, becomes the page's data-tone attribute.
        html.Append("<!DOCTYPE html><html data-tone=\"").Append(options.ToString().ToLowerInvariant()).Append("\"><body>");
        html.Append("<h1>").Append(WebUtility.HtmlEncode(productName)).Append("</h1><h2>").Append(WebUtility.HtmlEncode(version)).Append("</h2>");
        html.Append("<p>").Append(WebUtility.HtmlEncode(sourceName)).Append("</p><ul>");
        foreach (Badge badge in filters)
        {
            html.Append("<li class=\"").Append(WebUtility.HtmlEncode(badge.Tone)).Append("\">").Append(WebUtility.HtmlEncode(badge.Label)).Append(": ").Append(WebUtility.HtmlEncode(badge.Value)).Append("</li>");
        }

        html.Append("</ul>");
        foreach (string note in keywords)
        {
            html.Append("<p>").Append(WebUtility.HtmlEncode(note)).Append("</p>");
        }

        return html.Append("</body></html>").ToString();
    }

    /// <summary>
    /// Chooses the file a single-item scan runs on; false when the user chose none.
    /// </summary>
    private bool TryPickScanFile(string kind)
    {
        selectedPath = folderPicker(this);
        // No file chosen: the caption shows the kind and the caller runs no scan.
        if (string.IsNullOrEmpty(selectedPath))
        {
            homeCaption.Text = kind;
            return false;
        }

        return true;
    }

    /// <summary>
    /// The hash scan of the chosen file.
    /// </summary>
    private Task<ThreatAssessment> SearchAsync() => lookupClient.ScanContentAsync(selectedPath!, cancelSource.Token);

    /// <summary>
    /// The signature and YARA scan of the chosen file, with a known byte pattern.
    /// </summary>
    private Task<ThreatAssessment> ScanSelectedFileAsync(string knownHash) => lookupClient.ScanFileAsync(selectedPath!, knownHash, cancelSource.Token);

    private async Task SetButtonEnabledAsync(Button button, bool useYara)
    {
        button.Enabled = false;
        homeCaption.Text = ProductEdition.Notices[useYara ? 1 : 0];
        // Yielding lets the window process the disabled state and the new caption before the
        // button is enabled again.
        await Task.Yield();
        button.Enabled = true;
    }

    /// <summary>
    /// One row per observation of a single-item scan, filled by column as the batch scan's rows
    /// are, with the chosen file as the target and the batch scan's placeholder file summary.
    /// </summary>
    private void PopulateGrid(DataGridView grid, ThreatAssessment assessment)
    {
        grid.Rows.Clear();
        AddEvidenceRows(grid, assessment, CachedRowSelectors.Instance.CreateFileTarget(selectedPath!), new FileSummary(EncryptedStrings.Lookup(10069), EncryptedStrings.Lookup(10069), false));
    }

    /// <summary>
    /// Sets the cell of the grid column whose name or header is the given text.
    /// </summary>
    private static void SetCellByColumn(DataGridViewRow row, DataGridView grid, string column, object? value)
    {
        // The first column whose name or header matches wins; with no match the row is left
        // unchanged.
        DataGridViewColumn? match = grid.Columns.Cast<DataGridViewColumn>().FirstOrDefault(item => item.Name == column || item.HeaderText == column);
        if (match != null)
        {
            row.Cells[match.Index].Value = value;
        }
    }

    private void RenderDetails(string observation, string diagnostic)
    {
        if (detailsBox != null)
        {
            // The observation is preferred; the diagnostic shows only when the observation is null
            // or empty.
            detailsBox.Text = string.IsNullOrEmpty(observation) ? diagnostic : observation;
        }
    }

    /// <summary>
    /// The selected file of the database manager page's current list.
    /// </summary>
    private FileEntry? GetSelectedEntry()
    {
        ListView? list = categoryTabs?.SelectedTab?.Controls.OfType<ListView>().FirstOrDefault();
        // The entry comes from the item's Tag set in FillRuleLists. Null when there is no tab, no
        // list or no selection.
        return list?.SelectedItems.Count > 0 ? list.SelectedItems[0].Tag as FileEntry : null;
    }

    private async void OnFormLoadAsync(object sender, EventArgs e)
    {
        await SavePdfAsync();
    }

    private sealed class SearchAction
    {
        public MainForm Owner;

        public string? Query;

        /// <summary>
        /// A null query is passed on as empty text.
        /// </summary>
        internal Task<ThreatAssessment> SearchAsync() => Owner.ScanSelectedFileAsync(Query ?? string.Empty);
    }

    private sealed class CopyCodeAction
    {
        public MainForm Owner;

        public LanguageChangedEventArgs Item;

        internal void CopyCode() => Owner.SelectLanguage(Item.Language.Code);
    }

    private sealed class TrayMenuHandlers
    {
        public MainForm Owner;

        public ToolStripMenuItem MenuItem;

        internal void RestoreWindow(object sender, EventArgs e)
        {
            // Shown first, then restored from minimized, then brought to the front.
            Owner.Show();
            Owner.WindowState = FormWindowState.Normal;
            Owner.Activate();
        }

        internal void CloseWindow(object sender, EventArgs e) => Owner.Close();

        internal void InvokeMenuItem(object sender, EventArgs e) => MenuItem.PerformClick();
    }

    private sealed partial class CleanupHelper
    {
        private int key;
    }
}
