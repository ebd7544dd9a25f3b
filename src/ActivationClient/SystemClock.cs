/*
 * A single shared clock whose CapturedAt reads the current UTC time afresh on every access rather
 * than returning a stored moment.
 */
using System;

namespace ActivationClient;

public sealed class SystemClock : ITimestampedEntry
{
    private static readonly SystemClock instance = new SystemClock();

    private SystemClock()
    {
    }

    public static SystemClock Instance => instance;

    public DateTimeOffset CapturedAt => DateTimeOffset.UtcNow;
}
