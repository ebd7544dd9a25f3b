/*
 * Defines the serializable shapes for one language's localized content and for search and progress
 * display: language metadata, a per-language bundle of guide, category, topic and UI text keyed by
 * string, and plain entry types. Every property is init-only over a readonly field, so each
 * instance is fixed once built. The bundle and its entry types carry explicit JSON names for
 * System.Text.Json, while ProgressInfo and SearchEntry carry none.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using App.Resources;

namespace App.Analysis;

/// <summary>
/// Record, so two instances with the same values compare equal and can be used as dictionary keys
/// or list selections by value.
/// </summary>
public sealed record LanguageInfo(
    string Code,
    string CultureName,
    string EnglishName,
    string NativeName,
    string Flag,
    bool IsRightToLeft = false
)
{
    /// <summary>
    /// Joins the flag, two spaces, the English name, the string from EncryptedStrings.Lookup(772),
    /// then the native name.
    /// </summary>
    public string DisplayName => $"{Flag}  {EnglishName}{EncryptedStrings.Lookup(772)}{NativeName}";

    /// <summary>
    /// Returning DisplayName lets any control or log that formats the record with ToString show the
    /// same label.
    /// </summary>
    public override string ToString() => DisplayName;
}

/// <summary>
/// Each property has a readonly backing field with a default, so properties missing from the JSON
/// keep these defaults and never come back null.
/// </summary>
public sealed class LocaleBundle {
    private readonly int _schemaVersion = 1;
    private readonly string _languageCode = string.Empty;
    /// <summary>
    /// The default status comes from EncryptedStrings.Lookup(806), not a literal, so it matches
    /// whatever that lookup returns at construction.
    /// </summary>
    private readonly string _translationStatus = EncryptedStrings.Lookup(806);
    /// <summary>
    /// The ordinal ignore-case comparer belongs only to these default instances; a dictionary
    /// assigned through the init setter keeps its own comparer, so lookups such as "Intro" versus
    /// "intro" depend on where the instance came from.
    /// </summary>
    private readonly Dictionary<string, GuideEntry> _guides = new(StringComparer.OrdinalIgnoreCase);
    private readonly Dictionary<string, CategoryEntry> _categories = new(StringComparer.OrdinalIgnoreCase);
    private readonly Dictionary<string, TopicEntry> _topics = new(StringComparer.OrdinalIgnoreCase);
    private readonly Dictionary<string, string> _uiText = new(StringComparer.OrdinalIgnoreCase);
    private readonly Dictionary<string, string> _sourceHashes = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// The explicit names pin each JSON key to its exact property name, even when the serializer
    /// applies a naming policy such as camelCase.
    /// </summary>
    [JsonPropertyName("SchemaVersion")]
    public int SchemaVersion { get => _schemaVersion; init => _schemaVersion = value; }

    [JsonPropertyName("LanguageCode")]
    public string LanguageCode { get => _languageCode; init => _languageCode = value; }

    [JsonPropertyName("TranslationStatus")]
    public string TranslationStatus { get => _translationStatus; init => _translationStatus = value; }

    [JsonPropertyName("Guides")]
    public Dictionary<string, GuideEntry> Guides { get => _guides; init => _guides = value; }

    [JsonPropertyName("Categories")]
    public Dictionary<string, CategoryEntry> Categories { get => _categories; init => _categories = value; }

    [JsonPropertyName("Topics")]
    public Dictionary<string, TopicEntry> Topics { get => _topics; init => _topics = value; }

    [JsonPropertyName("UiText")]
    public Dictionary<string, string> UiText { get => _uiText; init => _uiText = value; }

    [JsonPropertyName("SourceHashes")]
    public Dictionary<string, string> SourceHashes { get => _sourceHashes; init => _sourceHashes = value; }
}

/// <summary>
/// The string fields have no initializer, so a key absent from the JSON leaves that property null
/// and callers must handle it.
/// </summary>
public sealed class GuideEntry {
    private readonly string _title;

    [JsonPropertyName("Title")]
    public string Title { get => _title; init => _title = value; }

    private readonly string _subtitle;

    [JsonPropertyName("Subtitle")]
    public string Subtitle { get => _subtitle; init => _subtitle = value; }

    private readonly string _eyebrow;

    [JsonPropertyName("Eyebrow")]
    public string Eyebrow { get => _eyebrow; init => _eyebrow = value; }

    private readonly string _itemLabel;

    [JsonPropertyName("ItemLabel")]
    public string ItemLabel { get => _itemLabel; init => _itemLabel = value; }
}

public sealed class CategoryEntry {
    private readonly string _title;

    [JsonPropertyName("Title")]
    public string Title { get => _title; init => _title = value; }

    private readonly string _description;

    [JsonPropertyName("Description")]
    public string Description { get => _description; init => _description = value; }

    /// <summary>
    /// Starts as an empty array, so a bundle without this key yields an empty list rather than
    /// null.
    /// </summary>
    private readonly IReadOnlyList<string> _searchAliases = Array.Empty<string>();

    [JsonPropertyName("SearchAliases")]
    public IReadOnlyList<string> SearchAliases { get => _searchAliases; init => _searchAliases = value; }
}

public sealed class TopicEntry {
    private readonly string _title;

    [JsonPropertyName("Title")]
    public string Title { get => _title; init => _title = value; }

    private readonly string _description;

    [JsonPropertyName("Description")]
    public string Description { get => _description; init => _description = value; }

    /// <summary>
    /// The note, warning and confidence label are null when the JSON omits them, unlike Tags and
    /// SearchAliases below.
    /// </summary>
    private readonly string _analystNote;

    [JsonPropertyName("AnalystNote")]
    public string AnalystNote { get => _analystNote; init => _analystNote = value; }

    private readonly string _warning;

    [JsonPropertyName("Warning")]
    public string Warning { get => _warning; init => _warning = value; }

    private readonly string _confidenceLabel;

    [JsonPropertyName("ConfidenceLabel")]
    public string ConfidenceLabel { get => _confidenceLabel; init => _confidenceLabel = value; }

    private readonly IReadOnlyList<string> _tags = Array.Empty<string>();

    [JsonPropertyName("Tags")]
    public IReadOnlyList<string> Tags { get => _tags; init => _tags = value; }

    private readonly IReadOnlyList<string> _searchAliases = Array.Empty<string>();

    [JsonPropertyName("SearchAliases")]
    public IReadOnlyList<string> SearchAliases { get => _searchAliases; init => _searchAliases = value; }
}

/// <summary>
/// Has no JSON names and plain defaults: strings start empty and Count starts at zero.
/// </summary>
public sealed class ProgressInfo {
    private readonly string _label = string.Empty;
    public string Label { get => _label; init => _label = value; }

    private readonly string _summary = string.Empty;
    public string Summary { get => _summary; init => _summary = value; }

    private readonly string _details = string.Empty;
    public string Details { get => _details; init => _details = value; }

    private readonly int _count;
    public int Count { get => _count; init => _count = value; }
}

/// <summary>
/// Slug, Title, Summary, Url and Category default to empty strings, but Section, Heading and
/// Keywords have no initializer and stay null unless set.
/// </summary>
public sealed class SearchEntry {
    private readonly string _slug = string.Empty;
    public string Slug { get => _slug; init => _slug = value; }

    private readonly string _title = string.Empty;
    public string Title { get => _title; init => _title = value; }

    private readonly string _summary = string.Empty;
    public string Summary { get => _summary; init => _summary = value; }

    private readonly string _url = string.Empty;
    public string Url { get => _url; init => _url = value; }

    private readonly string _category = string.Empty;
    public string Category { get => _category; init => _category = value; }

    private readonly string _section;
    public string Section { get => _section; init => _section = value; }

    private readonly string _heading;
    public string Heading { get => _heading; init => _heading = value; }

    private readonly string _keywords;
    public string Keywords { get => _keywords; init => _keywords = value; }

    /// <summary>
    /// The alias and tag lists start as empty arrays, so a caller can enumerate them without a null
    /// check unless null is assigned at init.
    /// </summary>
    private readonly IReadOnlyList<string> _aliases = Array.Empty<string>();
    public IReadOnlyList<string> Aliases { get => _aliases; init => _aliases = value; }

    private readonly IReadOnlyList<string> _tags = Array.Empty<string>();
    public IReadOnlyList<string> Tags { get => _tags; init => _tags = value; }
}
