/*
 * Builds validated, read-only status summaries for display from advisory reports, threat
 * assessments or indicator collections. Each factory works out a cache state, failure reason, item
 * count and message, then goes through Create to the private constructor, which rejects undefined
 * enum values, blank or over-long messages, control characters and negative counts. Message text
 * comes from EncryptedStrings.Lookup by numeric key, with the count spliced in when there is more
 * than one item. Every factory here passes null for ResponseLimit.
 */
using App.Resources;
using App.Serialization;

namespace ActivationClient;

/// <summary>Display outcome of an operation, mapped from reports, assessments or indicator sets.</summary>
public sealed class OperationOutcome
{
    /// <summary>
    /// Upper bound checked in the constructor, so a 257-character message throws instead of being
    /// truncated.
    /// </summary>
    public const int MaximumMessageCharacters = 256;

    private OperationOutcome(CacheState status, FailureReason failureKind, string message, int? itemCount,
        LookupOutcome? operationStatus, CoverageLevel? coverage, ResponsePayload? responseLimit)
    {
        // A null itemCount passes because the lifted comparison null < 0 is false; nullable
        // operationStatus, coverage and responseLimit are not range-checked at all.
        if (!Enum.IsDefined(status) || !Enum.IsDefined(failureKind) || string.IsNullOrWhiteSpace(message) ||
            message.Length > MaximumMessageCharacters || message.Any(char.IsControl) || itemCount < 0)
        {
            throw new InvalidDataException(EncryptedStrings.Lookup(9696));
        }

        (Status, FailureKind, Message, ItemCount, OperationStatus, Coverage, ResponseLimit) =
            (status, failureKind, message, itemCount, operationStatus, coverage, responseLimit);
    }

    public CacheState Status { get; }
    public FailureReason FailureKind { get; }
    public string Message { get; }
    public int? ItemCount { get; }
    public LookupOutcome? OperationStatus { get; }
    public CoverageLevel? Coverage { get; }
    public ResponsePayload? ResponseLimit { get; }

    public static OperationOutcome FromReport(AdvisoryReport report)
    {
        ArgumentNullException.ThrowIfNull(report, EncryptedStrings.Lookup(8959));
        // A null Items list is treated as corrupt data, while a null report is an argument error.
        var count = (report.Items ?? throw new InvalidDataException(EncryptedStrings.Lookup(9697))).Count;
        return report.OperationStatus switch
        {
            LookupOutcome.Succeeded => Create(count == 0 ? CacheState.Degraded : CacheState.Populated,
                count == 0 ? FailureReason.OperationFailure : FailureReason.None,
                Describe(count, EncryptedStrings.Lookup(9698), EncryptedStrings.Lookup(9699), EncryptedStrings.Lookup(9700)),
                count, report.OperationStatus, report.Coverage, null),
            LookupOutcome.Unavailable => Create(CacheState.Degraded, FailureReason.NetworkUnavailable,
                EncryptedStrings.Lookup(9701), count, report.OperationStatus, report.Coverage, null),
            LookupOutcome.Malformed or LookupOutcome.Oversized => Create(CacheState.Error, FailureReason.OperationFailure,
                EncryptedStrings.Lookup(9702), count, report.OperationStatus, report.Coverage, null),
            _ => Create(CacheState.Degraded, FailureReason.OperationFailure,
                EncryptedStrings.Lookup(9703), count, report.OperationStatus, report.Coverage, null)
        };
    }

    public static OperationOutcome FromEvidence(ThreatAssessment assessment)
    {
        ArgumentNullException.ThrowIfNull(assessment, EncryptedStrings.Lookup(8959));
        var count = (assessment.Evidence ?? throw new InvalidDataException(EncryptedStrings.Lookup(9704))).Count;
        if (assessment.OperationStatus == LookupOutcome.Succeeded)
        {
            // Unlike FromReport, a successful assessment with no evidence yields Empty with no
            // failure.
            return Create(count == 0 ? CacheState.Empty : CacheState.Populated, FailureReason.None,
                Describe(count, EncryptedStrings.Lookup(9705), EncryptedStrings.Lookup(9706), EncryptedStrings.Lookup(9707)),
                count, assessment.OperationStatus, assessment.Coverage, null);
        }

        // Every non-successful status maps to Error, whatever its kind.
        return Create(CacheState.Error, FailureReason.OperationFailure, EncryptedStrings.Lookup(9708),
            count, assessment.OperationStatus, assessment.Coverage, null);
    }

    /// <summary>
    /// The Idle placeholder, with no count or lookup details.
    /// </summary>
    internal static OperationOutcome Empty() =>
        Create(CacheState.Idle, FailureReason.None, EncryptedStrings.Lookup(9709), null, null, null, null);

    internal static OperationOutcome FromItems(IReadOnlyCollection<Indicator> items)
    {
        ArgumentNullException.ThrowIfNull(items, EncryptedStrings.Lookup(9710));
        var count = items.Count;
        var status = count == 0 ? CacheState.Empty : CacheState.Populated;
        // For 4 items, the message is "4" followed by the looked-up suffix.
        var message = count switch
        {
            0 => EncryptedStrings.Lookup(9711),
            1 => EncryptedStrings.Lookup(9712),
            _ => $"{count}{EncryptedStrings.Lookup(9713)}"
        };
        return Create(status, FailureReason.None, message, count, null, null, null);
    }

    /// <summary>
    /// Single funnel to the constructor, so every instance goes through the same validation.
    /// </summary>
    private static OperationOutcome Create(CacheState status, FailureReason failureKind, string message, int? itemCount,
        LookupOutcome? operationStatus, CoverageLevel? coverage, ResponsePayload? responseLimit) =>
        new(status, failureKind, message, itemCount, operationStatus, coverage, responseLimit);

    /// <summary>
    /// For 0, the none text is returned unchanged; for 1, the singular word is wrapped in two
    /// looked-up fragments; for 5, the result is "5 " followed by the plural word and a looked-up
    /// suffix.
    /// </summary>
    private static string Describe(int count, string singular, string plural, string none) =>
        count switch
        {
            0 => none,
            1 => EncryptedStrings.Lookup(9714) + singular + EncryptedStrings.Lookup(9715),
            _ => $"{count} {plural}{EncryptedStrings.Lookup(9716)}"
        };
}
