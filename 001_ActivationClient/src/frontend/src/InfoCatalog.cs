using System.Text.Json;
using App.Analysis;
using App.Resources;

namespace VulnerabilityFeeds;

/// <summary>
/// The help catalog's page model, its search and its section look-ups. Topics come from the
/// other parts of this class; a section's groups are the titles its topics carry.
/// </summary>
public sealed partial class ContentCatalog
{
    /// <summary>
    /// Whole-word replacements applied by NormalizeText, in order; set by the static constructor.
    /// </summary>
    private static readonly (string Pattern, string Replacement)[] AliasPairs;

    private sealed partial class HelpPage
    {
        private readonly IReadOnlyList<ProgressInfo> _categories;
        private readonly IReadOnlyList<SearchEntry> _items;
        private readonly string _title;
        private readonly string _subtitle;
        private readonly string _eyebrow;
        private readonly string _itemLabel;

        public HelpPage(IReadOnlyList<ProgressInfo> categories, IReadOnlyList<SearchEntry> items, string title, string subtitle, string eyebrow, string itemLabel)
        {
            _categories = categories;
            _items = items;
            _title = title;
            _subtitle = subtitle;
            _eyebrow = eyebrow;
            _itemLabel = itemLabel;
        }

        private Type EqualityContract => typeof(HelpPage);

        public IReadOnlyList<ProgressInfo> Categories => _categories;

        public IReadOnlyList<SearchEntry> Items => _items;

        public string Title => _title;

        public string Subtitle => _subtitle;

        public string Eyebrow => _eyebrow;

        public string ItemLabel => _itemLabel;

        public override bool Equals(object obj) => Equals(obj as HelpPage);

        public override int GetHashCode() => (_categories, _items, _title, _subtitle, _eyebrow, _itemLabel).GetHashCode();
    }

    /// <summary>
    /// Renders a section's help page to HTML in the given theme and language.
    /// </summary>
    public string RenderSection(NavigationSection section, ColorTheme theme, string language)
    {
        HelpPage page = GetPage(section);
        return new ReportBuilder().BuildReport(page.Title, page.Subtitle, page.Eyebrow, page.ItemLabel, section, page.Categories, page.Items, string.Empty, string.Empty, theme, language);
    }

    /// <summary>
    /// The section's topics that hold every word of the query, in their catalog order.
    /// </summary>
    public IReadOnlyList<SearchEntry> Search(NavigationSection section, string query)
    {
        string[] keywords = BuildKeywords((query ?? string.Empty).Split((char[])null, StringSplitOptions.RemoveEmptyEntries));
        var filter = new ItemKeywordFilter { Keywords = keywords, Owner = this };
        return GetSectionRecords(section).Where(filter.MatchesAllKeywords).ToArray();
    }

    private static HelpPage GetPage(NavigationSection section)
    {
        var (title, subtitle, eyebrow, itemLabel) = GetSectionLabels(section);
        return new HelpPage(GetSectionItems(section), GetSectionRecords(section), title, subtitle, eyebrow, itemLabel);
    }

    /// <summary>
    /// Alias normalisation: each alias pair's pattern becomes its replacement where it stands as a
    /// whole word.
    /// </summary>
    internal static string NormalizeText(string text) => TextReplacementState.Run(TextReplacementState.Create(text));

    /// <summary>
    /// Whether the value holds the query, both normalised, ignoring case. A blank query is held by
    /// every value; a null value holds nothing.
    /// </summary>
    internal static bool ContainsText(string value, string query)
    {
        if (string.IsNullOrWhiteSpace(query))
        {
            return true;
        }

        return value is not null && NormalizeText(value).IndexOf(NormalizeText(query.Trim()), StringComparison.OrdinalIgnoreCase) >= 0;
    }

    /// <summary>
    /// Whether any text of the topic holds the keyword.
    /// </summary>
    internal bool MatchesItem(SearchEntry item, string keyword)
    {
        return new[] { item.Title, item.Summary, item.Category, item.Keywords, item.Section, item.Heading }
            .Concat(item.Aliases)
            .Concat(item.Tags)
            .Any(text => text is not null && ContainsText(text, keyword));
    }

    /// <summary>
    /// The section's topics: the detection library, maintenance and guard topics for their pages,
    /// the memory forensics case controls for its page, and the whole catalog for every other page.
    /// </summary>
    private static IReadOnlyList<SearchEntry> GetSectionRecords(NavigationSection section) => section switch
    {
        NavigationSection.DatabaseManager => BuildDetectionContent(),
        NavigationSection.Management or NavigationSection.Update => BuildMaintenanceItems(),
        NavigationSection.Guard or NavigationSection.RansomwareGuard => BuildGuardItems(),
        NavigationSection.MemoryForensics => BuildSectionControls(),
        _ => CreateAllEntries(),
    };

    /// <summary>
    /// The memory forensics page has its case groups; every other section's groups are the titles
    /// of its topics, counted.
    /// </summary>
    private static IReadOnlyList<ProgressInfo> GetSectionItems(NavigationSection section)
    {
        if (section == NavigationSection.MemoryForensics)
        {
            return BuildCaseItems();
        }

        return GetSectionRecords(section)
            .GroupBy(entry => entry.Title, StringComparer.OrdinalIgnoreCase)
            .Select(group => CreateItem(group.Key, string.Empty, string.Empty, group.Count()))
            .ToArray();
    }

    /// <summary>
    /// Title, subtitle, eyebrow and item label of a section's page. The catalog holds no texts of
    /// its own for them, so the page is titled with the section's name.
    /// </summary>
    private static (string, string, string, string) GetSectionLabels(NavigationSection section) =>
        (section.ToString(), string.Empty, string.Empty, string.Empty);

    private static IReadOnlyList<ProgressInfo> GetPlaceholderItems() => Array.Empty<ProgressInfo>();

    private static IReadOnlyList<SearchEntry> GetDefaultRecords() => CreateAllEntries();

    /// <summary>
    /// Search words, normalised, without blanks or repeats.
    /// </summary>
    private static string[] BuildKeywords(string[] tokens) =>
        tokens.Select(NormalizeText).Where(token => !string.IsNullOrWhiteSpace(token)).Distinct(StringComparer.OrdinalIgnoreCase).ToArray();

    private static SearchEntry CreateRecord(string slug, string title, string summary, string category, string keywords, string aliases) =>
        CreateControl(slug, title, summary, category, keywords, aliases);

    /// <summary>
    /// Joins topics into one list where each slug stands once, the first one kept.
    /// </summary>
    private static IReadOnlyList<SearchEntry> MergeJsonEntries(IReadOnlyList<SearchEntry> entries) =>
        entries.GroupBy(entry => entry.Slug, StringComparer.OrdinalIgnoreCase).Select(group => group.First()).ToArray();

    // Section builders whose topics are not part of this source: they give no topics.
    private static IReadOnlyList<ProgressInfo> BuildCategories() => Array.Empty<ProgressInfo>();

    private static IReadOnlyList<SearchEntry> BuildNetworkRules() => Array.Empty<SearchEntry>();

    private static IReadOnlyList<SearchEntry> BuildScanRules() => Array.Empty<SearchEntry>();

    private static IReadOnlyList<SearchEntry> BuildEngineRules() => Array.Empty<SearchEntry>();

    private static IReadOnlyList<SearchEntry> BuildHelperRules() => Array.Empty<SearchEntry>();

    private static IReadOnlyList<SearchEntry> BuildSetupTopics() => Array.Empty<SearchEntry>();

    private static IReadOnlyList<SearchEntry> BuildDetectionTopics() => Array.Empty<SearchEntry>();

    private static IReadOnlyList<SearchEntry> BuildConnectorTopics() => Array.Empty<SearchEntry>();

    private static IReadOnlyList<SearchEntry> BuildTopics() => Array.Empty<SearchEntry>();

    private static IReadOnlyList<SearchEntry> GetNewsRecords() => Array.Empty<SearchEntry>();

    private static IReadOnlyList<SearchEntry> BuildItems() => Array.Empty<SearchEntry>();
}

/// <summary>
/// Release notes as help topics. The release history is not part of this source, so there are
/// none.
/// </summary>
internal static class ReleaseCatalog
{
    internal static IReadOnlyList<SearchEntry> BuildEntries() => Array.Empty<SearchEntry>();
}
