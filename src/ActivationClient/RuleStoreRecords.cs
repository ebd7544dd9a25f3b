/*
 * Declares two immutable records that compare by value: one holds a scan's four counts, the other
 * describes a single file or folder entry.
 */
using System;
namespace ActivationClient
{
    /// <summary>
    /// The constructor does no range checks, so negative counts are accepted as given.
    /// </summary>
    internal sealed record ScanSummary(int CheckedFiles, int RenamedInvalidFiles, int ValidEntries, int InvalidEntries);
    internal sealed record FileEntry(IndicatorCategory Kind, string Name, string Folder, string AbsolutePath, long Length, DateTimeOffset ModifiedAtUtc, string Status, bool IsFolder, bool IsMutable);
}
