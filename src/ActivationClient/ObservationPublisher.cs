namespace ActivationClient;

/// <summary>
/// A finished scan or look-up waiting for the user's attention.
/// </summary>
internal sealed record WorkflowMessage(string Source, string Message, MatchVerdict Verdict, DateTimeOffset CreatedAtUtc);

/// <summary>
/// Whether a message joined the pending list.
/// </summary>
internal enum InsertOutcome
{
    Inserted,
    Throttled
}

/// <summary>
/// The pending list of workflow messages behind the tray icon: at most a given number are kept,
/// the oldest dropping out first, and no more than a given number are taken in any one minute.
/// </summary>
internal sealed class ObservationPublisher : IDisposable
{
    private static readonly TimeSpan Window = TimeSpan.FromMinutes(1);
    private readonly int capacity;
    private readonly int maximumPerMinute;
    private readonly object syncRoot = new();
    private readonly List<WorkflowMessage> pending = new();
    private readonly Queue<DateTimeOffset> recent = new();
    private bool disposed;

    internal ObservationPublisher(int capacity, int maximumPerMinute)
    {
        if (capacity < 1) throw new ArgumentOutOfRangeException(nameof(capacity));
        if (maximumPerMinute < 1) throw new ArgumentOutOfRangeException(nameof(maximumPerMinute));
        this.capacity = capacity;
        this.maximumPerMinute = maximumPerMinute;
    }

    internal ObservationPublisher Queue => this;

    /// <summary>
    /// A copy of the pending messages, oldest first.
    /// </summary>
    internal IReadOnlyList<WorkflowMessage> Pending
    {
        get
        {
            lock (syncRoot)
            {
                return pending.ToArray();
            }
        }
    }

    internal InsertOutcome Publish(WorkflowMessage message)
    {
        ArgumentNullException.ThrowIfNull(message);
        lock (syncRoot)
        {
            ObjectDisposedException.ThrowIf(disposed, this);
            while (recent.Count > 0 && message.CreatedAtUtc - recent.Peek() >= Window)
            {
                recent.Dequeue();
            }

            if (recent.Count >= maximumPerMinute)
            {
                return InsertOutcome.Throttled;
            }

            recent.Enqueue(message.CreatedAtUtc);
            pending.Add(message);
            if (pending.Count > capacity)
            {
                pending.RemoveAt(0);
            }

            return InsertOutcome.Inserted;
        }
    }

    public void Dispose()
    {
        lock (syncRoot)
        {
            disposed = true;
            pending.Clear();
            recent.Clear();
        }
    }
}
