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
/// The fixed areas of the storage layout: the vault's folders and key file, as the vault creates
/// them, and the application's data folder.
/// </summary>
public static class FileCatalog
{
    public static IReadOnlyList<FileEntry> Entries { get; } = Array.AsReadOnly(new[]
    {
        new FileEntry(ManifestArea.VaultObjects, CategoryKind.VaultData, "objects", true, false, AccessExpectation.ServiceOnly, AuthorityLevel.Service),
        new FileEntry(ManifestArea.VaultPayloads, CategoryKind.VaultData, "payloads", true, false, AccessExpectation.ServiceOnly, AuthorityLevel.Service),
        new FileEntry(ManifestArea.VaultJournal, CategoryKind.VaultData, "journal", true, false, AccessExpectation.ServiceOnly, AuthorityLevel.Service),
        new FileEntry(ManifestArea.VaultQuarantine, CategoryKind.VaultData, "quarantine", true, false, AccessExpectation.ServiceOnly, AuthorityLevel.Service),
        new FileEntry(ManifestArea.VaultKey, CategoryKind.VaultData, "master.key", true, true, AccessExpectation.ServiceOnly, AuthorityLevel.Service),
        new FileEntry(ManifestArea.ApplicationData, CategoryKind.ApplicationData, "data", false, false, AccessExpectation.CurrentUser, AuthorityLevel.User),
    });

    public static FileEntry FindByArea(ManifestArea area) =>
        Entries.FirstOrDefault(entry => entry.Area == area) ?? throw new ArgumentOutOfRangeException(nameof(area));
}
