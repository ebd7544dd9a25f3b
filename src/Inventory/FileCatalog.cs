namespace Inventory;

/// <summary>
/// One catalogued area: where it lies below its root and the rules an inventory entry for it must
/// match.
/// </summary>
public sealed record FileEntry(
    ManifestArea Area,
    CategoryKind Category,
    string RelativePath,
    bool IsVault,
    bool IsSingleFile,
    AccessExpectation AclExpectation,
    AuthorityLevel AuthorityCeiling);

/// <summary>
/// The fixed areas of the storage layout: the folders of the user's indicator store, below the
/// application root.
/// </summary>
public static class FileCatalog
{
    public static IReadOnlyList<FileEntry> Entries { get; } = Array.AsReadOnly(new[]
    {
        new FileEntry(ManifestArea.FileIndicators, CategoryKind.UserIndicators, "indicators/file", false, false, AccessExpectation.CurrentUser, AuthorityLevel.User),
        new FileEntry(ManifestArea.BlockedDownloadUrls, CategoryKind.UserIndicators, "indicators/blocked-download-url", false, false, AccessExpectation.CurrentUser, AuthorityLevel.User),
        new FileEntry(ManifestArea.DownloadHosts, CategoryKind.UserIndicators, "indicators/download-host", false, false, AccessExpectation.CurrentUser, AuthorityLevel.User),
        new FileEntry(ManifestArea.UserActivityHosts, CategoryKind.UserIndicators, "indicators/user-activity-host", false, false, AccessExpectation.CurrentUser, AuthorityLevel.User),
        new FileEntry(ManifestArea.TelemetryHosts, CategoryKind.UserIndicators, "indicators/telemetry-host", false, false, AccessExpectation.CurrentUser, AuthorityLevel.User),
    });

    public static FileEntry FindByArea(ManifestArea area) =>
        Entries.FirstOrDefault(entry => entry.Area == area) ?? throw new ArgumentOutOfRangeException(nameof(area));
}
