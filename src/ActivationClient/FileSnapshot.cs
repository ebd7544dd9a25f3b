/*
 * Immutable record describing one file by name, kind, length, modification time and full path.
 */
using System;

namespace ActivationClient;

internal sealed record class FileSnapshot(
    string Name,
    string Kind,
    long Length,
    DateTimeOffset ModifiedAtUtc,
    string AbsolutePath);
