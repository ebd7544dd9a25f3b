/*
 * Builds immutable inventory records and checks them as they are made. InventoryEntry describes
 * one file: its relative path, identity, SHA-256 text, size and access settings. InventoryManifest
 * groups up to 1024 entries under one inventory id and owner identifier. Each constructor throws
 * on the first failed check, so any instance that exists has passed them all. Relative paths go
 * through PathValidator plus segment rules, and the owner id goes through IdentifierValidator.
 * Equality, hashing, ToString and Clone follow the record pattern written out by hand, property by
 * property.
 */
using System.Collections.ObjectModel;
using System.Text;

namespace Inventory;

public sealed class InventoryEntry : IEquatable<InventoryEntry>
{
    /// <summary>
    /// Checks run in a fixed order and the first failure throws. After the argument checks,
    /// category, ACL expectation and ceiling must all match the catalog entry for the given area.
    /// </summary>
    public InventoryEntry(
        int schemaVersion, CategoryKind category, ManifestArea area, string relativePath,
        FileIdentity identity, string contentSha256, long totalBytes,
        AccessExpectation aclExpectation, AclState aclStatus, AuthorityLevel ceiling)
    {
        Guard.RequireOne(schemaVersion);
        Guard.RequireDefined(category, nameof(category));
        Guard.RequireDefined(area, nameof(area));
        InventoryEntry.ValidateRelativePath(relativePath);
        ArgumentNullException.ThrowIfNull(identity);
        Guard.RequireHexDigits(contentSha256, nameof(contentSha256));
        // Size must lie between 0 and 2^40 bytes and equal identity.Length. For example,
        // totalBytes 500 with an identity length of 512 throws, even though 500 is in range.
        if (totalBytes < 0 || totalBytes > 1099511627776 || totalBytes != identity.Length)
            throw new ArgumentOutOfRangeException(nameof(totalBytes));
        Guard.RequireDefined(aclExpectation, nameof(aclExpectation));
        Guard.RequireDefined(aclStatus, nameof(aclStatus));
        Guard.RequireDefined(ceiling, nameof(ceiling));
        // A mismatch with the catalog is reported under the name area, not under the argument that
        // differs, because the area decides what the other three values must be.
        FileEntry expected = FileCatalog.FindByArea(area);
        if (category != expected.Category)
            throw new ArgumentException(null, nameof(area));
        if (aclExpectation != expected.AclExpectation)
            throw new ArgumentException(null, nameof(area));
        if (ceiling != expected.AuthorityCeiling)
            throw new ArgumentException(null, nameof(area));

        SchemaVersion = schemaVersion;
        Category = category;
        Area = area;
        RelativePath = relativePath.Replace('\\', '/');
        Identity = identity;
        ContentSha256 = contentSha256;
        TotalBytes = totalBytes;
        AclExpectation = aclExpectation;
        AclStatus = aclStatus;
        AuthorityCeiling = ceiling;
    }

    public int SchemaVersion { get; }
    public CategoryKind Category { get; }
    public ManifestArea Area { get; }
    public string RelativePath { get; }
    public FileIdentity Identity { get; }
    public string ContentSha256 { get; }
    public long TotalBytes { get; }
    public AccessExpectation AclExpectation { get; }
    public AclState AclStatus { get; }
    public AuthorityLevel AuthorityCeiling { get; }
    /// <summary>
    /// The class is sealed, so this is always typeof(InventoryEntry). It is still part of Equals
    /// and the hash, as it is in a record.
    /// </summary>
    private Type EqualityContract => typeof(InventoryEntry);

    /// <summary>
    /// Produces text such as "InventoryEntry { SchemaVersion = 1, Category = ..., AuthorityCeiling
    /// = ... }". PrintMembers always returns true, so the space before the closing brace is always
    /// added.
    /// </summary>
    public override string ToString()
    {
        StringBuilder result = new();
        _ = result.Append(nameof(InventoryEntry));
        _ = result.Append(" { ");
        if (this.PrintMembers(result))
            _ = result.Append(' ');
        _ = result.Append('}');
        return result.ToString();
    }

    private bool PrintMembers(StringBuilder builder)
    {
        // Throws InsufficientExecutionStackException instead of overflowing the stack if printing
        // nested members recurses too deeply.
        System.Runtime.CompilerServices.RuntimeHelpers.EnsureSufficientExecutionStack();
        _ = builder.Append("SchemaVersion = ");
        _ = builder.Append(this.SchemaVersion.ToString());
        _ = builder.Append(", Category = ");
        _ = builder.Append(this.Category.ToString());
        _ = builder.Append(", Area = ");
        _ = builder.Append(this.Area.ToString());
        _ = builder.Append(", RelativePath = ");
        _ = builder.Append(this.RelativePath);
        _ = builder.Append(", Identity = ");
        // Identity goes through Append(object), so its text comes from FileIdentity.ToString.
        _ = builder.Append(this.Identity);
        _ = builder.Append(", ContentSha256 = ");
        _ = builder.Append(this.ContentSha256);
        _ = builder.Append(", TotalBytes = ");
        _ = builder.Append(this.TotalBytes.ToString());
        _ = builder.Append(", AclExpectation = ");
        _ = builder.Append(this.AclExpectation.ToString());
        _ = builder.Append(", AclStatus = ");
        _ = builder.Append(this.AclStatus.ToString());
        _ = builder.Append(", AuthorityCeiling = ");
        _ = builder.Append(this.AuthorityCeiling.ToString());
        return true;
    }

    public static bool operator !=(InventoryEntry left, InventoryEntry right) => !(left == right);
    /// <summary>
    /// Two nulls compare equal and a null never equals a non-null. Otherwise the typed Equals
    /// decides.
    /// </summary>
    public static bool operator ==(InventoryEntry left, InventoryEntry right)
        => left is null ? right is null : left.Equals(right);
    /// <summary>
    /// Folds the contract type and all ten properties by multiplying by -1521134295 and adding each
    /// member's hash, so entries that are equal under Equals hash the same.
    /// </summary>
    public override int GetHashCode() => ((((((((((EqualityComparer<Type>.Default.GetHashCode(this.EqualityContract) * -1521134295) + EqualityComparer<int>.Default.GetHashCode(this.SchemaVersion)) * -1521134295 + EqualityComparer<CategoryKind>.Default.GetHashCode(this.Category)) * -1521134295 + EqualityComparer<ManifestArea>.Default.GetHashCode(this.Area)) * -1521134295 + EqualityComparer<string>.Default.GetHashCode(this.RelativePath)) * -1521134295 + EqualityComparer<FileIdentity>.Default.GetHashCode(this.Identity)) * -1521134295 + EqualityComparer<string>.Default.GetHashCode(this.ContentSha256)) * -1521134295 + EqualityComparer<long>.Default.GetHashCode(this.TotalBytes)) * -1521134295 + EqualityComparer<AccessExpectation>.Default.GetHashCode(this.AclExpectation)) * -1521134295 + EqualityComparer<AclState>.Default.GetHashCode(this.AclStatus)) * -1521134295 + EqualityComparer<AuthorityLevel>.Default.GetHashCode(this.AuthorityCeiling);
    public override bool Equals(object? obj) => this.Equals(obj as InventoryEntry);
    /// <summary>
    /// The strings are compared ordinally and case-sensitively. Two entries whose ContentSha256
    /// differs only in letter case are therefore unequal.
    /// </summary>
    public bool Equals(InventoryEntry? other)
    {
        return (ReferenceEquals(this, other) || (other is not null && this.EqualityContract == other.EqualityContract
            && EqualityComparer<int>.Default.Equals(this.SchemaVersion, other.SchemaVersion)
            && EqualityComparer<CategoryKind>.Default.Equals(this.Category, other.Category)
            && EqualityComparer<ManifestArea>.Default.Equals(this.Area, other.Area)
            && EqualityComparer<string>.Default.Equals(this.RelativePath, other.RelativePath)
            && EqualityComparer<FileIdentity>.Default.Equals(this.Identity, other.Identity)
            && EqualityComparer<string>.Default.Equals(this.ContentSha256, other.ContentSha256)
            && EqualityComparer<long>.Default.Equals(this.TotalBytes, other.TotalBytes)
            && EqualityComparer<AccessExpectation>.Default.Equals(this.AclExpectation, other.AclExpectation)
            && EqualityComparer<AclState>.Default.Equals(this.AclStatus, other.AclStatus)
            && EqualityComparer<AuthorityLevel>.Default.Equals(this.AuthorityCeiling, other.AuthorityCeiling)));
    }
    /// <summary>
    /// Copies every property value as it is and does not rerun the public constructor's checks. The
    /// source already passed them.
    /// </summary>
    public InventoryEntry Clone() => new(this);
    private InventoryEntry(InventoryEntry original)
    {
        this.SchemaVersion = original.SchemaVersion;
        this.Category = original.Category;
        this.Area = original.Area;
        this.RelativePath = original.RelativePath;
        this.Identity = original.Identity;
        this.ContentSha256 = original.ContentSha256;
        this.TotalBytes = original.TotalBytes;
        this.AclExpectation = original.AclExpectation;
        this.AclStatus = original.AclStatus;
        this.AuthorityCeiling = original.AuthorityCeiling;
    }
    /// <summary>
    /// Guard.RequireSimpleText and PathValidator.ValidateText run first. The structural rules below
    /// then apply to each '/'-separated segment.
    /// </summary>
    private static void ValidateRelativePath(string relativePath)
    {
        Guard.RequireSimpleText(relativePath, nameof(relativePath));
        PathValidator.ValidateText(relativePath, nameof(relativePath));
        // Rejects rooted or drive-qualified forms and any backslash or colon. After this, '/' is
        // the only separator left.
        if (System.IO.Path.IsPathFullyQualified(relativePath) || relativePath.StartsWith('/')
            || relativePath.StartsWith('\\') || relativePath.Contains('\\') || relativePath.Contains(':'))
            throw new ArgumentException(null, nameof(relativePath));
        foreach (string segment in relativePath.Split('/'))
        {
            // An empty segment means a leading, trailing or doubled slash, as in "a//b". Segments
            // equal to Messages.Get(83) or Messages.Get(84) are refused as well.
            if (string.IsNullOrEmpty(segment) || segment == Messages.Get(83) || segment == Messages.Get(84))
                throw new ArgumentException(null, nameof(relativePath));
            // A segment may not end in a space or a dot. "notes." and "notes " both throw.
            if (segment.EndsWith(' ') || segment.EndsWith('.'))
                throw new ArgumentException(null, nameof(relativePath));
            // The stem is the text before the first dot, so "report.tar.gz" gives "report". The
            // name checks below use only the stem.
            string stem = segment.Split('.')[0];
            if (stem.Equals(Messages.Get(85), StringComparison.OrdinalIgnoreCase)
                || stem.Equals(Messages.Get(86), StringComparison.OrdinalIgnoreCase)
                || stem.Equals(Messages.Get(87), StringComparison.OrdinalIgnoreCase)
                || stem.Equals(Messages.Get(88), StringComparison.OrdinalIgnoreCase))
                throw new ArgumentException(null, nameof(relativePath));
            // Rejects a four-character stem that begins with the text from Messages.Get(89) or
            // Messages.Get(90) and ends in a digit from 1 to 9. A final '0' passes.
            if (stem.Length == 4
                && (stem.StartsWith(Messages.Get(89), StringComparison.OrdinalIgnoreCase)
                    || stem.StartsWith(Messages.Get(90), StringComparison.OrdinalIgnoreCase))
                && stem[3] is >= '1' and <= '9')
                throw new ArgumentException(null, nameof(relativePath));
        }
    }
}

internal static class IdentifierValidator
{
    /// <summary>
    /// Requires a non-empty value of at most 184 characters with the Messages.Get(194) prefix,
    /// split on '-' into 4 to 18 parts. The first two parts must equal fixed texts.
    /// </summary>
    internal static string ValidateIdentifier(string value, string name)
    {
        if (string.IsNullOrEmpty(value) || value.Length > 184
            || !value.StartsWith(Messages.Get(194), StringComparison.Ordinal))
            throw new ArgumentException(null, name);
        string[] parts = value.Split('-');
        if (parts.Length < 4 || parts.Length > 18 || parts[0] != Messages.Get(196) || parts[1] != Messages.Get(197))
            throw new ArgumentException(null, name);
        // The third part must be a number no greater than 0xFFFFFFFFFFFF, the 48-bit maximum.
        // Every later part must fit in a uint.
        if (!IsNumberWithin(parts[2], 0xFFFFFFFFFFFF))
            throw new ArgumentException(null, name);
        if (parts.Skip(3).Any(part => !IsNumberWithin(part, uint.MaxValue)))
            throw new ArgumentException(null, name);
        return value;
    }

    /// <summary>
    /// Accepts only canonical unsigned decimals. "0" and "42" pass, while "", "007", "+5" and
    /// "4294967296" (one above uint.MaxValue) fail when the maximum is uint.MaxValue.
    /// </summary>
    private static bool IsNumberWithin(string text, ulong maximum)
    {
        if (text.Length == 0 || (text.Length != 1 && text[0] == '0'))
            return false;
        if (!text.All(character => character is >= '0' and <= '9'))
            return false;
        // NumberStyles.None allows no sign, whitespace or separators, and TryParse returns false
        // on ulong overflow. Very long digit strings are therefore refused, not wrapped.
        if (!ulong.TryParse(text, System.Globalization.NumberStyles.None, System.Globalization.CultureInfo.InvariantCulture, out ulong read))
            return false;
        return read <= maximum;
    }
}

public static class PathValidator
{
    /// <summary>
    /// Treats '/' and '\' alike as separators. Unlike ValidateRelativePath, it allows empty
    /// segments and refuses only the two Messages strings.
    /// </summary>
    public static void ValidatePathSegments(string value, string name)
    {
        ValidateText(value, name);
        foreach (string segment in value.Replace('/', '\\').Split('\\'))
        {
            if (segment == Messages.Get(83) || segment == Messages.Get(84))
                throw new ArgumentException(null, name);
        }
    }

    /// <summary>
    /// A null value throws ArgumentNullException under the given name. An empty string passes,
    /// since the loop never runs and "" is already in Form C.
    /// </summary>
    public static void ValidateText(string value, string name)
    {
        ArgumentNullException.ThrowIfNull(value, name);
        ReadOnlySpan<char> remaining = value;
        while (!remaining.IsEmpty)
        {
            // Steps one code point at a time, taking two chars for a valid surrogate pair so its
            // category is read for the whole character.
            int consumed = remaining.Length > 1 && char.IsSurrogatePair(remaining[0], remaining[1]) ? 2 : 1;
            // A surrogate that is not part of a valid pair is unpaired and throws.
            if (consumed == 1 && char.IsSurrogate(remaining[0]))
                throw new ArgumentException(null, name);
            // Characters in the Unicode Format category are refused, because they are invisible
            // and can make two paths that look the same differ.
            if (System.Globalization.CharUnicodeInfo.GetUnicodeCategory(remaining.Slice(0, consumed).ToString(), 0) == System.Globalization.UnicodeCategory.Format)
                throw new ArgumentException(null, name);
            remaining = remaining.Slice(consumed);
        }
        // The text must already be in Form C. A decomposed 'e' plus combining accent throws, and
        // it is not silently normalized.
        if (!value.IsNormalized(NormalizationForm.FormC))
            throw new ArgumentException(null, name);
    }
}

public sealed class InventoryManifest : IEquatable<InventoryManifest>
{
    /// <summary>
    /// Every check runs before Summary and Entries are set. If any check throws, no manifest is
    /// created.
    /// </summary>
    public InventoryManifest(
        int schemaVersion, string inventoryId, string userOwnerSid,
        InventorySummary summary, IReadOnlyList<InventoryEntry> entries)
    {
        Guard.RequireOne(schemaVersion);
        Guard.RequireSimpleText(inventoryId, nameof(inventoryId));
        UserOwnerSid = IdentifierValidator.ValidateIdentifier(userOwnerSid, nameof(userOwnerSid));
        ArgumentNullException.ThrowIfNull(summary);
        ArgumentNullException.ThrowIfNull(entries);
        // ToArray takes a snapshot of the list, so later changes to the caller's list do not
        // bypass these checks or alter Entries.
        InventoryEntry[] copy = entries.ToArray();
        if (copy.Length > 1024)
            throw new ArgumentOutOfRangeException(nameof(entries));
        // Paths must be unique without regard to case. "Docs/A.txt" and "docs/a.txt" together
        // throw.
        if (copy.Select(entry => entry.RelativePath).Distinct(StringComparer.OrdinalIgnoreCase).Count() != copy.Length)
            throw new ArgumentException(null, nameof(entries));
        // Two entries may not share a file identity. The key is the volume serial as eight hex
        // digits plus the file id, for example "0000ABCD:42", so two paths to the same file are
        // rejected.
        if (copy.Select(entry => $"{entry.Identity.VolumeSerialNumber:X8}:{entry.Identity.FileId}").Distinct(StringComparer.OrdinalIgnoreCase).Count() != copy.Length)
            throw new ArgumentException(null, nameof(entries));
        // Each category listed in the summary must match the entries exactly. Two entries of 10
        // and 20 bytes need ItemCount 2 and TotalBytes 30. Categories that appear only in the
        // entries are not checked here.
        foreach (SnapshotDescriptor category in summary.Categories)
        {
            InventoryEntry[] matching = copy.Where(entry => entry.Category == category.Category).ToArray();
            if (category.ItemCount != matching.Length || category.TotalBytes != matching.Sum(entry => entry.TotalBytes))
                throw new ArgumentException(null, nameof(summary));
        }
        if (!summary.InventoryId.Equals(inventoryId, StringComparison.Ordinal))
            throw new ArgumentException(null, nameof(summary));

        SchemaVersion = schemaVersion;
        InventoryId = inventoryId;
        Summary = summary;
        // Entries are stored sorted case-insensitively by path, then ordinally, and wrapped
        // read-only. The order does not depend on the order they were passed in.
        Entries = new ReadOnlyCollection<InventoryEntry>(copy.OrderBy(entry => entry.RelativePath, StringComparer.OrdinalIgnoreCase)
            .ThenBy(entry => entry.RelativePath, StringComparer.Ordinal).ToArray());
    }

    public int SchemaVersion { get; }
    public string InventoryId { get; }
    public string UserOwnerSid { get; }
    public InventorySummary Summary { get; }
    public IReadOnlyList<InventoryEntry> Entries { get; }
    private Type EqualityContract => typeof(InventoryManifest);

    public override string ToString()
    {
        StringBuilder result = new();
        _ = result.Append(nameof(InventoryManifest));
        _ = result.Append(" { ");
        if (this.PrintMembers(result))
            _ = result.Append(' ');
        _ = result.Append('}');
        return result.ToString();
    }

    private bool PrintMembers(StringBuilder builder)
    {
        System.Runtime.CompilerServices.RuntimeHelpers.EnsureSufficientExecutionStack();
        _ = builder.Append("SchemaVersion = ");
        _ = builder.Append(this.SchemaVersion.ToString());
        _ = builder.Append(", InventoryId = ");
        _ = builder.Append(this.InventoryId);
        _ = builder.Append(", UserOwnerSid = ");
        _ = builder.Append(this.UserOwnerSid);
        _ = builder.Append(", Summary = ");
        _ = builder.Append(this.Summary);
        _ = builder.Append(", Entries = ");
        // The list is appended through its own ToString, so the output does not list entries one
        // by one.
        _ = builder.Append(this.Entries);
        return true;
    }

    public static bool operator !=(InventoryManifest left, InventoryManifest right) => !(left == right);
    public static bool operator ==(InventoryManifest left, InventoryManifest right)
        => left is null ? right is null : left.Equals(right);
    /// <summary>
    /// Entries feeds the hash through its own GetHashCode, and Equals compares Entries with the
    /// list's own Equals.
    /// </summary>
    public override int GetHashCode() => (((((EqualityComparer<Type>.Default.GetHashCode(this.EqualityContract) * -1521134295) + EqualityComparer<int>.Default.GetHashCode(this.SchemaVersion)) * -1521134295 + EqualityComparer<string>.Default.GetHashCode(this.InventoryId)) * -1521134295 + EqualityComparer<string>.Default.GetHashCode(this.UserOwnerSid)) * -1521134295 + EqualityComparer<InventorySummary>.Default.GetHashCode(this.Summary)) * -1521134295 + EqualityComparer<IReadOnlyList<InventoryEntry>>.Default.GetHashCode(this.Entries);
    public override bool Equals(object? obj) => this.Equals(obj as InventoryManifest);
    public bool Equals(InventoryManifest? other)
    {
        return (ReferenceEquals(this, other) || (other is not null && this.EqualityContract == other.EqualityContract
            && EqualityComparer<int>.Default.Equals(this.SchemaVersion, other.SchemaVersion)
            && EqualityComparer<string>.Default.Equals(this.InventoryId, other.InventoryId)
            && EqualityComparer<string>.Default.Equals(this.UserOwnerSid, other.UserOwnerSid)
            && EqualityComparer<InventorySummary>.Default.Equals(this.Summary, other.Summary)
            && EqualityComparer<IReadOnlyList<InventoryEntry>>.Default.Equals(this.Entries, other.Entries)));
    }
    /// <summary>
    /// The clone shares the same Summary and Entries instances as the original, so it compares
    /// equal to it.
    /// </summary>
    public InventoryManifest Clone() => new(this);
    private InventoryManifest(InventoryManifest original)
    {
        this.SchemaVersion = original.SchemaVersion;
        this.InventoryId = original.InventoryId;
        this.UserOwnerSid = original.UserOwnerSid;
        this.Summary = original.Summary;
        this.Entries = original.Entries;
    }
}
