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
    VaultData,
    ApplicationData
}

/// <summary>
/// The catalogued areas of the storage layout, one FileCatalog entry each.
/// </summary>
public enum ManifestArea
{
    VaultObjects,
    VaultPayloads,
    VaultJournal,
    VaultQuarantine,
    VaultKey,
    ApplicationData
}

/// <summary>
/// The access control an area is expected to carry.
/// </summary>
public enum AccessExpectation
{
    ServiceOnly,
    CurrentUser
}

/// <summary>
/// What an inventory run found on an entry's access control list.
/// </summary>
public enum AclState
{
    Unknown,
    Matches,
    Differs
}

/// <summary>
/// The highest authority allowed to change an area.
/// </summary>
public enum AuthorityLevel
{
    User,
    Service
}
