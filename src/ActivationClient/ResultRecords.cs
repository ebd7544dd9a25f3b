/*
 * Declares result records that carry item lists, status text, diagnostics and counts between
 * operations; each is a positional record with init-only properties and value-based equality,
 * holding no logic of its own.
 */
using System.Collections.Generic;
using App.Serialization;

namespace ActivationClient;

internal sealed record EntryListResult(
    IReadOnlyList<FileSnapshot> Items,
    string Status);

internal sealed record OperationResult(
    bool Succeeded,
    string Title,
    string Content,
    string Diagnostic);

internal sealed record OutcomeReport(
    ResponsePayload Outcome,
    IReadOnlyList<ReportEntry> Entries,
    string Status);

/// <summary>
/// Positional, so callers must pass all eight counts in declaration order.
/// </summary>
internal sealed record ScanStatistics(
    int HashRules,
    int HashLibraries,
    int HexSignatures,
    int YaraRules,
    int InvalidHashLines,
    int DuplicateHashes,
    int InvalidSignatureLines,
    int InvalidYaraRuleFiles);

internal sealed record ReportSaveResult(
    InsertOutcome SessionStatus,
    bool ReportPersisted,
    string Diagnostic);
