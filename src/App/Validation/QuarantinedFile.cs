namespace App.Validation;

/// <summary>
/// One quarantine operation as the journal records it: which vault entry and journal file it uses,
/// where the file came from, and how far the operation got.
/// </summary>
public sealed record QuarantinedFile(
    int SchemaVersion,
    QuarantineStage Stage,
    string VaultEntryId,
    string JournalId,
    string OriginalPath,
    DateTimeOffset UpdatedAtUtc,
    byte[] OriginalIdentity);
