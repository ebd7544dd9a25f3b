namespace ActivationClient;

/// <summary>
/// The client of the local broker: the licence state, and one request answered per call.
/// </summary>
public interface ILicenseClient
{
    bool IsLicenseExpired { get; }

    Task<ClientResponse> SendRequestAsync(ClientRequest request, string? targetPath, CancellationToken cancellationToken);
}

/// <summary>
/// A clock whose time is read on each access.
/// </summary>
public interface ITimestampedEntry
{
    DateTimeOffset CapturedAt { get; }
}

/// <summary>
/// One exchange with the broker: the request bytes are made from the broker's challenge, and the
/// framed reply is returned.
/// </summary>
public interface IContentHasher
{
    Task<byte[]> ComputeHashAsync(Func<string, byte[]> transform, CancellationToken cancellationToken);
}
