namespace Inventory;

/// <summary>
/// Result of one broker command, carried in a CommandReceipt.
/// </summary>
public enum OperationOutcome
{
    Succeeded,
    InvalidRequest,
    ProtocolError
}

/// <summary>
/// The vault commands a VaultRequest can carry.
/// </summary>
public enum VaultOperation
{
    GetStatus,
    ListVault,
    Quarantine,
    Restore
}

/// <summary>
/// The operations the guard broker serves, in the order of VaultOperation.
/// </summary>
public enum BrokerOperation
{
    GetStatus,
    ListVault,
    Quarantine,
    Restore
}

/// <summary>
/// Whether a feature can be used in this edition.
/// </summary>
public enum QuarantineStatus
{
    Available,
    RequiresEdition
}

/// <summary>
/// Dataset categories of an inventory run; a manifest holds one summary per category.
/// </summary>
public enum CategoryKind
{
    UserIndicators
}

/// <summary>
/// The catalogued areas of the storage layout, one FileCatalog entry each: the folders of the
/// user's indicator store.
/// </summary>
public enum ManifestArea
{
    FileIndicators,
    BlockedDownloadUrls,
    DownloadHosts,
    UserActivityHosts,
    TelemetryHosts
}

/// <summary>
/// The access control an area is expected to carry.
/// </summary>
public enum AccessExpectation
{
    CurrentUser
}

/// <summary>
/// What an inventory run found on an entry's access control list.
/// </summary>
public enum AclState
{
    Unknown
}

/// <summary>
/// The highest authority allowed to change an area.
/// </summary>
public enum AuthorityLevel
{
    User
}
