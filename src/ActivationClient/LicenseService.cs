/*
 * Sends license requests to a broker and turns expected failures into a receipt for the same
 * request. The transport first receives the broker's challenge. A callback then builds an envelope
 * carrying that challenge, a fresh nonce, the clock's time and the caller's identity from the
 * AuthContext, and encodes it. The reply is decoded and checked against the request's ids.
 * CreateForCurrentUser wires in the pipe transport, the system clock and the current user's
 * identity.
 */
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
        // The timeout defaults to 10 seconds and must be above zero and at most 30 seconds. Zero,
        // a negative value or 31 seconds throws.
        this.timeout = timeout ?? TimeSpan.FromSeconds(10);
        if (this.timeout <= TimeSpan.Zero || this.timeout > TimeSpan.FromSeconds(30))
        {
            throw new ArgumentOutOfRangeException(EncryptedStrings.Lookup(9655));
        }
    }

    /// <summary>
    /// This is a constant false, so nothing here ever reports expiry.
    /// </summary>
    public bool IsLicenseExpired => false;

    public static LicenseService CreateForCurrentUser()
    {
        // The current token's user SID on Windows, the user name elsewhere. Throws when the
        // token carries no user SID.
        string sid = (OperatingSystem.IsWindows() ? WindowsIdentity.GetCurrent(TokenAccessLevels.Query).User?.Value : Environment.UserName)
            ?? throw new InvalidOperationException(EncryptedStrings.Lookup(9656));
        // This is the current process's session, which reaches the broker through the envelope's
        // auth fields.
        int sessionId = Process.GetCurrentProcess().SessionId;
        return new LicenseService(
            new NamedPipeTransport(),
            SystemClock.Instance,
            new AuthContext(sid, sessionId, true, EncryptedStrings.Lookup(9657), string.Empty));
    }

    /// <summary>
    /// Sends one request in an envelope bound to the broker's challenge and returns the broker's
    /// receipt. A request the envelope refuses, a broker that cannot be reached or answers late,
    /// and a reply that is malformed or belongs to another request become a receipt of their own
    /// for this request.
    /// </summary>
    public async Task<ClientResponse> SendRequestAsync(ClientRequest request, string? targetPath, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(request);
        // The linked source lets either the caller's token or the timeout stop the exchange. It is
        // disposed when the method returns.
        using var limit = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        limit.CancelAfter(timeout);
        try
        {
            byte[] reply = await transport.ComputeHashAsync(
                challenge => Inventory.LengthPrefixedText.EncodeValue(BuildEnvelope(request, targetPath!, challenge)),
                limit.Token).ConfigureAwait(false);
            ClientResponse response = Inventory.LengthPrefixedText.DecodeEntry(reply);
            // Both RequestId and IdempotencyKey must match. A reply for any other request becomes
            // a ProtocolError receipt instead.
            return response.RequestId == request.RequestId && response.IdempotencyKey == request.IdempotencyKey
                ? response
                : BuildResponse(request, ResponsePayload.ProtocolError, "The broker answered another request.");
        }
        catch (ArgumentException exception)
        {
            // An ArgumentException raised anywhere in the exchange becomes InvalidRequest,
            // carrying the exception's message.
            return BuildResponse(request, ResponsePayload.InvalidRequest, exception.Message);
        }
        catch (OperationCanceledException) when (!cancellationToken.IsCancellationRequested)
        {
            // This handler catches only the linked timeout. If the caller's own token was
            // cancelled, the filter fails and the exception propagates.
            return BuildResponse(request, ResponsePayload.ProtocolError, "The broker did not answer in time.");
        }
        catch (Exception exception) when (exception is IOException or InvalidDataException or UnauthorizedAccessException or TimeoutException or PlatformNotSupportedException)
        {
            // Transport and format failures become ProtocolError. Exception types not listed here
            // are not caught.
            return BuildResponse(request, ResponsePayload.ProtocolError, exception.Message);
        }
    }

    private ClientEnvelope BuildEnvelope(ClientRequest request, string action, string challenge)
    {
        // 24 random bytes give a 48-character hex nonce. The same nonce also appears in the
        // next-but-one field after a fixed prefix.
        string nonce = Convert.ToHexString(RandomNumberGenerator.GetBytes(24));
        return new ClientEnvelope(
            1,
            Inventory.ReleaseInfo.Default.Product,
            Inventory.ReleaseInfo.Default.Version,
            Inventory.ReleaseInfo.Default.ReleaseChannel,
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

    private ClientResponse BuildResponse(ClientRequest request, ResponsePayload payload, string status)
    {
        // The fallback receipt echoes the request's ids, so callers can match it like a broker
        // reply. Its last field is null.
        return new ClientResponse(1, request.RequestId, request.IdempotencyKey, payload, clock.CapturedAt, status, null);
    }
}
