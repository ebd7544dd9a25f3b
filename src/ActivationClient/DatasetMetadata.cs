/*
 * Immutable records carrying a dataset's identity and content hash, the outcome of one SHA256
 * lookup, and HTTP transport settings with a list of approved endpoint URIs.
 */
namespace ActivationClient;

public sealed record DatasetMetadata(
    string Schema,
    string Source,
    string Generation,
    string Version,
    string ContentSha256,
    DateTimeOffset UpdatedAtUtc);

public sealed record LookupResult(
    LookupOutcome OperationStatus,
    DatasetMetadata? Metadata,
    bool IsMatch,
    string Label);

public sealed record HttpTransportOptions(
    bool AllowAutoRedirect,
    bool UseProxy,
    bool ProxyIsNull,
    bool HasCustomCertificateCallback,
    System.Collections.Immutable.ImmutableArray<Uri> ApprovedEndpoints);
