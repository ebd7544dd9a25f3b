using System.Collections;

namespace ActivationClient;

/// <summary>
/// The outcome of a scan or look-up: status, coverage and verdict, the strongest response it may
/// lead to, and the observations behind it.
/// </summary>
public sealed record ThreatAssessment(
    LookupOutcome OperationStatus,
    CoverageLevel Coverage,
    MatchVerdict Verdict,
    AlertMode ResponseCeiling,
    bool AutomaticResponseAuthorized,
    IReadOnlyList<Observation> Evidence);

/// <summary>
/// A look-up provider's answer; RawJson is the provider's own document, empty when it sent none.
/// </summary>
public sealed record ProviderResponse(
    LookupOutcome OperationStatus,
    CoverageLevel Coverage,
    MatchVerdict Verdict,
    string Provider,
    string PolicyId,
    string Summary,
    string RawJson);

/// <summary>
/// A read-only list of exactly one item.
/// </summary>
public sealed class SingleItemCollection<T> : IReadOnlyList<T>
{
    private readonly T item;

    public SingleItemCollection(T item)
    {
        this.item = item;
    }

    public T this[int index] => index == 0 ? item : throw new ArgumentOutOfRangeException(nameof(index));

    public int Count => 1;

    public IEnumerator<T> GetEnumerator()
    {
        yield return item;
    }

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
