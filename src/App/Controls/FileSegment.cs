namespace App.Controls;

/// <summary>
/// A byte range of a file: where it starts and how long it is.
/// </summary>
public readonly record struct FileSegment(long Offset, long Size);
