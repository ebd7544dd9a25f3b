/*
 * Immutable description of a saved query whose optional fields default to null or built-in values.
 */
namespace App.Analysis;

using System.Collections.Generic;

public sealed record HuntingQuery(
    string Id,
    string Name,
    string Query,
    string Description,
    string? AnalystNote = null,
    string? Warning = null,
    string ConfidenceLabel = "Ready-made hunting query",
    System.Collections.Generic.IReadOnlyList<string>? Tags = null,
    bool IsBuiltIn = true)
{
    /// <summary>
    /// Ordering is allowed only when the query text has no "content:" term, in any letter case.
    /// </summary>
    public bool SupportsOrdering => !Query.Contains("content:", System.StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Gives callers an empty list instead of null when no tags were supplied.
    /// </summary>
    public System.Collections.Generic.IReadOnlyList<string> EffectiveTags => Tags ?? System.Array.Empty<string>();
}
