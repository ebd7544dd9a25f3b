/*
 * Gives MainForm a layer of alternative names: every private static method here is a
 * one-expression forwarder that passes its arguments, unchanged and in the same order, to another
 * member and returns that member's result, or, for the void ones, just makes the call. Forwarders
 * without an owner parameter reach static helpers of the class, while those taking a MainForm
 * owner call instance members on it, so a null owner throws NullReferenceException. The groups
 * cover JSON property reading, field HTML, hex colour strings, palette access, control and tab
 * factories, and preview and selection actions. None keeps state or needs any order of calls.
 */
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Text.Json;
using App.Controls;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;

namespace ActivationClient;

public partial class MainForm : Form
{
	
/// <summary>
/// Hands element and propertyName to GetJsonStringOrNull and returns its result unchanged, so how a
/// missing property, a non-string value or an undefined JsonElement is handled is decided entirely
/// there. ReadJsonText, ReadJsonValue, ReadJsonField, ReadJsonProperty, ReadJsonEntry, ReadJsonNode
/// and ReadJsonAttribute below make this same call, so changing GetJsonStringOrNull changes all of
/// them at once.
/// </summary>
private static string ReadJsonString(System.Text.Json.JsonElement element, string propertyName) => GetJsonStringOrNull(element, propertyName);
/// <summary>
/// Nothing is read despite the prefix: label, value and detail go to BuildFieldHtml in that order,
/// and its string comes back as is. ReadOption, ReadLabel, ReadTitle, ReadHint, ReadCaption,
/// ReadSummary and ReadNote are identical, so swapping two arguments at a call site changes what
/// appears in each slot of the built field.
/// </summary>
private static string ReadSetting(string label, string value, string detail) => BuildFieldHtml(label, value, detail);
private static string ReadOption(string label, string value, string detail) => BuildFieldHtml(label, value, detail);
/// <summary>
/// Returns whatever ReadNullableLong gives for the property; the long? result can lack a value, so
/// callers must check HasValue before using Value. ReadJsonCount and ReadJsonSize below are the
/// same call under other names.
/// </summary>
private static System.Nullable<long> ReadJsonNumber(System.Text.Json.JsonElement element, string propertyName) => ReadNullableLong(element, propertyName);
private static string ReadLabel(string label, string value, string detail) => BuildFieldHtml(label, value, detail);
private static string ReadTitle(string label, string value, string detail) => BuildFieldHtml(label, value, detail);
private static string ReadHint(string label, string value, string detail) => BuildFieldHtml(label, value, detail);
private static string ReadCaption(string label, string value, string detail) => BuildFieldHtml(label, value, detail);
private static string ReadSummary(string label, string value, string detail) => BuildFieldHtml(label, value, detail);
private static System.Nullable<long> ReadJsonCount(System.Text.Json.JsonElement element, string propertyName) => ReadNullableLong(element, propertyName);
/// <summary>
/// Despite the name, the value is passed to FormatUnixTime, so the text returned is that method's
/// rendering of the number, including whatever it produces when value is null. FormatCount below
/// does exactly the same, so neither formats a plain count on its own.
/// </summary>
private static string FormatNumber(System.Nullable<long> value) => FormatUnixTime(value);
private static string ReadNote(string label, string value, string detail) => BuildFieldHtml(label, value, detail);
private static string ReadJsonText(System.Text.Json.JsonElement element, string propertyName) => GetJsonStringOrNull(element, propertyName);
private static string ReadJsonValue(System.Text.Json.JsonElement element, string propertyName) => GetJsonStringOrNull(element, propertyName);
private static string ReadJsonField(System.Text.Json.JsonElement element, string propertyName) => GetJsonStringOrNull(element, propertyName);
private static string ReadJsonProperty(System.Text.Json.JsonElement element, string propertyName) => GetJsonStringOrNull(element, propertyName);
private static System.Nullable<long> ReadJsonSize(System.Text.Json.JsonElement element, string propertyName) => ReadNullableLong(element, propertyName);
private static string FormatCount(System.Nullable<long> value) => FormatUnixTime(value);
private static string ReadJsonEntry(System.Text.Json.JsonElement element, string propertyName) => GetJsonStringOrNull(element, propertyName);
private static string ReadJsonNode(System.Text.Json.JsonElement element, string propertyName) => GetJsonStringOrNull(element, propertyName);
private static string ReadJsonAttribute(System.Text.Json.JsonElement element, string propertyName) => GetJsonStringOrNull(element, propertyName);
/// <summary>
/// Reads owner.Palette at the moment of the call and stores nothing, so each call sees whatever
/// Palette returns then. All the Get* methods in this file that take only an owner and return
/// ThemeDefinition make this same read under different names.
/// </summary>
private static ThemeDefinition GetItems(MainForm owner) => owner.Palette;
/// <summary>
/// Every ColorTo* forwarder here, whether ColorToName, ColorToRgb, ColorToArgb or ColorToCss,
/// returns exactly what ToHexColor returns for the same Color, so a caller expecting a named colour
/// or a different notation still receives ToHexColor's output.
/// </summary>
private static string ColorToHex(System.Drawing.Color color) => ToHexColor(color);
private static ThemeDefinition GetOptions(MainForm owner) => owner.Palette;
private static string ColorToName(System.Drawing.Color color) => ToHexColor(color);
private static ThemeDefinition GetSettings2(MainForm owner) => owner.Palette;
private static string ColorToCss(System.Drawing.Color color) => ToHexColor(color);
private static ThemeDefinition GetEntries(MainForm owner) => owner.Palette;
private static string ColorToArgb(System.Drawing.Color color) => ToHexColor(color);
private static ThemeDefinition GetValues(MainForm owner) => owner.Palette;
private static string ColorToRgb(System.Drawing.Color color) => ToHexColor(color);
private static ThemeDefinition GetRows(MainForm owner) => owner.Palette;
private static string ColorToCode(System.Drawing.Color color) => ToHexColor(color);
private static ThemeDefinition GetCells(MainForm owner) => owner.Palette;
private static string ColorToText(System.Drawing.Color color) => ToHexColor(color);
private static ThemeDefinition GetFields(MainForm owner) => owner.Palette;
private static string ColorToLabel(System.Drawing.Color color) => ToHexColor(color);
private static ThemeDefinition GetNodes(MainForm owner) => owner.Palette;
private static string ColorToKey(System.Drawing.Color color) => ToHexColor(color);
private static ThemeDefinition GetLeaves(MainForm owner) => owner.Palette;
private static string ColorToValue(System.Drawing.Color color) => ToHexColor(color);
private static ThemeDefinition GetBranches(MainForm owner) => owner.Palette;
private static ThemeDefinition GetGroups(MainForm owner) => owner.Palette;
/// <summary>
/// The three ref parameters are passed on as out arguments to BuildSummaryRow, which must assign
/// each before it returns normally, so anything the caller stored in flow, label or table
/// beforehand is never read and is replaced with the controls built for this row. The returned
/// panel is BuildSummaryRow's own result.
/// </summary>
private static global::System.Windows.Forms.TableLayoutPanel BuildSectionPanel(MainForm owner, string title, string subtitle, IconStyle icon, System.Drawing.Color accent, ref global::System.Windows.Forms.FlowLayoutPanel flow, ref global::System.Windows.Forms.Label label, ref global::System.Windows.Forms.TableLayoutPanel table) => owner.BuildSummaryRow(title, subtitle, icon, accent, out flow, out label, out table);
/// <summary>
/// Forwards text, hint and width to CreateTextBox2 and returns the TextBox it creates;
/// CreateEntryBox below is the same.
/// </summary>
private static global::System.Windows.Forms.TextBox CreateTextBox(string text, string hint, int width) => CreateTextBox2(text, hint, width);
/// <summary>
/// This three-argument form, like CreateSelector and CreateChoiceBox, calls CreateComboBox2. The
/// one-argument CreateComboBox(items) used by CreateDropdown and the other list factories further
/// down is a separate overload, so changing this parameter list can change which overload a call
/// binds to.
/// </summary>
private static global::System.Windows.Forms.ComboBox CreateComboBox(string name, int width, string[] items) => CreateComboBox2(name, width, items);
private static global::System.Windows.Forms.ComboBox CreateSelector(string name, int width, string[] items) => CreateComboBox2(name, width, items);
/// <summary>
/// The static three-argument CreateCheckBox forwards to CreateCheckBox2; CreateToggle,
/// CreateOption, CreateSwitch, CreateFlag and CreateMarker do the same. The one-argument
/// owner.CreateCheckBox(text) used by CreateCheckItem and its siblings is an instance member, not
/// this method.
/// </summary>
private static global::System.Windows.Forms.CheckBox CreateCheckBox(string text, string hint, bool isChecked) => CreateCheckBox2(text, hint, isChecked);
private static global::System.Windows.Forms.CheckBox CreateToggle(string text, string hint, bool isChecked) => CreateCheckBox2(text, hint, isChecked);
private static global::System.Windows.Forms.CheckBox CreateOption(string text, string hint, bool isChecked) => CreateCheckBox2(text, hint, isChecked);
private static ThemeDefinition GetSlots(MainForm owner) => owner.Palette;
/// <summary>
/// Forwards to the static four-argument CreateButton; CreateActionButton2, CreateIconButton and
/// CreateLinkButton are the same, all passing primary and color through unchanged.
/// </summary>
private static global::System.Windows.Forms.Button CreateButton2(string text, string hint, bool primary, System.Drawing.Color color) => CreateButton(text, hint, primary, color);
private static ThemeDefinition GetMarks(MainForm owner) => owner.Palette;
private static global::System.Windows.Forms.Button CreateActionButton2(string text, string hint, bool primary, System.Drawing.Color color) => CreateButton(text, hint, primary, color);
private static ThemeDefinition GetTokens(MainForm owner) => owner.Palette;
private static ThemeDefinition GetFlags(MainForm owner) => owner.Palette;
/// <summary>
/// Same call as BuildSectionPanel: the ref variables are overwritten through BuildSummaryRow's out
/// parameters, and their earlier contents are discarded.
/// </summary>
private static global::System.Windows.Forms.TableLayoutPanel BuildGroupPanel(MainForm owner, string title, string subtitle, IconStyle icon, System.Drawing.Color accent, ref global::System.Windows.Forms.FlowLayoutPanel flow, ref global::System.Windows.Forms.Label label, ref global::System.Windows.Forms.TableLayoutPanel table) => owner.BuildSummaryRow(title, subtitle, icon, accent, out flow, out label, out table);
private static global::System.Windows.Forms.TextBox CreateEntryBox(string text, string hint, int width) => CreateTextBox2(text, hint, width);
private static global::System.Windows.Forms.ComboBox CreateChoiceBox(string name, int width, string[] items) => CreateComboBox2(name, width, items);
private static global::System.Windows.Forms.CheckBox CreateSwitch(string text, string hint, bool isChecked) => CreateCheckBox2(text, hint, isChecked);
private static global::System.Windows.Forms.CheckBox CreateFlag(string text, string hint, bool isChecked) => CreateCheckBox2(text, hint, isChecked);
private static global::System.Windows.Forms.CheckBox CreateMarker(string text, string hint, bool isChecked) => CreateCheckBox2(text, hint, isChecked);
private static ThemeDefinition GetRecords(MainForm owner) => owner.Palette;
private static global::System.Windows.Forms.Button CreateIconButton(string text, string hint, bool primary, System.Drawing.Color color) => CreateButton(text, hint, primary, color);
private static ThemeDefinition GetStates(MainForm owner) => owner.Palette;
private static global::System.Windows.Forms.Button CreateLinkButton(string text, string hint, bool primary, System.Drawing.Color color) => CreateButton(text, hint, primary, color);
private static ThemeDefinition GetLabels(MainForm owner) => owner.Palette;
private static ThemeDefinition GetKeys(MainForm owner) => owner.Palette;
/// <summary>
/// FormatDate2 and FormatTimestamp both hand value and format to FormatDate, so the format string's
/// meaning and its handling of an invalid pattern come from that method.
/// </summary>
private static string FormatDate2(DateTimeOffset value, string format) => FormatDate(value, format);
/// <summary>
/// The forwarder is void and not async, so it returns as soon as LoadPreviewAsync returns, and any
/// value that call returns is dropped; callers cannot wait on or observe the load through it.
/// ReloadPreview is identical.
/// </summary>
private static void RefreshView(MainForm owner) => owner.LoadPreviewAsync();
private static string FormatTimestamp(DateTimeOffset value, string format) => FormatDate(value, format);
private static void ReloadPreview(MainForm owner) => owner.LoadPreviewAsync();
/// <summary>
/// Despite the Reload name, this calls owner.SaveSelectionAsync, as does ReloadLayout below; as
/// with RefreshView, the result of that call is dropped and the forwarder returns straight away.
/// </summary>
private static void ReloadView(MainForm owner) => owner.SaveSelectionAsync();
private static void ReloadLayout(MainForm owner) => owner.SaveSelectionAsync();
/// <summary>
/// Calls the static four-argument CreateActionButton and returns a Button; this is not the same
/// member as owner.CreateActionButton(text, width), which the ThemedButton forwarders further down
/// use.
/// </summary>
private static global::System.Windows.Forms.Button CreateSubmitButton(string text, string hint, bool primary, System.Drawing.Color color) => CreateActionButton(text, hint, primary, color);
private static ThemeDefinition GetPairs(MainForm owner) => owner.Palette;
private static ThemeDefinition GetTiles(MainForm owner) => owner.Palette;
private static ThemeDefinition GetBlocks(MainForm owner) => owner.Palette;
/// <summary>
/// The one-argument static CreateTabPage(title) is a different overload from the instance
/// owner.CreateTabPage(title, headers, items) used by CreateTabSection and its siblings;
/// CreateTabItem, CreateTabRoot, CreateTabSlot and the other single-title tab forwarders all land
/// here.
/// </summary>
private static System.Windows.Forms.TabPage CreateTabPage3(string title) => CreateTabPage(title);
/// <summary>
/// The widths array is handed to CreateRowGrid as the same reference; this forwarder neither copies
/// it nor checks its length against columns, so any such rule belongs to CreateRowGrid.
/// CreateTabIndex, CreateTabRange, CreateTabSpan and the other two-argument tab forwarders are the
/// same call.
/// </summary>
private static BufferedTablePanel CreateTabGroup(int columns, int[] widths) => CreateRowGrid(columns, widths);
/// <summary>
/// Builds a panel through owner.CreateMetricPanel with title and value in that order;
/// CreateHostContainer, CreateContentPanel, CreateGroupPanel and the other title-and-value panel
/// forwarders make this same call.
/// </summary>
private static System.Windows.Forms.Panel CreateHostPanel(MainForm owner, string title, string value) => owner.CreateMetricPanel(title, value);
/// <summary>
/// Uses owner.CreateButtonRow, whereas CreateSettingSet and CreateSettingBundle use
/// owner.CreateLinkRow; both return a BufferedFlowPanel built from the same kind of labels array,
/// so which name a caller picks decides which row builder runs.
/// </summary>
private static BufferedFlowPanel CreateSettingGroup(MainForm owner, string[] labels) => owner.CreateButtonRow(labels);
private static BufferedFlowPanel CreateSettingSet(MainForm owner, string[] labels) => owner.CreateLinkRow(labels);
/// <summary>
/// The instance three-argument owner.CreateTabPage receives headers and items as given, so whatever
/// pairing rule it has between the two arrays applies unchanged; CreateTabPanel, CreateTabHeader,
/// CreateTabContent, CreateTabBody and CreateTabFooter are identical.
/// </summary>
private static System.Windows.Forms.TabPage CreateTabSection(MainForm owner, string title, string[] headers, string[] items) => owner.CreateTabPage(title, headers, items);
private static System.Windows.Forms.TabPage CreateTabPanel(MainForm owner, string title, string[] headers, string[] items) => owner.CreateTabPage(title, headers, items);
private static System.Windows.Forms.TabPage CreateTabHeader(MainForm owner, string title, string[] headers, string[] items) => owner.CreateTabPage(title, headers, items);
private static System.Windows.Forms.TabPage CreateTabContent(MainForm owner, string title, string[] headers, string[] items) => owner.CreateTabPage(title, headers, items);
private static System.Windows.Forms.TabPage CreateTabBody(MainForm owner, string title, string[] headers, string[] items) => owner.CreateTabPage(title, headers, items);
private static System.Windows.Forms.TabPage CreateTabFooter(MainForm owner, string title, string[] headers, string[] items) => owner.CreateTabPage(title, headers, items);
/// <summary>
/// Though named as a numeric field, this returns the TextBox from CreateSearchBox with text, width
/// and readOnly passed through; no numeric input restriction is added here. CreateCodeBox,
/// CreateTextField, CreateIntegerField and the other three-argument TextBox forwarders below are
/// the same.
/// </summary>
private static global::System.Windows.Forms.TextBox CreateNumericField(string text, int width, bool readOnly) => CreateSearchBox(text, width, readOnly);
private static BufferedFlowPanel CreateSettingList(MainForm owner, string[] labels) => owner.CreateButtonRow(labels);
private static System.Windows.Forms.TabPage CreateTabItem(string title) => CreateTabPage(title);
private static System.Windows.Forms.Panel CreateHostContainer(MainForm owner, string title, string value) => owner.CreateMetricPanel(title, value);
/// <summary>
/// Forwards to owner.CreateInfoCard with title, text and color; CreateColorBlock and
/// CreateColorSwatch are identical, so the colour's use is whatever CreateInfoCard does with it.
/// </summary>
private static System.Windows.Forms.Panel CreateColorPanel(MainForm owner, string title, string text, System.Drawing.Color color) => owner.CreateInfoCard(title, text, color);
private static System.Windows.Forms.Panel CreateColorBlock(MainForm owner, string title, string text, System.Drawing.Color color) => owner.CreateInfoCard(title, text, color);
private static System.Windows.Forms.Panel CreateColorSwatch(MainForm owner, string title, string text, System.Drawing.Color color) => owner.CreateInfoCard(title, text, color);
private static ThemeDefinition GetCategories(MainForm owner) => owner.Palette;
private static ThemeDefinition GetSections(MainForm owner) => owner.Palette;
private static System.Windows.Forms.TabPage CreateTabRoot(string title) => CreateTabPage(title);
private static BufferedTablePanel CreateTabIndex(int columns, int[] widths) => CreateRowGrid(columns, widths);
private static System.Windows.Forms.Panel CreateContentPanel(MainForm owner, string title, string value) => owner.CreateMetricPanel(title, value);
/// <summary>
/// Calls CreateLabel with text, bold and size unchanged; every Label forwarder below that takes
/// these three arguments, from CreateHeading down to CreateSignNote, is the same call.
/// </summary>
private static System.Windows.Forms.Label CreateCaption(string text, bool bold, float size) => CreateLabel(text, bold, size);
/// <summary>
/// Binds to the one-argument CreateComboBox(items) overload, not the three-argument forwarder
/// above; CreateSelectList, CreateComboList, CreateOptionList and the other string-array list
/// factories do the same.
/// </summary>
private static System.Windows.Forms.ComboBox CreateDropdown(string[] items) => CreateComboBox(items);
/// <summary>
/// Returns a ThemedButton from the two-argument owner.CreateActionButton, with width passed
/// unchanged; CreateRangeField, CreateLimitField, CreateSpinField, CreateBoundValue and the other
/// field-named forwarders here all produce that same button type, not an input control.
/// </summary>
private static ThemedButton CreateCounter(MainForm owner, string text, int width) => owner.CreateActionButton(text, width);
private static ThemedButton CreateRangeField(MainForm owner, string text, int width) => owner.CreateActionButton(text, width);
private static ThemedButton CreateLimitField(MainForm owner, string text, int width) => owner.CreateActionButton(text, width);
private static System.Windows.Forms.Label CreateHeading(string text, bool bold, float size) => CreateLabel(text, bold, size);
private static System.Windows.Forms.Label CreateSubheading(string text, bool bold, float size) => CreateLabel(text, bold, size);
private static global::System.Windows.Forms.TextBox CreateCodeBox(string text, int width, bool readOnly) => CreateSearchBox(text, width, readOnly);
private static ThemedButton CreateLevelField(MainForm owner, string text, int width) => owner.CreateActionButton(text, width);
private static System.Windows.Forms.Label CreateNote(string text, bool bold, float size) => CreateLabel(text, bold, size);
private static System.Windows.Forms.ComboBox CreateSelectList(string[] items) => CreateComboBox(items);
private static System.Windows.Forms.TabPage CreateTabSlot(string title) => CreateTabPage(title);
private static BufferedTablePanel CreateTabRange(int columns, int[] widths) => CreateRowGrid(columns, widths);
private static System.Windows.Forms.Panel CreateGroupPanel(MainForm owner, string title, string value) => owner.CreateMetricPanel(title, value);
private static global::System.Windows.Forms.TextBox CreateTextField(string text, int width, bool readOnly) => CreateSearchBox(text, width, readOnly);
private static System.Windows.Forms.ComboBox CreateComboList(string[] items) => CreateComboBox(items);
private static System.Windows.Forms.ComboBox CreateComboChoice(string[] items) => CreateComboBox(items);
/// <summary>
/// Calls the one-argument instance owner.CreateCheckBox; CreateCheckEntry, CreateCheckRow and
/// CreateCheckCell do the same.
/// </summary>
private static System.Windows.Forms.CheckBox CreateCheckItem(MainForm owner, string text) => owner.CreateCheckBox(text);
private static ThemedButton CreateSliderField(MainForm owner, string text, int width) => owner.CreateActionButton(text, width);
private static ThemedButton CreateSpinField(MainForm owner, string text, int width) => owner.CreateActionButton(text, width);
private static ThemedButton CreateRadioField(MainForm owner, string text, int width) => owner.CreateActionButton(text, width);
private static ThemedButton CreateStepField(MainForm owner, string text, int width) => owner.CreateActionButton(text, width);
/// <summary>
/// Returns the Label from CreateEllipsisLabel for the given text; CreateTitleText, CreateSubtitle,
/// CreateHintText, CreateStatusText and the other one-argument label forwarders are identical.
/// </summary>
private static System.Windows.Forms.Label CreateLabelText(string text) => CreateEllipsisLabel(text);
/// <summary>
/// Hands the column names array to CreateDataGrid as the same reference; CreateTable,
/// CreateDataGrid2 and CreateResultGrid2 are the same call.
/// </summary>
private static System.Windows.Forms.DataGridView CreateGrid(string[] columns) => CreateDataGrid(columns);
private static System.Windows.Forms.TabPage CreateTabFrame(string title) => CreateTabPage(title);
private static BufferedTablePanel CreateTabSpan(int columns, int[] widths) => CreateRowGrid(columns, widths);
private static System.Windows.Forms.Panel CreateSidePanel(MainForm owner, string title, string value) => owner.CreateMetricPanel(title, value);
private static BufferedFlowPanel CreateSettingBundle(MainForm owner, string[] labels) => owner.CreateLinkRow(labels);
private static System.Windows.Forms.Label CreateWarning(string text, bool bold, float size) => CreateLabel(text, bold, size);
/// <summary>
/// Passes minimum, maximum and value to CreateNumericInput in that order, so swapping them at a
/// call site changes the control's bounds; CreateDecimalSpin is the same.
/// </summary>
private static System.Windows.Forms.NumericUpDown CreateDecimalBox(decimal minimum, decimal maximum, decimal value) => CreateNumericInput(minimum, maximum, value);
/// <summary>
/// Both CreateBoxPanel and CreateFramePanel return the panel from owner.CreateListCard for the
/// given title.
/// </summary>
private static System.Windows.Forms.Panel CreateBoxPanel(MainForm owner, string title) => owner.CreateListCard(title);
private static System.Windows.Forms.Panel CreateFramePanel(MainForm owner, string title) => owner.CreateListCard(title);
private static System.Windows.Forms.Label CreateTitleText(string text) => CreateEllipsisLabel(text);
private static ThemedButton CreateCountField(MainForm owner, string text, int width) => owner.CreateActionButton(text, width);
/// <summary>
/// Runs owner.CreateMainTabs on every call instead of returning a stored array, so two calls give
/// the results of two separate builds.
/// </summary>
private static System.Windows.Forms.TabPage[] GetTabPages(MainForm owner) => owner.CreateMainTabs();
/// <summary>
/// Each of these four Get*Tab forwarders calls its own builder on owner, BuildCurrentTab,
/// BuildSelectedTab, BuildQueuedTab or BuildMainTab, every time it is used; nothing is looked up or
/// reused here.
/// </summary>
private static System.Windows.Forms.TabPage GetCurrentTab(MainForm owner) => owner.BuildCurrentTab();
private static System.Windows.Forms.TabPage GetSelectedTab(MainForm owner) => owner.BuildSelectedTab();
private static System.Windows.Forms.TabPage GetQueuedTab(MainForm owner) => owner.BuildQueuedTab();
private static System.Windows.Forms.TabPage GetMainTab(MainForm owner) => owner.BuildMainTab();
private static System.Windows.Forms.TabPage CreateTabLeaf(string title) => CreateTabPage(title);
private static BufferedTablePanel CreateTabCluster(int columns, int[] widths) => CreateRowGrid(columns, widths);
private static System.Windows.Forms.Panel CreatePaneFrame(MainForm owner, string title, string value) => owner.CreateMetricPanel(title, value);
private static BufferedFlowPanel CreateSettingRow(MainForm owner, string[] labels) => owner.CreateButtonRow(labels);
private static System.Windows.Forms.Label CreateSubtitle(string text) => CreateEllipsisLabel(text);
/// <summary>
/// The instance owner.CreateSectionPanel(title, items) is unrelated to the static BuildSectionPanel
/// above; CreateListHost, CreateListSurface, CreateListBody and CreateListStrip forward to it as
/// well.
/// </summary>
private static System.Windows.Forms.Panel CreateListPanel(MainForm owner, string title, string[] items) => owner.CreateSectionPanel(title, items);
private static System.Windows.Forms.Panel CreateListHost(MainForm owner, string title, string[] items) => owner.CreateSectionPanel(title, items);
private static System.Windows.Forms.Label CreateHintText(string text) => CreateEllipsisLabel(text);
private static System.Windows.Forms.TabPage CreateTabSheet(string title) => CreateTabPage(title);
private static BufferedTablePanel CreateTabStrip(int columns, int[] widths) => CreateRowGrid(columns, widths);
private static BufferedFlowPanel CreateSettingSeries(MainForm owner, string[] labels) => owner.CreateButtonRow(labels);
private static global::System.Windows.Forms.TextBox CreateIntegerField(string text, int width, bool readOnly) => CreateSearchBox(text, width, readOnly);
private static System.Windows.Forms.ComboBox CreateOptionList(string[] items) => CreateComboBox(items);
private static System.Windows.Forms.Panel CreateListSurface(MainForm owner, string title, string[] items) => owner.CreateSectionPanel(title, items);
private static System.Windows.Forms.Panel CreateListBody(MainForm owner, string title, string[] items) => owner.CreateSectionPanel(title, items);
private static System.Windows.Forms.Label CreateStatusText(string text) => CreateEllipsisLabel(text);
private static System.Windows.Forms.TabPage CreateTabSurface(string title) => CreateTabPage(title);
private static System.Windows.Forms.TabPage CreateTabHolder(string title) => CreateTabPage(title);
private static System.Windows.Forms.TabPage CreateTabTrack(string title) => CreateTabPage(title);
/// <summary>
/// Returns the Control built by owner.CreateHeaderPanel from title and subtitle.
/// </summary>
private static global::System.Windows.Forms.Control CreateControlHost(MainForm owner, string title, string subtitle) => owner.CreateHeaderPanel(title, subtitle);
/// <summary>
/// Builds a new panel through owner.CreateButtonGrid on each call despite the Get prefix.
/// </summary>
private static BufferedFlowPanel GetSettingCollection(MainForm owner) => owner.CreateButtonGrid();
/// <summary>
/// Each of these section getters invokes its own owner builder, CreateInputSection,
/// CreateDetailsSection or CreateFooterSection, on every call and returns the new result.
/// </summary>
private static global::System.Windows.Forms.Control GetPrimaryControl(MainForm owner) => owner.CreateInputSection();
private static global::System.Windows.Forms.Control GetSecondaryControl(MainForm owner) => owner.CreateDetailsSection();
private static global::System.Windows.Forms.Control GetTertiaryControl(MainForm owner) => owner.CreateFooterSection();
/// <summary>
/// The flag argument is forwarded unchanged to owner.CreateOptionsSection, which alone decides what
/// it switches.
/// </summary>
private static global::System.Windows.Forms.Control GetVisibleControl(MainForm owner, bool flag) => owner.CreateOptionsSection(flag);
/// <summary>
/// Returns the Control from owner.CreateSplitLayout, built anew on each call.
/// </summary>
private static global::System.Windows.Forms.Control GetMainControl(MainForm owner) => owner.CreateSplitLayout();
/// <summary>
/// Takes no arguments and returns the grid from the static BuildDefaultGrid.
/// </summary>
private static global::System.Windows.Forms.DataGridView CreateDefaultGrid() => BuildDefaultGrid();
private static System.Windows.Forms.Label CreateCaptionText(string text) => CreateEllipsisLabel(text);
private static System.Windows.Forms.Label CreateBanner(string text, bool bold, float size) => CreateLabel(text, bold, size);
private static global::System.Windows.Forms.TextBox CreateLineField(string text, int width, bool readOnly) => CreateSearchBox(text, width, readOnly);
private static ThemedButton CreateBoundedField(MainForm owner, string text, int width) => owner.CreateActionButton(text, width);
private static System.Windows.Forms.Label CreateSubcaption(string text, bool bold, float size) => CreateLabel(text, bold, size);
private static global::System.Windows.Forms.TextBox CreateMultiField(string text, int width, bool readOnly) => CreateSearchBox(text, width, readOnly);
private static System.Windows.Forms.Label CreateFooterText(string text, bool bold, float size) => CreateLabel(text, bold, size);
private static global::System.Windows.Forms.TextBox CreateFilterField(string text, int width, bool readOnly) => CreateSearchBox(text, width, readOnly);
private static ThemedButton CreateRatioField(MainForm owner, string text, int width) => owner.CreateActionButton(text, width);
private static System.Windows.Forms.Label CreateRibbonText(string text, bool bold, float size) => CreateLabel(text, bold, size);
private static System.Windows.Forms.ComboBox CreateFilterList(string[] items) => CreateComboBox(items);
private static System.Windows.Forms.Label CreateStampText(string text, bool bold, float size) => CreateLabel(text, bold, size);
private static global::System.Windows.Forms.TextBox CreateTokenField(string text, int width, bool readOnly) => CreateSearchBox(text, width, readOnly);
private static global::System.Windows.Forms.TextBox CreateSearchField(string text, int width, bool readOnly) => CreateSearchBox(text, width, readOnly);
private static System.Windows.Forms.Label CreateBadge(string text, bool bold, float size) => CreateLabel(text, bold, size);
private static System.Windows.Forms.NumericUpDown CreateDecimalSpin(decimal minimum, decimal maximum, decimal value) => CreateNumericInput(minimum, maximum, value);
private static System.Windows.Forms.DataGridView CreateTable(string[] columns) => CreateDataGrid(columns);
private static System.Windows.Forms.Label CreateMessage(string text, bool bold, float size) => CreateLabel(text, bold, size);
private static global::System.Windows.Forms.TextBox CreateInputField(string text, int width, bool readOnly) => CreateSearchBox(text, width, readOnly);
private static System.Windows.Forms.Label CreateHelpText(string text, bool bold, float size) => CreateLabel(text, bold, size);
private static System.Windows.Forms.ComboBox CreateStringList(string[] items) => CreateComboBox(items);
private static System.Windows.Forms.Label CreateSummaryText(string text, bool bold, float size) => CreateLabel(text, bold, size);
private static System.Windows.Forms.ComboBox CreateSortList(string[] items) => CreateComboBox(items);
private static System.Windows.Forms.ComboBox CreateSearchList(string[] items) => CreateComboBox(items);
private static System.Windows.Forms.CheckBox CreateCheckEntry(MainForm owner, string text) => owner.CreateCheckBox(text);
private static System.Windows.Forms.CheckBox CreateCheckRow(MainForm owner, string text) => owner.CreateCheckBox(text);
private static System.Windows.Forms.CheckBox CreateCheckCell(MainForm owner, string text) => owner.CreateCheckBox(text);
private static BufferedFlowPanel CreateSettingTable(MainForm owner, string[] labels) => owner.CreateButtonRow(labels);
private static System.Windows.Forms.Panel CreateListStrip(MainForm owner, string title, string[] items) => owner.CreateSectionPanel(title, items);
/// <summary>
/// Despite the name, this passes the TabControl to AddTabPages; any styling or page creation is
/// AddTabPages' doing.
/// </summary>
private static void StyleTabControl(global::System.Windows.Forms.TabControl tabs) => AddTabPages(tabs);
/// <summary>
/// Returns the ListView from CreateListView, with the columns array passed through unchanged.
/// </summary>
private static global::System.Windows.Forms.ListView CreateListGrid(string[] columns) => CreateListView(columns);
private static System.Windows.Forms.TabPage CreateTabGroupItem(string title) => CreateTabPage(title);
private static BufferedTablePanel CreateTabBundle(int columns, int[] widths) => CreateRowGrid(columns, widths);
private static System.Windows.Forms.Panel CreateMainPanel(MainForm owner, string title, string value) => owner.CreateMetricPanel(title, value);
private static System.Windows.Forms.Label CreateHeaderText(string text) => CreateEllipsisLabel(text);
private static System.Windows.Forms.DataGridView CreateDataGrid2(string[] columns) => CreateDataGrid(columns);
private static System.Windows.Forms.DataGridView CreateResultGrid2(string[] columns) => CreateDataGrid(columns);
private static BufferedFlowPanel CreateSettingMap(MainForm owner, string[] labels) => owner.CreateButtonRow(labels);
private static System.Windows.Forms.Label CreateFootnote(string text) => CreateEllipsisLabel(text);
private static System.Windows.Forms.TabPage CreateTabMarker(string title) => CreateTabPage(title);
private static System.Windows.Forms.Panel CreateNavPanel(MainForm owner, string title, string value) => owner.CreateMetricPanel(title, value);
/// <summary>
/// Calls owner.CreateSelectorPanel each time and returns its panel.
/// </summary>
private static System.Windows.Forms.Panel GetCanvas(MainForm owner) => owner.CreateSelectorPanel();
/// <summary>
/// Passes title, value and detail to owner.CreateStatPanel; CreateEditBlock, CreateEditSurface and
/// CreateEditFrame are the same call.
/// </summary>
private static System.Windows.Forms.Panel CreateEditPanel(MainForm owner, string title, string value, string detail) => owner.CreateStatPanel(title, value, detail);
private static System.Windows.Forms.Panel CreateEditBlock(MainForm owner, string title, string value, string detail) => owner.CreateStatPanel(title, value, detail);
private static System.Windows.Forms.Panel CreateEditSurface(MainForm owner, string title, string value, string detail) => owner.CreateStatPanel(title, value, detail);
private static System.Windows.Forms.Panel CreateEditFrame(MainForm owner, string title, string value, string detail) => owner.CreateStatPanel(title, value, detail);
/// <summary>
/// Returns the panel built by owner.CreateDetailPanel.
/// </summary>
private static System.Windows.Forms.Panel GetLayoutPanel(MainForm owner) => owner.CreateDetailPanel();
/// <summary>
/// Exposes ThemePresets.Themes through IReadOnlyList, which only limits what callers can do through
/// this type; the list itself is the same object ThemePresets holds.
/// </summary>
private static System.Collections.Generic.IReadOnlyList<ThemeDefinition> GetCatalogItems() => ThemePresets.Themes;
private static System.Windows.Forms.ComboBox CreateChoiceList(string[] items) => CreateComboBox(items);
private static global::System.Windows.Forms.TextBox CreateAliasField(string text, int width, bool readOnly) => CreateSearchBox(text, width, readOnly);
private static ThemedButton CreateBoundValue(MainForm owner, string text, int width) => owner.CreateActionButton(text, width);
private static ThemedButton CreateLimitValue(MainForm owner, string text, int width) => owner.CreateActionButton(text, width);
private static System.Windows.Forms.TabPage CreateTabIndexItem(string title) => CreateTabPage(title);
private static BufferedTablePanel CreateTabRow(int columns, int[] widths) => CreateRowGrid(columns, widths);
private static System.Windows.Forms.Panel CreateHostFrame(MainForm owner, string title, string value) => owner.CreateMetricPanel(title, value);
/// <summary>
/// CreateSignText, CreateSignLabel, CreateSignCaption, CreateSignHeading and CreateSignNote are
/// five more CreateLabel forwarders, so all of them build the same kind of Label from text, bold
/// and size.
/// </summary>
private static System.Windows.Forms.Label CreateSignText(string text, bool bold, float size) => CreateLabel(text, bold, size);
private static System.Windows.Forms.Label CreateSignLabel(string text, bool bold, float size) => CreateLabel(text, bold, size);
private static System.Windows.Forms.Label CreateSignCaption(string text, bool bold, float size) => CreateLabel(text, bold, size);
private static System.Windows.Forms.Label CreateSignHeading(string text, bool bold, float size) => CreateLabel(text, bold, size);
private static System.Windows.Forms.Label CreateSignNote(string text, bool bold, float size) => CreateLabel(text, bold, size);
}
