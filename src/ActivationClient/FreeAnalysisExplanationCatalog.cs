/*
 * Loads explanation text for one language from a JSON file under the application directory and
 * turns it into immutable records. OpenDocument checks the language against the codes in
 * LookupTable and checks the file size before parsing. ParseGroups then reads the "overview"
 * object into ExplanationGroup entries, and ParseItems reads the "results" object into
 * FindingRecord entries. Each of the two reopens and re-parses the same file on its own. Fields
 * are read through ReadString and ReadTags, which trim text, cap lengths and reject NUL
 * characters, and every structural or size violation surfaces as InvalidDataException.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text.Json;
using App.Resources;

namespace ActivationClient
{
    /// <summary>
    /// One explanation entry keyed by its JSON property name; as built by ParseItems, optional text
    /// fields are empty strings rather than null, and Tags holds at most 64 trimmed strings.
    /// </summary>
    internal sealed record class FindingRecord(
        string Id,
        string Title,
        string Description,
        string AnalystNote,
        string Warning,
        string ConfidenceLabel,
        IReadOnlyList<string> Tags)
    {
        /// <summary>
        /// Joins the non-empty fields and then each tag, separated by blank lines; empty parts are
        /// dropped, so no stray separators appear. ParseItems applies the same join when enforcing
        /// its 16384-character cap, so the two must stay in step.
        /// </summary>
        internal string Summary =>
            string.Join(Environment.NewLine + Environment.NewLine, new[]
            {
                Title, Description, AnalystNote, Warning, ConfidenceLabel
            }.Concat(Tags).Where(part => part.Length > 0));
    }

    /// <summary>
    /// One overview group of the explanation file: its key, title, body and an optional platform
    /// note.
    /// </summary>
    internal sealed record class ExplanationGroup(
        string Id,
        string Title,
        string Body,
        string PlatformNote);

    internal static class CatalogReader
    {
        /// <summary>
        /// Pairs of strings resolved once when the type initializes; OpenDocument compares only the
        /// Code half, ordinally, to decide which languages may be loaded.
        /// </summary>
        internal static readonly (string Code, string Native)[] LookupTable =
        {
            (EncryptedStrings.Lookup(781), EncryptedStrings.Lookup(7267)),
            (EncryptedStrings.Lookup(775), EncryptedStrings.Lookup(7246)),
            (EncryptedStrings.Lookup(773), EncryptedStrings.Lookup(7240)),
            (EncryptedStrings.Lookup(774), EncryptedStrings.Lookup(7243)),
            (EncryptedStrings.Lookup(776), EncryptedStrings.Lookup(7249)),
            (EncryptedStrings.Lookup(782), EncryptedStrings.Lookup(7270)),
            (EncryptedStrings.Lookup(453), EncryptedStrings.Lookup(7273)),
            (EncryptedStrings.Lookup(783), EncryptedStrings.Lookup(7288)),
            (EncryptedStrings.Lookup(777), EncryptedStrings.Lookup(7252)),
            (EncryptedStrings.Lookup(778), EncryptedStrings.Lookup(7255)),
            (EncryptedStrings.Lookup(787), EncryptedStrings.Lookup(7282)),
            (EncryptedStrings.Lookup(788), EncryptedStrings.Lookup(7303)),
            (EncryptedStrings.Lookup(789), EncryptedStrings.Lookup(7291)),
            (EncryptedStrings.Lookup(780), EncryptedStrings.Lookup(7294)),
            (EncryptedStrings.Lookup(779), EncryptedStrings.Lookup(7264)),
            (EncryptedStrings.Lookup(791), EncryptedStrings.Lookup(7300)),
            (EncryptedStrings.Lookup(785), EncryptedStrings.Lookup(7279)),
            (EncryptedStrings.Lookup(786), EncryptedStrings.Lookup(7285)),
            (EncryptedStrings.Lookup(790), EncryptedStrings.Lookup(7297)),
            (EncryptedStrings.Lookup(784), EncryptedStrings.Lookup(7276)),
            (EncryptedStrings.Lookup(792), EncryptedStrings.Lookup(7258)),
            (EncryptedStrings.Lookup(793), EncryptedStrings.Lookup(7261))
        };

        /// <summary>
        /// Returns the overview groups in document order; an empty overview object yields an empty
        /// list, whereas ParseItems rejects zero entries.
        /// </summary>
        internal static IReadOnlyList<ExplanationGroup> ParseGroups(string language)
        {
            using JsonDocument document = OpenDocument(language);
            // A missing section, or one that is not a JSON object, makes the whole file invalid.
            if (!TryGetPropertyLenient(document.RootElement,
                "overview",
                out JsonElement section) ||
                section.ValueKind !=
                JsonValueKind.Object)
            {
                throw new InvalidDataException("概要説明ファイルが正しくありません。");
            }

            List<ExplanationGroup> groups = [];

            foreach (JsonProperty property in
                section.EnumerateObject())
            {
                string title =
                    ReadString(property.Value,
                        "title");

                string body =
                    ReadString(property.Value,
                        "body");

                string platformNote =
                    ReadString(property.Value,
                        "platformNote");

                // ReadString treats title and body as optional, so their presence is enforced
                // here. The count is checked before adding, so the 65th group throws and at most
                // 64 are kept.
                if (title.Length == 0 ||
                    body.Length == 0 ||
                    groups.Count == 64)
                {
                    throw new InvalidDataException("パッケージ内の概要説明を読み込めません。");
                }

                groups.Add(
                    new ExplanationGroup(
                        property.Name,
                        title,
                        body,
                        platformNote));
            }

            return new ReadOnlyCollection<ExplanationGroup>(groups);
        }

        /// <summary>
        /// Returns the results entries in document order, each keyed by its property name,
        /// requiring at least one entry and at most 1024.
        /// </summary>
        internal static IReadOnlyList<FindingRecord> ParseItems(string language)
        {
            using JsonDocument document = OpenDocument(language);
            if (!TryGetPropertyLenient(document.RootElement,
                "results",
                out JsonElement section) ||
                section.ValueKind !=
                JsonValueKind.Object)
            {
                throw new InvalidDataException("判定結果説明ファイルが正しくありません。");
            }

            List<FindingRecord> items = [];

            foreach (JsonProperty property in
                section.EnumerateObject())
            {
                // Checked before anything is read, so the 1025th property throws.
                if (items.Count == 1024)
                {
                    throw new InvalidDataException("判定結果説明の件数が上限を超えています。");
                }

                string title =
                    ReadString(property.Value,
                        "title");

                // Description is the only field that ReadString itself requires, so a missing or
                // blank one throws there.
                string description =
                    ReadString(property.Value,
                        "description",
                        true);

                if (title.Length == 0)
                {
                    throw new InvalidDataException("判定結果タイトルが不正です。");
                }

                string analystNote =
                    ReadString(property.Value,
                        "analystNote");

                string warning =
                    ReadString(property.Value,
                        "warning");

                string confidenceLabel =
                    ReadString(property.Value,
                        "confidenceLabel");

                IReadOnlyList<string> tags =
                    ReadTags(property.Value,
                        "tags");

                // Mirrors FindingRecord.Summary to cap the combined text. For example, five fields
                // of 4000 characters each pass ReadString's 8192 limit, but they already join to
                // more than 16384 characters.
                if (string.Join(
                    Environment.NewLine +
                    Environment.NewLine,
                    new[]
                    {
                        title,
                        description,
                        analystNote,
                        warning,
                        confidenceLabel
                    }.Concat(tags)
                    .Where(part => part.Length > 0))
                    .Length >
                    16384)
                {
                    throw new InvalidDataException("判定結果説明の長さが上限を超えています。");
                }

                items.Add(
                    new FindingRecord(
                        property.Name,
                        title,
                        description,
                        analystNote,
                        warning,
                        confidenceLabel,
                        tags));
            }

            // An empty results object is rejected, so callers always receive a non-empty list.
            if (items.Count == 0)
            {
                throw new InvalidDataException("判定結果説明ファイルが正しくありません。");
            }

            return new ReadOnlyCollection<FindingRecord>(items);
        }

        /// <summary>
        /// The language is checked before the file system is touched, so only listed codes ever
        /// reach Path.Combine.
        /// </summary>
        private static JsonDocument OpenDocument(string language)
        {
            if (!LookupTable.Any(entry => entry.Code.Equals(language, StringComparison.Ordinal)))
            {
                throw new InvalidDataException("対応していない説明言語です。");
            }

            // Resolves to the base directory, then the looked-up folder, then the language, then
            // result-prevention.json. Both sections come from this one file.
            string path = Path.Combine(AppContext.BaseDirectory, EncryptedStrings.Lookup(7305), language, "result-prevention.json");
            FileInfo file = new(path);
            // The size must be between 1 byte and 4194304 bytes (4 MiB); an empty file is treated
            // like a missing one.
            if (!file.Exists || file.Length <= 0 || file.Length > 4194304)
            {
                throw new InvalidDataException("判定説明ファイルが見つからないか、サイズが上限を超えています。");
            }

            using FileStream stream = new(path,
                FileMode.Open,
                FileAccess.Read,
                FileShare.Read);

            // Parse consumes the whole stream, so the document stays usable after the stream is
            // disposed. The caller owns and disposes the JsonDocument, and nesting deeper than 64
            // levels fails the parse.
            return JsonDocument.Parse(
                stream,
                new JsonDocumentOptions
                {
                    MaxDepth = 64
                });
        }

        /// <summary>
        /// Returns the trimmed string value, or empty when the property is missing or not a string,
        /// which includes JSON null. Throws when the value is required but empty, longer than 8192
        /// characters after trimming, or contains a NUL character.
        /// </summary>
        private static string ReadString(JsonElement element,
            string name,
            bool required = false)
        {
            string text = TryGetPropertyLenient(element,
                    name,
                    out JsonElement value) &&
                value.ValueKind ==
                JsonValueKind.String
                    ? value.GetString()?.Trim() ?? string.Empty
                    : string.Empty;

            if (required && text.Length == 0 ||
                text.Length > 8192 ||
                text.Any(c => c == '\0'))
            {
                throw new InvalidDataException("判定説明の項目が不正です。");
            }

            return text;
        }

        /// <summary>
        /// A missing or non-array property yields no tags. Once an array is present, every element
        /// must be a string of 1 to 256 characters after trimming, and the 65th element throws.
        /// </summary>
        private static IReadOnlyList<string> ReadTags(JsonElement element,
            string name)
        {
            if (!TryGetPropertyLenient(element,
                name,
                out JsonElement array) ||
                array.ValueKind !=
                JsonValueKind.Array)
            {
                return Array.Empty<string>();
            }

            List<string> tags = new();
            foreach (JsonElement item in
                array.EnumerateArray())
            {
                if (item.ValueKind !=
                    JsonValueKind.String ||
                    tags.Count == 64)
                {
                    throw new InvalidDataException("タグ情報が正しくありません。");
                }

                string tag =
                    item.GetString()?
                    .Trim() ??
                    string.Empty;

                int length =
                    tag.Length;

                if (length == 0 || length > 256 ||
                    tag.Any(c => c == '\0'))
                {
                    throw new InvalidDataException("タグ項目が不正です。");
                }

                tags.Add(tag);
            }

            return new ReadOnlyCollection<string>(tags);
        }

        /// <summary>
        /// Tries the exact name first, then the same name with its first character lowercased, so
        /// "Title" also finds "title". For a name that is already lowercase, the retry repeats the
        /// same lookup. The name must be non-empty because name[0] is read.
        /// </summary>
        private static bool TryGetPropertyLenient(JsonElement element,
            string name,
            out JsonElement value)
        {
            if (element.TryGetProperty(name, out value))
            {
                return true;
            }

            char first = char.ToLowerInvariant(name[0]);
            string alternate = string.Concat(first.ToString(), name.Substring(1));

            return element.TryGetProperty(alternate, out value);
        }
    }
}
