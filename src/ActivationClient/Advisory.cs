/*
 * Immutable records for advisories and a report that bundles them with lookup status, coverage and
 * verdict.
 */
namespace ActivationClient;

public sealed record Advisory(string Id, DateTimeOffset PublishedAtUtc, string Summary, bool IsAdvisoryContext);

public sealed record AdvisoryReport(LookupOutcome OperationStatus, CoverageLevel Coverage, MatchVerdict Verdict, IReadOnlyList<Advisory> Items);
