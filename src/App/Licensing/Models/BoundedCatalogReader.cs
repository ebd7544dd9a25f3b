/*
 * Reads catalog JSON from embedded assembly resources under fixed limits on size, nesting and
 * string length, and checks single field values. ReadBounded caps the resource bytes.
 * DeserializeJson then makes a token pass in ValidateJsonShape before handing the text to
 * System.Text.Json with strict options. The Validate and Parse helpers run separately on
 * deserialized values, share RequireText's base checks, and throw InvalidDataException prefixed
 * with the parameter name.
 */
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using App.SecureResources;

namespace App.Licensing.Models;
internal static class BoundedCatalogReader
{
    internal const int MaximumCatalogBytes = 262_144;
    internal const int MaximumEntries = 64;
    internal const int MaximumTerms = 32;
    internal const int MaximumStringCharacters = 2_048;
    private const int MaximumDepth = 16;
    private static readonly UTF8Encoding Utf8 = new UTF8Encoding(false, true);
    private static readonly JsonSerializerOptions JsonOptions = CreateJsonOptions();

    internal static T DeserializeJson<T>(ReadOnlySpan<byte> utf8Json)
    {
        // Empty input and anything over 262,144 bytes are rejected before any parsing starts.
        if (utf8Json.IsEmpty || utf8Json.Length > MaximumCatalogBytes) { throw new InvalidDataException(ResourceStrings.GetString(30)); }
        // The shape pass runs on the raw bytes first, so duplicate keys and overlong strings fail
        // before any object is built.
        ValidateJsonShape(utf8Json);
        T? value = System.Text.Json.JsonSerializer.Deserialize<T>(Utf8.GetString(utf8Json), JsonOptions);
        // A top-level JSON null deserializes to null for reference types, and it is turned into an
        // error here.
        return value ?? throw new InvalidDataException(ResourceStrings.GetString(31));
    }

    internal static byte[] ReadCatalogResource()
    {
        using Stream stream = typeof(CatalogLoader).Assembly.GetManifestResourceStream(ResourceStrings.GetString(32))
            ?? throw new InvalidDataException(ResourceStrings.GetString(33));
        return ReadBounded(stream);
    }

    internal static byte[] ReadPreviewResource()
    {
        using Stream stream = typeof(CatalogLoader).Assembly.GetManifestResourceStream(ResourceStrings.GetString(34))
            ?? throw new InvalidDataException(ResourceStrings.GetString(35));
        return ReadBounded(stream);
    }

    /// <summary>
    /// Copies in 8,192-byte chunks and checks the running total before each write, so the buffer
    /// never passes the limit; e.g. 258,048 bytes held plus an 8,192-byte read gives 266,240 and
    /// throws.
    /// </summary>
    private static byte[] ReadBounded(Stream stream)
    {
        using MemoryStream buffer = new MemoryStream(Math.Min(MaximumCatalogBytes, 32_768));
        byte[] chunk = new byte[8_192];
        while (true)
        {
            int read = stream.Read(chunk, 0, chunk.Length);
            if (read == 0) { break; }
            if (buffer.Length + read > MaximumCatalogBytes) { throw new InvalidDataException(ResourceStrings.GetString(36)); }
            buffer.Write(chunk, 0, read);
        }

        // A stream that ends at once yields no bytes and is treated as an error, not returned as
        // an empty array.
        return buffer.Length == 0 ? throw new InvalidDataException(ResourceStrings.GetString(37)) : buffer.ToArray();
    }

    internal static void ValidateAlphanumericName(string value, string parameter)
    {
        RequireText(value, parameter);
        // Allows 1 to 64 lowercase ASCII letters, digits and hyphens, with no hyphen at either
        // end: "tier-2" passes, while "-tier" and "Tier" fail.
        if (value.Length > 64 || value[0] == '-' || value[value.Length - 1] == '-' || value.Any(ch => !((ch >= 'a' && ch <= 'z') || (ch >= '0' && ch <= '9') || ch == '-')))
        { throw new InvalidDataException($"{parameter}{ResourceStrings.GetString(38)}"); }
    }

    internal static void ValidateKnownId(string value, string parameter)
    {
        ValidateAlphanumericName(value, parameter);
        if (!CatalogDefinitions.KnownIds.Contains(value)) { throw new InvalidDataException($"{parameter}{ResourceStrings.GetString(39)}"); }
    }

    internal static void ValidateLocalName(string value, string parameter)
    {
        RequireText(value, parameter);
        // Fragment checks use the lower-cased copy, so they ignore case; the backslash test uses
        // the original value.
        string normalized = value.ToLowerInvariant();
        if (value.Contains('\\') || normalized.Contains(ResourceStrings.GetString(40), StringComparison.Ordinal) || normalized.Contains(ResourceStrings.GetString(41), StringComparison.Ordinal)
            || normalized.Contains(ResourceStrings.GetString(42), StringComparison.Ordinal) || normalized.Contains(ResourceStrings.GetString(43), StringComparison.Ordinal)
            || normalized.Contains(ResourceStrings.GetString(44), StringComparison.Ordinal) || ForbiddenUrlFragments.Any(fragment => normalized.Contains(fragment, StringComparison.Ordinal)))
        { throw new InvalidDataException($"{parameter}{ResourceStrings.GetString(45)}"); }
        // A second pass drops every character that is not a letter or digit, so a blocked fragment
        // split by punctuation, such as "a.b" read as "ab", is still caught.
        string withoutFragments = new string(normalized.Where(char.IsLetterOrDigit).ToArray());
        if (withoutFragments.Contains(ResourceStrings.GetString(46), StringComparison.Ordinal) || withoutFragments.Contains(ResourceStrings.GetString(47), StringComparison.Ordinal))
        { throw new InvalidDataException($"{parameter}{ResourceStrings.GetString(48)}"); }
    }

    internal static Uri ParseHttpsUri(string value, string parameter)
    {
        RequireText(value, parameter);
        // Accepts only an absolute https URI whose IdnHost, the ASCII form of the host, equals the
        // expected host exactly, with no user info, no fragment and the default port; the query is
        // not checked.
        if (!Uri.TryCreate(value, UriKind.Absolute, out Uri? uri) || !string.Equals(uri.Scheme, Uri.UriSchemeHttps, StringComparison.Ordinal)
            || !string.Equals(uri.IdnHost, ResourceStrings.GetString(49), StringComparison.Ordinal) || !string.IsNullOrEmpty(uri.UserInfo)
            || !string.IsNullOrEmpty(uri.Fragment) || !uri.IsDefaultPort)
        { throw new InvalidDataException($"{parameter}{ResourceStrings.GetString(50)}"); }
        return uri;
    }

    private static void RequireText(string? value, string parameter)
    {
        // Shared base check: rejects null, empty or whitespace-only text, anything over 2,048
        // characters, and any control character such as a tab or newline.
        if (string.IsNullOrWhiteSpace(value) || value.Length > MaximumStringCharacters || value.Any(char.IsControl)) { throw new InvalidDataException($"{parameter}{ResourceStrings.GetString(51)}"); }
    }

    private static void ValidateJsonShape(ReadOnlySpan<byte> utf8Json)
    {
        // The reader itself rejects comments, trailing commas and nesting deeper than 16, matching
        // the serializer options.
        Utf8JsonReader reader = new Utf8JsonReader(utf8Json, new JsonReaderOptions { AllowTrailingCommas = false, CommentHandling = JsonCommentHandling.Disallow, MaxDepth = MaximumDepth });
        // Holds one set of seen property names for each open object and a null for each open
        // array, so the top entry describes the innermost container.
        Stack<HashSet<string>?> properties = new Stack<HashSet<string>?>();
        while (reader.Read())
        {
            switch (reader.TokenType)
            {
                case JsonTokenType.StartObject: properties.Push(new HashSet<string>(StringComparer.Ordinal)); break;
                case JsonTokenType.StartArray: properties.Push(null); break;
                case JsonTokenType.EndObject:
                case JsonTokenType.EndArray: properties.Pop(); break;
                case JsonTokenType.PropertyName:
                    string name = reader.GetString() ?? throw new JsonException(ResourceStrings.GetString(52));
                    // A name fails if it is too long, appears where no object is open, or repeats
                    // within the same object; names compare ordinally, so "a" and "A" count as
                    // different.
                    if (name.Length > MaximumStringCharacters || properties.Count == 0 || properties.Peek() is not { } objectProperties || !objectProperties.Add(name)) { throw new JsonException($"{ResourceStrings.GetString(53)}{name}{ResourceStrings.GetString(15)}"); }
                    break;
                case JsonTokenType.String:
                    // GetString unescapes the value, so the limit counts decoded characters, not
                    // raw bytes.
                    if ((reader.GetString()?.Length ?? 0) > MaximumStringCharacters) { throw new JsonException(ResourceStrings.GetString(54)); }
                    break;
            }
        }
    }

    private static JsonSerializerOptions CreateJsonOptions()
    {
        // Web defaults supply camelCase naming, but case-insensitive matching is turned off, so
        // JSON names must match the camelCase form exactly; unknown members fail and enums are
        // read by name.
        return new JsonSerializerOptions(JsonSerializerDefaults.Web)
        {
            AllowTrailingCommas = false,
            MaxDepth = MaximumDepth,
            PropertyNameCaseInsensitive = false,
            ReadCommentHandling = JsonCommentHandling.Disallow,
            UnmappedMemberHandling = JsonUnmappedMemberHandling.Disallow,
            Converters = { new JsonStringEnumConverter() }
        };
    }

    /// <summary>
    /// ValidateLocalName matches each entry as a substring of the lower-cased value and rejects the
    /// value on any hit.
    /// </summary>
    private static readonly string[] ForbiddenUrlFragments =
    {
        "\\\\.\\pipe", ResourceStrings.GetString(55), ResourceStrings.GetString(56), ResourceStrings.GetString(57), ResourceStrings.GetString(58),
        ResourceStrings.GetString(59), ResourceStrings.GetString(60), ResourceStrings.GetString(61), ResourceStrings.GetString(62),
        ResourceStrings.GetString(63), ResourceStrings.GetString(64), ResourceStrings.GetString(65), ResourceStrings.GetString(66),
        ResourceStrings.GetString(67), ResourceStrings.GetString(68), ResourceStrings.GetString(69), ResourceStrings.GetString(70),
        ResourceStrings.GetString(71), ResourceStrings.GetString(72)
    };
}
