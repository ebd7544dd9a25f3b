/*
 * Defines three immutable value objects for quarantine work: a feature description with a status,
 * a file fingerprint, and a vault request that can carry a fingerprint. Each public constructor
 * runs every argument through Guard or range checks before any field is set, so a finished
 * instance has passed all of them. Equality, hashing and ToString each walk the same fields in the
 * same order. VaultRequest uses FileFingerprint's value equality and text through its fileIdentity
 * field. Clone uses a private copy constructor that copies fields without repeating the checks,
 * which relies on the source having passed them when it was built.
 */
namespace Inventory;

using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.CompilerServices;

/// <summary>
/// Value-equal description of a feature: two instances are equal when all five fields match,
/// whether or not they are the same object.
/// </summary>
public sealed class FeatureDescriptor : IEquatable<FeatureDescriptor>
{
    private readonly string? id;
    private readonly string? displayName;
    private readonly string? summary;
    private readonly string? requiredEdition;
    private readonly QuarantineStatus status;

    /// <summary>
    /// Because the class is sealed, this is always typeof(FeatureDescriptor) on both sides of
    /// Equals, so equality in practice rests on the five field comparisons.
    /// </summary>
    private Type EqualityContract => typeof(FeatureDescriptor);

    public FeatureDescriptor(string? id, string? displayName, string? summary, string? requiredEdition, QuarantineStatus status)
    {
        // Arguments are checked in parameter order and the first failing check throws, so no field
        // is assigned unless all five pass; each check passes its own Messages entry, 12 through
        // 16.
        Guard.RequireSimpleText(id, Messages.Get(12));
        Guard.RequireNonBlank(displayName, Messages.Get(13));
        Guard.RequireNonBlank(summary, Messages.Get(14));
        Guard.RequireNonBlank(requiredEdition, Messages.Get(15));
        Guard.RequireDefined(status, Messages.Get(16));
        this.id = id;
        this.displayName = displayName;
        this.summary = summary;
        this.requiredEdition = requiredEdition;
        this.status = status;
    }

    public string? Id
    {
        get
        {
            return id;
        }
    }

    public string? DisplayName
    {
        get
        {
            return displayName;
        }
    }

    public string? Summary
    {
        get
        {
            return summary;
        }
    }

    public string? RequiredEdition
    {
        get
        {
            return requiredEdition;
        }
    }

    public QuarantineStatus Status
    {
        get
        {
            return status;
        }
    }

    /// <summary>
    /// Output is the Messages.Get(17) text, then the Messages.Get(6) text, the member list, a space
    /// and a closing brace; PrintMembers always returns true here, so the space is always written.
    /// </summary>
    public override string ToString()
    {
        StringBuilder builder = new StringBuilder();
        builder.Append(Messages.Get(17));
        builder.Append(Messages.Get(6));
        if (PrintMembers(builder))
        {
            builder.Append(' ');
        }

        builder.Append('}');
        return builder.ToString();
    }

    private bool PrintMembers(StringBuilder builder)
    {
        // Throws InsufficientExecutionStackException instead of overflowing the stack when
        // ToString calls are nested too deeply.
        RuntimeHelpers.EnsureSufficientExecutionStack();

        builder.Append(Messages.Get(18));
        // A null string property appends nothing, so its label is followed directly by the next
        // label.
        builder.Append(Id);
        builder.Append(Messages.Get(19));
        builder.Append(DisplayName);
        builder.Append(Messages.Get(20));
        builder.Append(Summary);
        builder.Append(Messages.Get(21));
        builder.Append(RequiredEdition);
        builder.Append(Messages.Get(22));
        builder.Append(Status.ToString());
        return true;
    }

    public static bool operator !=(FeatureDescriptor? left, FeatureDescriptor? right)
    {
        return !(left == right);
    }

    /// <summary>
    /// Two null operands are equal through ReferenceEquals; a null left with a non-null right is
    /// unequal; otherwise Equals(FeatureDescriptor) decides, and it also handles a null right.
    /// </summary>
    public static bool operator ==(FeatureDescriptor? left, FeatureDescriptor? right)
    {
        if (ReferenceEquals(left, right))
        {
            return true;
        }

        if (left is null)
        {
            return false;
        }

        return left.Equals(right);
    }

    public override int GetHashCode()
    {
        // Each field's hash is folded into the running value by multiplying by -1521134295 and
        // adding; in the default unchecked context the products wrap around. For example, if the
        // type hash were 1 and id hashed to 2, the first step gives 1 * -1521134295 + 2 =
        // -1521134293. Null strings hash to 0 through the default comparer, and the field order
        // matches Equals, so equal instances hash alike.
        return ((((EqualityComparer<Type>.Default.GetHashCode(EqualityContract) * -1521134295 + EqualityComparer<string?>.Default.GetHashCode(id!)) * -1521134295 + EqualityComparer<string?>.Default.GetHashCode(displayName!)) * -1521134295 + EqualityComparer<string?>.Default.GetHashCode(summary!)) * -1521134295 + EqualityComparer<string?>.Default.GetHashCode(requiredEdition!)) * -1521134295 + EqualityComparer<QuarantineStatus>.Default.GetHashCode(status);
    }

    public override bool Equals(object? other)
    {
        return Equals(other as FeatureDescriptor);
    }

    public bool Equals(FeatureDescriptor? other)
    {
        if (ReferenceEquals(this, other))
        {
            return true;
        }

        if (other is null)
        {
            return false;
        }

        // Fields are compared in declaration order and the comparison stops at the first mismatch;
        // the default string comparer is ordinal, so a difference only in letter case makes two
        // descriptors unequal.
        return EqualityContract == other.EqualityContract
            && EqualityComparer<string?>.Default.Equals(id, other.id)
            && EqualityComparer<string?>.Default.Equals(displayName, other.displayName)
            && EqualityComparer<string?>.Default.Equals(summary, other.summary)
            && EqualityComparer<string?>.Default.Equals(requiredEdition, other.requiredEdition)
            && EqualityComparer<QuarantineStatus>.Default.Equals(status, other.status);
    }

    /// <summary>
    /// Returns a new reference that is equal to this one by value; the private copy constructor
    /// skips the Guard checks, which this instance already passed.
    /// </summary>
    public FeatureDescriptor Clone() => new FeatureDescriptor(this);

    private FeatureDescriptor(FeatureDescriptor original)
    {
        id = original.id;
        displayName = original.displayName;
        summary = original.summary;
        requiredEdition = original.requiredEdition;
        status = original.status;
    }
}

/// <summary>
/// Since observedAtUtc takes part in equality and hashing, two observations of an unchanged file
/// made at different times are not equal.
/// </summary>
public sealed class FileFingerprint : IEquatable<FileFingerprint>
{
    private Type EqualityContract => typeof(FileFingerprint);

    private readonly int schemaVersion;
    private readonly ulong volumeSerialNumber;
    private readonly string? fileId;
    private readonly long length;
    private readonly DateTimeOffset lastWriteTimeUtc;
    private readonly string? sha256;
    private readonly DateTimeOffset observedAtUtc;

    /// <summary>
    /// Captures cryptographically sufficient identity for a file that has been
    /// observed already. SHA-256 and observation time are part of the constructor.
    /// </summary>
    public FileFingerprint(int schemaVersion, ulong volumeSerialNumber, string? fileId, long length, DateTimeOffset lastWriteTimeUtc, string? sha256, DateTimeOffset observedAtUtc)
    {
        // Schema version, volume serial, file id, length, both timestamps and the hash are checked
        // in that order, and the first failure throws before any field is set.
        Guard.RequireOne(schemaVersion);
        // A serial number of 0 is rejected; every other ulong value is accepted.
        if (volumeSerialNumber == 0)
        {
            throw new ArgumentOutOfRangeException(Messages.Get(23));
        }

        Guard.RequireSimpleText(fileId, Messages.Get(24));
        // Both bounds are inclusive: a length of 0 or 1099511627776 passes, while -1 or
        // 1099511627777 throws ArgumentOutOfRangeException.
        if (length < 0 || length > 1099511627776L)
        {
            throw new ArgumentOutOfRangeException(Messages.Get(25));
        }

        Guard.RequireUtc(lastWriteTimeUtc, Messages.Get(26));
        Guard.RequireHexDigits(sha256, Messages.Get(27));
        Guard.RequireUtc(observedAtUtc, Messages.Get(28));
        this.schemaVersion = schemaVersion;
        this.volumeSerialNumber = volumeSerialNumber;
        this.fileId = fileId;
        this.length = length;
        this.lastWriteTimeUtc = lastWriteTimeUtc;
        this.sha256 = sha256;
        this.observedAtUtc = observedAtUtc;
    }

    public int SchemaVersion
    {
        get
        {
            return schemaVersion;
        }
    }

    public ulong VolumeSerialNumber
    {
        get
        {
            return volumeSerialNumber;
        }
    }

    public string? FileId
    {
        get
        {
            return fileId;
        }
    }

    public long Length
    {
        get
        {
            return length;
        }
    }

    public DateTimeOffset LastWriteTimeUtc
    {
        get
        {
            return lastWriteTimeUtc;
        }
    }

    public string? Sha256
    {
        get
        {
            return sha256;
        }
    }

    public DateTimeOffset ObservedAtUtc
    {
        get
        {
            return observedAtUtc;
        }
    }

    /// <summary>
    /// Same layout as the other ToString methods: the Messages.Get(29) text, the Messages.Get(6)
    /// text, the members, a space and a closing brace.
    /// </summary>
    public override string ToString()
    {
        StringBuilder builder = new StringBuilder();
        builder.Append(Messages.Get(29));
        builder.Append(Messages.Get(6));
        if (PrintMembers(builder))
        {
            builder.Append(' ');
        }

        builder.Append('}');
        return builder.ToString();
    }

    private bool PrintMembers(StringBuilder builder)
    {
        RuntimeHelpers.EnsureSufficientExecutionStack();

        builder.Append(Messages.Get(30));
        builder.Append(SchemaVersion.ToString());
        builder.Append(Messages.Get(31));
        builder.Append(VolumeSerialNumber.ToString());
        builder.Append(Messages.Get(32));
        builder.Append(FileId);
        builder.Append(Messages.Get(33));
        builder.Append(Length.ToString());
        builder.Append(Messages.Get(34));
        // DateTimeOffset.ToString uses the current culture, so this text can differ between
        // machines even for equal fingerprints.
        builder.Append(LastWriteTimeUtc.ToString());
        builder.Append(Messages.Get(35));
        builder.Append(Sha256);
        builder.Append(Messages.Get(36));
        builder.Append(ObservedAtUtc.ToString());
        return true;
    }

    public static bool operator !=(FileFingerprint? left, FileFingerprint? right)
    {
        return !(left == right);
    }

    public static bool operator ==(FileFingerprint? left, FileFingerprint? right)
    {
        if (ReferenceEquals(left, right))
        {
            return true;
        }

        if (left is null)
        {
            return false;
        }

        return left.Equals(right);
    }

    public override int GetHashCode()
    {
        // Mixes all seven fields in the order Equals compares them, so equal fingerprints produce
        // equal hashes.
        return ((((((EqualityComparer<Type>.Default.GetHashCode(EqualityContract) * -1521134295 + EqualityComparer<int>.Default.GetHashCode(schemaVersion)) * -1521134295 + EqualityComparer<ulong>.Default.GetHashCode(volumeSerialNumber)) * -1521134295 + EqualityComparer<string?>.Default.GetHashCode(fileId!)) * -1521134295 + EqualityComparer<long>.Default.GetHashCode(length)) * -1521134295 + EqualityComparer<DateTimeOffset>.Default.GetHashCode(lastWriteTimeUtc)) * -1521134295 + EqualityComparer<string?>.Default.GetHashCode(sha256!)) * -1521134295 + EqualityComparer<DateTimeOffset>.Default.GetHashCode(observedAtUtc);
    }

    public override bool Equals(object? other)
    {
        return Equals(other as FileFingerprint);
    }

    public bool Equals(FileFingerprint? other)
    {
        if (ReferenceEquals(this, other))
        {
            return true;
        }

        if (other is null)
        {
            return false;
        }

        // DateTimeOffset equality compares the UTC instant, so two timestamps with different
        // offsets that name the same moment still match; sha256 is compared ordinally, so the same
        // digest written in a different letter case counts as different.
        return EqualityContract == other.EqualityContract
            && EqualityComparer<int>.Default.Equals(schemaVersion, other.schemaVersion)
            && EqualityComparer<ulong>.Default.Equals(volumeSerialNumber, other.volumeSerialNumber)
            && EqualityComparer<string?>.Default.Equals(fileId, other.fileId)
            && EqualityComparer<long>.Default.Equals(length, other.length)
            && EqualityComparer<DateTimeOffset>.Default.Equals(lastWriteTimeUtc, other.lastWriteTimeUtc)
            && EqualityComparer<string?>.Default.Equals(sha256, other.sha256)
            && EqualityComparer<DateTimeOffset>.Default.Equals(observedAtUtc, other.observedAtUtc);
    }

    /// <summary>
    /// The copy keeps the same string references and timestamps and is equal by value but is a
    /// distinct object.
    /// </summary>
    public FileFingerprint Clone() => new FileFingerprint(this);

    private FileFingerprint(FileFingerprint original)
    {
        schemaVersion = original.schemaVersion;
        volumeSerialNumber = original.volumeSerialNumber;
        fileId = original.fileId;
        length = original.length;
        lastWriteTimeUtc = original.lastWriteTimeUtc;
        sha256 = original.sha256;
        observedAtUtc = original.observedAtUtc;
    }
}

/// <summary>
/// Immutable, idempotent quarantine lifecycle request. Quarantine and Restore
/// must be analyst-initiated.
/// </summary>
public sealed class VaultRequest : IEquatable<VaultRequest>
{
    /// <summary>
    /// Always the same type on both sides because the class is sealed, so it never decides an
    /// Equals result on its own.
    /// </summary>
    private Type EqualityContract => typeof(VaultRequest);

    private readonly int schemaVersion;
    private readonly string? requestId;
    private readonly string? idempotencyKey;
    private readonly VaultOperation operation;
    private readonly DateTimeOffset requestedAtUtc;
    private readonly bool analystInitiated;
    private readonly FileFingerprint? fileIdentity;
    private readonly string? vaultEntryId;
    private readonly PageQuery? vaultPage;

    /// <summary>
    /// Common fields are checked first. The switch then enforces which of fileIdentity and
    /// vaultEntryId each operation may carry, and vaultPage is limited to ListVault last. The first
    /// failed rule throws and nothing is stored.
    /// </summary>
    public VaultRequest(int schemaVersion, string? requestId, string? idempotencyKey, VaultOperation operation, DateTimeOffset requestedAtUtc, bool analystInitiated, FileFingerprint? fileIdentity, string? vaultEntryId, PageQuery? vaultPage = null)
    {
        Guard.RequireOne(schemaVersion);
        Guard.RequireSimpleText(requestId, Messages.Get(37));
        Guard.RequireSimpleText(idempotencyKey, Messages.Get(38));
        Guard.RequireDefined(operation, Messages.Get(39));
        Guard.RequireUtc(requestedAtUtc, Messages.Get(40));
        // This check runs before the per-operation rules, so an entry id it rejects throws with
        // Messages.Get(41) before the switch can raise its operation-specific error.
        Guard.RequireIfPresent(vaultEntryId, Messages.Get(41));
        switch (operation)
        {
            // Status and list requests carry neither a fingerprint nor an entry id;
            // analystInitiated is not checked for them, so either value is accepted.
            case VaultOperation.GetStatus:
            case VaultOperation.ListVault:
                if (fileIdentity is not null || vaultEntryId != null)
                    throw new ArgumentException(Messages.Get(42));
                break;
            // Quarantine needs an analyst-initiated request with a fingerprint and no entry id;
            // for example, analystInitiated false with a valid fingerprint throws with
            // Messages.Get(43).
            case VaultOperation.Quarantine:
                if (!analystInitiated || fileIdentity is null || vaultEntryId != null)
                    throw new ArgumentException(Messages.Get(43));
                break;
            // Restore is the mirror case: it needs an analyst-initiated request, an entry id that
            // is not null, empty or whitespace, and no fingerprint, so a Restore whose entry id is
            // only spaces throws here.
            case VaultOperation.Restore:
                if (!analystInitiated || string.IsNullOrWhiteSpace(vaultEntryId) || fileIdentity is not null)
                    throw new ArgumentException(Messages.Get(44));
                break;
        }

        // Paging applies only to ListVault: any other operation with a page throws, with
        // Messages.Get(46) as the parameter name, while a ListVault request without a page is
        // accepted.
        if (operation != VaultOperation.ListVault && vaultPage is not null)
            throw new ArgumentException(Messages.Get(45), Messages.Get(46));

        this.schemaVersion = schemaVersion;
        this.requestId = requestId;
        this.idempotencyKey = idempotencyKey;
        this.operation = operation;
        this.requestedAtUtc = requestedAtUtc;
        this.analystInitiated = analystInitiated;
        this.fileIdentity = fileIdentity;
        this.vaultEntryId = vaultEntryId;
        this.vaultPage = vaultPage;
    }

    public int SchemaVersion
    {
        get
        {
            return schemaVersion;
        }
    }

    public string? RequestId
    {
        get
        {
            return requestId;
        }
    }

    public string? IdempotencyKey
    {
        get
        {
            return idempotencyKey;
        }
    }

    public VaultOperation Operation
    {
        get
        {
            return operation;
        }
    }

    public DateTimeOffset RequestedAtUtc
    {
        get
        {
            return requestedAtUtc;
        }
    }

    public bool AnalystInitiated
    {
        get
        {
            return analystInitiated;
        }
    }

    public FileFingerprint? FileIdentity
    {
        get
        {
            return fileIdentity;
        }
    }

    public string? VaultEntryId
    {
        get
        {
            return vaultEntryId;
        }
    }

    public PageQuery? VaultPage
    {
        get
        {
            return vaultPage;
        }
    }

    public override string ToString()
    {
        StringBuilder builder = new StringBuilder();
        // Same layout as the other ToString methods, starting with the Messages.Get(47) text.
        builder.Append(Messages.Get(47));
        builder.Append(Messages.Get(6));
        if (PrintMembers(builder))
        {
            builder.Append(' ');
        }

        builder.Append('}');
        return builder.ToString();
    }

    private bool PrintMembers(StringBuilder builder)
    {
        RuntimeHelpers.EnsureSufficientExecutionStack();

        builder.Append(Messages.Get(30));
        builder.Append(SchemaVersion.ToString());
        builder.Append(Messages.Get(48));
        builder.Append(RequestId);
        builder.Append(Messages.Get(49));
        builder.Append(IdempotencyKey);
        builder.Append(Messages.Get(50));
        builder.Append(Operation.ToString());
        builder.Append(Messages.Get(51));
        builder.Append(RequestedAtUtc.ToString());
        builder.Append(Messages.Get(52));
        builder.Append(AnalystInitiated.ToString());
        builder.Append(Messages.Get(53));
        // FileIdentity is appended as an object, so its own ToString runs nested inside this one;
        // a null fingerprint, entry id or page appends nothing.
        builder.Append(FileIdentity);
        builder.Append(Messages.Get(54));
        builder.Append(VaultEntryId);
        builder.Append(Messages.Get(55));
        builder.Append(VaultPage);
        return true;
    }

    public static bool operator !=(VaultRequest? left, VaultRequest? right)
    {
        return !(left == right);
    }

    /// <summary>
    /// The nested branches give the same results as the other types' operator: the same reference
    /// or two nulls is true, a null left is otherwise false, and every remaining case defers to
    /// Equals.
    /// </summary>
    public static bool operator ==(VaultRequest? left, VaultRequest? right)
    {
        if (!ReferenceEquals(left, right))
        {
            if (left is not null)
            {
                return left.Equals(right);
            }
        }
        else
        {
            return true;
        }

        return false;
    }

    public override int GetHashCode()
    {
        // A null fileIdentity, vaultEntryId or vaultPage hashes to 0 through the default comparer;
        // fileIdentity contributes FileFingerprint's value hash, so requests holding separately
        // built but equal fingerprints hash the same.
        return ((((((((EqualityComparer<Type>.Default.GetHashCode(EqualityContract) * -1521134295 + EqualityComparer<int>.Default.GetHashCode(schemaVersion)) * -1521134295 + EqualityComparer<string?>.Default.GetHashCode(requestId!)) * -1521134295 + EqualityComparer<string?>.Default.GetHashCode(idempotencyKey!)) * -1521134295 + EqualityComparer<VaultOperation>.Default.GetHashCode(operation)) * -1521134295 + EqualityComparer<DateTimeOffset>.Default.GetHashCode(requestedAtUtc)) * -1521134295 + EqualityComparer<bool>.Default.GetHashCode(analystInitiated)) * -1521134295 + EqualityComparer<FileFingerprint?>.Default.GetHashCode(fileIdentity!)) * -1521134295 + EqualityComparer<string?>.Default.GetHashCode(vaultEntryId!)) * -1521134295 + EqualityComparer<PageQuery?>.Default.GetHashCode(vaultPage!);
    }

    public override bool Equals(object? other)
    {
        return Equals(other as VaultRequest);
    }

    public bool Equals(VaultRequest? other)
    {
        if (ReferenceEquals(this, other))
        {
            return true;
        }

        if (other is null)
        {
            return false;
        }

        // fileIdentity is compared with FileFingerprint.Equals, so equality needs matching
        // fingerprint values, observation time included, not the same fingerprint object.
        return EqualityContract == other.EqualityContract
            && EqualityComparer<int>.Default.Equals(schemaVersion, other.schemaVersion)
            && EqualityComparer<string?>.Default.Equals(requestId, other.requestId)
            && EqualityComparer<string?>.Default.Equals(idempotencyKey, other.idempotencyKey)
            && EqualityComparer<VaultOperation>.Default.Equals(operation, other.operation)
            && EqualityComparer<DateTimeOffset>.Default.Equals(requestedAtUtc, other.requestedAtUtc)
            && EqualityComparer<bool>.Default.Equals(analystInitiated, other.analystInitiated)
            && EqualityComparer<FileFingerprint?>.Default.Equals(fileIdentity, other.fileIdentity)
            && EqualityComparer<string?>.Default.Equals(vaultEntryId, other.vaultEntryId)
            && EqualityComparer<PageQuery?>.Default.Equals(vaultPage, other.vaultPage);
    }

    /// <summary>
    /// Copies the fields as they are, so the clone shares the original's FileFingerprint instance
    /// rather than a copy of it.
    /// </summary>
    public VaultRequest Clone() => new VaultRequest(this);

    private VaultRequest(VaultRequest original)
    {
        schemaVersion = original.schemaVersion;
        requestId = original.requestId;
        idempotencyKey = original.idempotencyKey;
        operation = original.operation;
        requestedAtUtc = original.requestedAtUtc;
        analystInitiated = original.analystInitiated;
        fileIdentity = original.fileIdentity;
        vaultEntryId = original.vaultEntryId;
        vaultPage = original.vaultPage;
    }
}
