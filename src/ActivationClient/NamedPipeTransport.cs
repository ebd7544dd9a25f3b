/*
 * Performs one exchange over a named pipe: connect, read the server's challenge, write the bytes
 * that the caller's transform builds from it, then read a length-prefixed reply. The returned
 * array keeps the 4-byte header in front of the body, so the caller decodes the whole frame.
 */
using System;
using System.Buffers.Binary;
using System.IO;
using System.IO.Pipes;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using App.Resources;
using App.Serialization;

namespace ActivationClient;

internal sealed class NamedPipeTransport : IContentHasher
{
    public NamedPipeTransport()
    {
    }

    public async Task<byte[]> ComputeHashAsync(Func<string, byte[]> transform, CancellationToken cancellationToken)
    {
        // Identification level lets the server learn the client's identity but not act as that
        // identity.
        using var pipe = new NamedPipeClientStream(
            EncryptedStrings.Lookup(288),
            EncryptedStrings.Lookup(10226),
            PipeDirection.InOut,
            PipeOptions.Asynchronous,
            TokenImpersonationLevel.Identification);
        await pipe.ConnectAsync(cancellationToken).ConfigureAwait(false);

        string challenge = await Inventory.LengthPrefixedText.ReadTextAsync(pipe, cancellationToken).ConfigureAwait(false);
        byte[] request = transform(challenge);
        await pipe.WriteAsync(request, cancellationToken).ConfigureAwait(false);
        await pipe.FlushAsync(cancellationToken).ConfigureAwait(false);

        using var buffer = new MemoryStream();
        byte[] header = new byte[4];
        await pipe.ReadExactlyAsync(header, cancellationToken).ConfigureAwait(false);
        int length = BinaryPrimitives.ReadInt32LittleEndian(header);
        // The reply length must be from 1 to 65536 bytes. For example, a header value of 0 or
        // 70000 throws before the body buffer is allocated.
        if (length < 1 || length > 65536)
        {
            throw new InvalidDataException(EncryptedStrings.Lookup(10227));
        }

        byte[] body = new byte[length];
        await pipe.ReadExactlyAsync(body, cancellationToken).ConfigureAwait(false);
        buffer.Write(header);
        buffer.Write(body);
        return buffer.ToArray();
    }
}
