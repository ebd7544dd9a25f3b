/*
 * Immutable records that carry a rule scan's outcome: one record per match, and one summary with
 * counts, success flags and a diagnostic.
 */
using System.Collections.Generic;

namespace ActivationClient;

internal sealed record RuleMatch(
    string RuleName,
    string RelativeRulePath,
    string Tags,
    string Meta,
    string MatchedText);

/// <summary>
/// Record equality compares Hits by list reference, so two results with equal matches in separate
/// lists are unequal.
/// </summary>
internal sealed record RuleScanResult(
    bool Succeeded,
    bool WorkerProcessCompleted,
    int RuleFileCount,
    int InvalidRuleFiles,
    IReadOnlyList<RuleMatch> Hits,
    string Diagnostic);
