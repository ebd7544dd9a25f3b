namespace App.Controls;

/// <summary>
/// Outcome of identifying a file.
/// </summary>
internal enum ImageMatchStatus
{
    Unknown,
    Signature,
    NonPe,
    Unavailable
}
