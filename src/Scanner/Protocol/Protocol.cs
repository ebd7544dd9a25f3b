/*
 * Immutable records for a scan exchange: a request names a file path with version, token,
 * generation and id; a response carries id, generation, success flag, rule hits and error text.
 */
namespace Scanner.Protocol
{
    internal sealed record SourceBatch(IReadOnlyList<SourceFile> Sources);

    internal sealed record SourceFile(string RelativePath, string Text);

    internal sealed record RuleHit(string RuleName, string Tags, string Meta, string MatchedText);

    internal sealed record ScanRequest(
        int ProtocolVersion,
        string AuthenticationToken,
        string Generation,
        string RequestId,
        string FilePath);

    /// <summary>
    /// Success is a separate flag beside Hits and Error, so callers read it to know which of the
    /// two applies.
    /// </summary>
    internal sealed record ScanResponse(
        int ProtocolVersion,
        string RequestId,
        string Generation,
        bool Success,
        IReadOnlyList<RuleHit> Hits,
        string Error);
}
