using System.IO;

namespace App.Validation;

/// <summary>
/// Raised when input cannot be parsed or validated. Carries the reason, the step at which
/// the failure happened, and an optional offset into the input.
/// </summary>
public sealed class ParseException : IOException
{
    /// <summary>
    /// Set only when constructed and exposed read-only, so the recorded failure details stay fixed
    /// after the exception is raised.
    /// </summary>
    private readonly string _reason;
    private readonly CommitStep _detail;
    private readonly int? _offset;

    public string Reason => _reason;

    public CommitStep Detail => _detail;

    /// <summary>
    /// Null when no position in the input was recorded.
    /// </summary>
    public int? Offset => _offset;
}
