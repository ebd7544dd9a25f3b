/*
 * Frames text as a four-byte little-endian signed length followed by that many UTF-8 bytes, capped
 * at 64 KiB, either over streams or in byte arrays. The typed methods turn SessionTicket and
 * CommandReceipt values into strings through JsonUtil and pass them to the shared text path, while
 * the plain text methods skip that step. Writing builds the whole frame in SerializeUtf8, then
 * does a single stream write and a flush. Reading takes exactly four prefix bytes, checks the
 * length, then takes exactly that many payload bytes and decodes them strictly. Bad lengths, short
 * streams and invalid UTF-8 all surface as InvalidDataException.
 */
using System.Buffers;
using System.Buffers.Binary;
using System.Runtime.CompilerServices;
using System.Text;

namespace Inventory;

public static class LengthPrefixedText
{
    private const int LengthPrefixSize = sizeof(int);
    private const int MaxPayloadSize = 64 * 1024;
    /// <summary>
    /// Invalid input throws instead of being replaced with U+FFFD. Decoding throws
    /// DecoderFallbackException, which the readers rewrap, and encoding a lone surrogate throws
    /// EncoderFallbackException. GetBytes never writes a byte order mark, so each payload starts
    /// with content.
    /// </summary>
    private static readonly UTF8Encoding Utf8NoBom = new(encoderShouldEmitUTF8Identifier: false, throwOnInvalidBytes: true);

    public static Task WriteValueAsync(Stream stream, SessionTicket value, CancellationToken cancellationToken)
    {
        return WriteSizedUtf8Async(stream, JsonUtil.SerializeSmall(value), cancellationToken);
    }

    public static async Task<SessionTicket> ReadValueAsync(Stream stream, CancellationToken cancellationToken)
    {
        string json = await ReadSizedUtf8Async(stream, cancellationToken).ConfigureAwait(false);
        return JsonUtil.DeserializeSmall<SessionTicket>(json);
    }

    public static Task WriteEntryAsync(Stream stream, CommandReceipt value, CancellationToken cancellationToken)
    {
        return WriteSizedUtf8Async(stream, JsonUtil.SerializeSmall(value), cancellationToken);
    }

    public static async Task<CommandReceipt> ReadEntryAsync(Stream stream, CancellationToken cancellationToken)
    {
        string json = await ReadSizedUtf8Async(stream, cancellationToken).ConfigureAwait(false);
        return JsonUtil.DeserializeSmall<CommandReceipt>(json);
    }

    public static byte[] EncodeValue(SessionTicket value)
    {
        return SerializeUtf8(JsonUtil.SerializeSmall(value));
    }

    public static CommandReceipt DecodeEntry(byte[] data)
    {
        return JsonUtil.DeserializeSmall<CommandReceipt>(DeserializeUtf8(data));
    }

    public static Task WriteTextAsync(
        Stream stream,
        string value,
        CancellationToken cancellationToken)
    {
        return WriteSizedUtf8Async(stream, value, cancellationToken);
    }

    public static Task<string> ReadTextAsync(
        Stream stream,
        CancellationToken cancellationToken)
    {
        return ReadSizedUtf8Async(stream, cancellationToken);
    }

    private static byte[] SerializeUtf8(string value)
    {
        byte[] utf8 = Utf8NoBom.GetBytes(value);

        // The cap counts encoded bytes, not characters: 30,000 three-byte characters make 90,000
        // bytes, which exceeds 65,536 and throws.
        if (utf8.Length > MaxPayloadSize)
        {
            throw new InvalidDataException("ObjectCodec payload is too large.");
        }

        byte[] payload = new byte[LengthPrefixSize + utf8.Length];
        // For "hi" the frame is 02 00 00 00 68 69: the prefix holds the byte count with the low
        // byte first, and the body follows at offset 4.
        BinaryPrimitives.WriteInt32LittleEndian(payload, utf8.Length);
        utf8.AsSpan().CopyTo(payload.AsSpan(LengthPrefixSize));

        return payload;
    }

    private static string DeserializeUtf8(byte[] data)
    {
        if (data.Length < LengthPrefixSize)
        {
            throw new InvalidDataException("ObjectCodec payload is missing its length prefix.");
        }

        int length = BinaryPrimitives.ReadInt32LittleEndian(data);

        // Zero is accepted, so an empty string reads back as written; the exact-length check also
        // refuses trailing bytes.
        if (length < 0 || length > MaxPayloadSize || data.Length != LengthPrefixSize + length)
        {
            throw new InvalidDataException("ObjectCodec payload length is invalid.");
        }

        try
        {
            return Utf8NoBom.GetString(data, LengthPrefixSize, length);
        }
        catch (DecoderFallbackException exception)
        {
            throw new InvalidDataException(
                "ObjectCodec payload is not valid UTF-8.",
                exception);
        }
    }

    private static async Task WriteSizedUtf8Async(
        Stream stream,
        string value,
        CancellationToken cancellationToken)
    {
        byte[] payload = SerializeUtf8(value);

        // Prefix and body go out in one write call, and the flush pushes any buffered bytes on to
        // the stream's target.
        await stream.WriteAsync(payload, cancellationToken).ConfigureAwait(false);
        await stream.FlushAsync(cancellationToken).ConfigureAwait(false);
    }

    private static async Task<string> ReadSizedUtf8Async(
        Stream stream,
        CancellationToken cancellationToken)
    {
        byte[] lengthBytes = new byte[LengthPrefixSize];
        await ReadExactAsync(stream, lengthBytes, cancellationToken).ConfigureAwait(false);

        int length = BinaryPrimitives.ReadInt32LittleEndian(lengthBytes);

        // The length is checked before allocating, so a corrupt prefix cannot request a huge or
        // negative buffer. A zero length allocates an empty array, skips the read loop and returns
        // an empty string.
        if (length < 0 || length > MaxPayloadSize)
        {
            throw new InvalidDataException("ObjectCodec payload length is invalid.");
        }

        byte[] payload = new byte[length];
        await ReadExactAsync(stream, payload, cancellationToken).ConfigureAwait(false);

        try
        {
            return Utf8NoBom.GetString(payload);
        }
        catch (DecoderFallbackException exception)
        {
            throw new InvalidDataException(
                "ObjectCodec payload is not valid UTF-8.",
                exception);
        }
    }

    private static async Task ReadExactAsync(
        Stream stream,
        byte[] buffer,
        CancellationToken cancellationToken)
    {
        int offset = 0;

        while (offset < buffer.Length)
        {
            // ReadAsync may return fewer bytes than requested, so the loop resumes at offset until
            // the buffer is full. A zero result means the stream ended partway through a frame.
            int read = await stream.ReadAsync(buffer.AsMemory(offset), cancellationToken)
                .ConfigureAwait(false);

            if (read == 0)
            {
                throw new InvalidDataException("Unexpected end of ObjectCodec stream.");
            }

            offset += read;
        }
    }
}
