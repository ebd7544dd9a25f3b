/*
 * Carries one batch scan's outcome, rule-file counts, hits and error text.
 */
using System.Collections.Generic;

namespace Scanner.Protocol;

internal sealed record ScanSummary(bool Success, int ValidRuleFiles, int InvalidRuleFiles, IReadOnlyList<RuleHit> Hits, string Error);
