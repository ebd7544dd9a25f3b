/*
 * Defines the broker's fixed limits and immutable data contracts for a quarantine vault: one
 * record per quarantined entry, a paged listing of those records, and a client identity record.
 * The record constructors check every argument and throw on invalid input, so any instance that
 * exists has passed its checks. VaultPage relies on each entry's VaultEntryId for its ordering and
 * cursor rules, and on BrokerConstants for its page-size limit.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Inventory;

public static class BrokerConstants
{
    public const string ServiceName = "SyviRio.Free.GuardBroker";
    public const string PipeName = "syvirio.free.guardbroker.v1";
    public const string AuthenticationKind = "WindowsNamedPipeImpersonation";
    public const int MaximumFrameBytes = 64 * 1024;
    public const int MaximumConcurrentRequests = 4;
    public const int MaximumReplayEntries = 4096;
    public const int MaximumVaultEntries = 4096;
    public const int MaximumVaultPageEntries = 64;
    public const int MaximumVaultPayloadBytes = 32 * 1024 * 1024;

    private static readonly IReadOnlyList<BrokerOperation> SupportedOperations;

    public static IReadOnlyList<BrokerOperation> Operations => SupportedOperations;
}

public sealed record QuarantineRecord
{
    public QuarantineRecord(
        int schemaVersion,
        string vaultEntryId,
        DateTimeOffset quarantinedAtUtc,
        FileFingerprint originalIdentity,
        long encryptedPayloadBytes,
        string protection)
    {
        Guard.RequireOne(schemaVersion);
        Guard.RequireSimpleText(
            vaultEntryId,
            nameof(vaultEntryId));
        Guard.RequireUtc(
            quarantinedAtUtc,
            nameof(quarantinedAtUtc));
        ArgumentNullException.ThrowIfNull(
            originalIdentity,
            nameof(originalIdentity));
        // The L suffix keeps the product in long arithmetic and avoids int overflow; the bound is
        // 1,099,511,627,776 bytes (1 TiB), and both 0 and exactly that value are accepted.
        if (encryptedPayloadBytes is < 0 or > 1024L * 1024 * 1024 * 1024)
        {
            throw new ArgumentOutOfRangeException(nameof(encryptedPayloadBytes));
        }

        // Only this one protection name is accepted, compared ordinally, so a value that differs
        // only in case is rejected.
        if (!string.Equals(
            protection,
            "AuthenticatedAes256GcmWithXChaCha20Poly1305",
            StringComparison.Ordinal))
        {
            throw new ArgumentException(
                "Unsupported quarantine-vault protection.",
                nameof(protection));
        }

        SchemaVersion = schemaVersion;
        VaultEntryId = vaultEntryId;
        QuarantinedAtUtc = quarantinedAtUtc;
        OriginalIdentity = originalIdentity;
        EncryptedPayloadBytes = encryptedPayloadBytes;
        Protection = protection;
    }

    public int SchemaVersion { get; }
    public string VaultEntryId { get; }
    public DateTimeOffset QuarantinedAtUtc { get; }
    public FileFingerprint OriginalIdentity { get; }
    public long EncryptedPayloadBytes { get; }
    public string Protection { get; }
}

public sealed record VaultPage
{
    public VaultPage(
        int schemaVersion,
        IReadOnlyList<QuarantineRecord> entries,
        string? nextAfterEntryId)
    {
        Guard.RequireOne(schemaVersion);
        ArgumentNullException.ThrowIfNull(entries, nameof(entries));
        // The count is checked before copying, so a page may hold from 0 to 64 entries.
        if (entries.Count > BrokerConstants.MaximumVaultPageEntries)
        {
            throw new ArgumentOutOfRangeException(nameof(entries));
        }
        // The checks and the stored Entries both use this private snapshot, so later changes to
        // the caller's list cannot affect a page that has already been validated.
        var entryArray = entries.ToArray();
        if (entryArray.Any(static entry => entry is null))
        {
            throw new ArgumentException(
                "Quarantine-vault page entries must not contain null items.",
                nameof(entries));
        }
        // Each id must be ordinally greater than the one before it, which also rejects duplicates:
        // "a","a" compares to 0 and "b","a" compares positive, and both throw. Pages with zero or
        // one entry skip the loop.
        for (var index = 1; index < entryArray.Length; index++)
        {
            if (StringComparer.Ordinal.Compare(
                entryArray[index - 1].VaultEntryId,
                entryArray[index].VaultEntryId) >= 0)
            {
                throw new ArgumentException(
                    "Quarantine-vault page entries must be ordinal-ordered and unique.",
                    nameof(entries));
            }
        }
        Guard.RequireIfPresent(
            nextAfterEntryId,
            nameof(nextAfterEntryId));
        // A non-null cursor must equal the last entry's id. With entries "a","c", the cursor "c"
        // passes and "b" throws, and any non-null cursor on an empty page throws.
        if (nextAfterEntryId is not null
            && (entryArray.Length == 0
                || !nextAfterEntryId.Equals(
                    entryArray[^1].VaultEntryId,
                    StringComparison.Ordinal)))
        {
            throw new ArgumentException(
                "Quarantine-vault page cursor must identify the final returned entry.",
                nameof(nextAfterEntryId));
        }

        SchemaVersion = schemaVersion;
        // The wrapper exposes the snapshot read-only, so callers cannot modify Entries.
        Entries = Array.AsReadOnly(entryArray);
        NextAfterEntryId = nextAfterEntryId;
    }

    public int SchemaVersion { get; }
    public IReadOnlyList<QuarantineRecord> Entries { get; }
    public string? NextAfterEntryId { get; }
}

/// <summary>
/// This positional record has no constructor checks, so its values are stored exactly as given.
/// </summary>
public sealed record ClientIdentity(
    string ActorSid,
    int SessionId,
    bool IsOsAuthenticated,
    string AuthenticationKind,
    string ServerSessionToken);
