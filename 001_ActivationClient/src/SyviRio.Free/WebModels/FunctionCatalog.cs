namespace VulnerabilityFeeds;

/// <summary>
/// A key and its number, as the report numbers its built-in topics.
/// </summary>
public sealed record KeyValueCount<TKey, TValue>(TKey Key, TValue Value);

/// <summary>
/// Three values written together into the page's data.
/// </summary>
public sealed record Triple<T1, T2, T3>(T1 First, T2 Second, T3 Third);

/// <summary>
/// One parameter of a documented Windows API function.
/// </summary>
public sealed record ApiParameter(string Name, string Meaning, string AnalystReading);

/// <summary>
/// A documented Windows API function: its signature, parameters and the analyst's notes.
/// </summary>
public sealed record ApiSignature(
    string Function,
    string Signature,
    IReadOnlyList<ApiParameter> Parameters,
    string ReturnValue,
    string Purpose,
    string ThreatUse,
    string BenignUse,
    string AnalystGuidance,
    string CppSample);

/// <summary>
/// The module exports the API guide covers. Its data is not part of this source, so it is empty.
/// </summary>
internal static class FunctionRegistry
{
    internal static IReadOnlyList<ModuleExport> Functions { get; } = Array.Empty<ModuleExport>();

    /// <summary>
    /// The export of that name; every documented function has one.
    /// </summary>
    internal static ModuleExport FindByName(string function) =>
        Functions.First(export => export.Function.Equals(function, StringComparison.OrdinalIgnoreCase));
}

/// <summary>
/// The documented API signatures. Their data is not part of this source, so there are none.
/// </summary>
internal static class SignatureCatalog
{
    internal static IReadOnlyList<ApiSignature> ResolveSignatures() => Array.Empty<ApiSignature>();

    /// <summary>
    /// Documented functions that the export registry holds.
    /// </summary>
    internal static IReadOnlyList<string> MatchedFunctionNames() =>
        ResolveSignatures().Select(signature => signature.Function).Where(name => FunctionRegistry.Functions.Any(export => export.Function.Equals(name, StringComparison.OrdinalIgnoreCase))).ToArray();

    internal static IReadOnlyList<string> SortedDistinctFunctionNames() =>
        FunctionRegistry.Functions.Select(export => export.Function).Distinct(StringComparer.OrdinalIgnoreCase).OrderBy(name => name, StringComparer.OrdinalIgnoreCase).ToArray();
}
