namespace App.Analysis;

/// <summary>
/// How severe a finding is.
/// </summary>
public enum Severity
{
    High
}
