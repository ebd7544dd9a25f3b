namespace Inventory;

/// <summary>
/// Describes a content-versioned dataset artefact.
/// </summary>
public sealed record SnapshotDescriptor : IEquatable<SnapshotDescriptor>
{
    /// <summary>
    /// Every argument is checked before any property is set, so an instance that exists always
    /// satisfies these ranges.
    /// </summary>
    public SnapshotDescriptor(
        CategoryKind category,
        int schemaVersion,
        string contentSha256,
        int itemCount,
        long totalBytes)
    {
        Guard.RequireDefined(category, nameof(category));
        // Only schema version one is accepted, going by the guard's name.
        Guard.RequireOne(schemaVersion);
        Guard.RequireHexDigits(contentSha256, nameof(contentSha256));

        // Zero items is valid; at most one million are allowed, both ends inclusive.
        if (itemCount < 0 || itemCount > 1_000_000)
        {
            throw new ArgumentOutOfRangeException(nameof(itemCount));
        }

        // 1L << 40 is 1,099,511,627,776 bytes (1 TiB); the long shift avoids int overflow.
        if (totalBytes < 0 || totalBytes > 1L << 40)
        {
            throw new ArgumentOutOfRangeException(nameof(totalBytes));
        }

        Category = category;
        SchemaVersion = schemaVersion;
        ContentSha256 = contentSha256;
        ItemCount = itemCount;
        TotalBytes = totalBytes;
    }

    /// <summary>
    /// Gets the dataset category described by the object.
    /// </summary>
    public CategoryKind Category { get; }

    /// <summary>
    /// Gets the dataset schema version.
    /// </summary>
    public int SchemaVersion { get; }

    /// <summary>
    /// Gets the SHA-256 content hash as hex digits.
    /// </summary>
    public string ContentSha256 { get; }

    /// <summary>
    /// Gets the number of records in the payload.
    /// </summary>
    public int ItemCount { get; }

    /// <summary>
    /// Gets the total byte count.
    /// </summary>
    public long TotalBytes { get; }
}
