using System;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Security.Principal;
using App.Resources;
using App.Serialization;

namespace ActivationClient;

public sealed class LicenseService : ILicenseClient
{
    private readonly IContentHasher transport;
    private readonly ITimestampedEntry clock;
    private readonly AuthContext authContext;
    private readonly TimeSpan timeout;

    public LicenseService(IContentHasher transport, ITimestampedEntry clock, AuthContext authContext, TimeSpan? timeout = null)
    {
        this.transport = transport ?? throw new ArgumentNullException(EncryptedStrings.Lookup(9652));
        this.clock = clock ?? throw new ArgumentNullException(EncryptedStrings.Lookup(9653));
        this.authContext = authContext ?? throw new ArgumentNullException(EncryptedStrings.Lookup(9654));
        // The default is 10 seconds; any value must be greater than zero and at most 30 seconds,
        // otherwise the constructor throws.
        this.timeout = timeout ?? TimeSpan.FromSeconds(10);
        if (this.timeout <= TimeSpan.Zero || this.timeout > TimeSpan.FromSeconds(30))
        {
            throw new ArgumentOutOfRangeException(EncryptedStrings.Lookup(9655));
        }
    }

    public bool IsLicenseExpired => false;

    public static LicenseService CreateForCurrentUser()
    {
        // Throws when the current token carries no user SID.
        string sid = WindowsIdentity.GetCurrent(TokenAccessLevels.Query).User?.Value
            ?? throw new InvalidOperationException(EncryptedStrings.Lookup(9656));
        // The session id of this process goes into the auth context with the SID.
        int sessionId = Process.GetCurrentProcess().SessionId;
        return new LicenseService(
            new NamedPipeTransport(),
            SystemClock.Instance,
            new AuthContext(sid, sessionId, true, EncryptedStrings.Lookup(9657), string.Empty));
    }

    private ClientEnvelope BuildEnvelope(ClientRequest request, string action, string challenge)
    {
        // 24 random bytes give a 48-character hex nonce; it is used both alone and appended to a
        // fixed prefix in the envelope.
        string nonce = Convert.ToHexString(RandomNumberGenerator.GetBytes(24));
        return new ClientEnvelope(
            1,
            BuildInfo.Current.Product,
            BuildInfo.Current.Version,
            BuildInfo.Current.ReleaseChannel,
            1,
            EncryptedStrings.Lookup(9658),
            EncryptedStrings.Lookup(9659) + nonce,
            nonce,
            clock.CapturedAt,
            authContext.ActorSid,
            authContext.SessionId,
            authContext.IsOsAuthenticated,
            challenge,
            action,
            request);
    }

    /// <summary>
    /// The response reuses the request's id and idempotency key so the two can be paired, and is
    /// stamped with the current clock time.
    /// </summary>
    private ClientResponse BuildResponse(ClientRequest request, ResponsePayload payload, string status)
    {
        return new ClientResponse(1, request.RequestId, request.IdempotencyKey, payload, clock.CapturedAt, status, null);
    }
}
