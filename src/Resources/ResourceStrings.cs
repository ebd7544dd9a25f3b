/*
 * Resolves integer ids to strings that are stored encrypted in an embedded archive resource.
 * GetString first checks a per-id cache. On first need it loads and parses the whole archive into
 * EncryptedEntry records, then decrypts the requested entry with AES-GCM and caches the text. All
 * of this runs under one lock, so the archive is parsed once and each id is decrypted at most once
 * after a success. Archive format errors raise InvalidDataException, whose message is itself
 * decrypted by error code from a built-in table, with a readable fallback if that decryption
 * fails.
 */
using System.Buffers.Binary;
using System.Globalization;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;

namespace Resources;

internal static class ResourceStrings
{
    /// <summary>
    /// Upper bound on the entry count read from the archive; larger or negative counts are rejected
    /// with code 3.
    /// </summary>
    private const int ArchiveMaxKeys =
        1_000_000;

    /// <summary>
    /// Nonce length that every archive entry must declare; LoadProtectedStrings checks entries
    /// against this value, not ArchiveNonceLength.
    /// </summary>
    private const int ArchiveMetadataLength =
        12;

    /// <summary>
    /// Per-entry ciphertext ceiling of 16,777,216 bytes, checked before reading so an oversized
    /// length is rejected before any buffer is allocated.
    /// </summary>
    private const int ArchiveMaxCiphertextLength =
        16 * 1024 * 1024;

    /// <summary>
    /// Length the assembled archive key must have before AesGcm is created; a mismatch raises code
    /// 9.
    /// </summary>
    private const int ArchiveKeyLength =
        32;

    /// <summary>
    /// Size of the derived message key, equal to the 32-byte HMAC-SHA256 output, so the copy fills
    /// it exactly.
    /// </summary>
    private const int ArchiveIntegrityKeyLength =
        32;

    /// <summary>
    /// Nonce length inside the packed error-message blobs, whose layout is nonce, then tag, then
    /// ciphertext.
    /// </summary>
    private const int ArchiveNonceLength =
        12;

    /// <summary>
    /// Tag length used for archive entries and error messages alike; both AesGcm instances are
    /// constructed with it.
    /// </summary>
    private const int ArchiveTagLength =
        16;
    /// <summary>
    /// Guards both dictionaries; GetString holds it across the cache lookup, the archive load and
    /// the decryption.
    /// </summary>
    private static readonly object ProtectedStringsSyncRoot =
        new();

    /// <summary>
    /// Throws on invalid byte sequences instead of substituting replacement characters, so corrupt
    /// plaintext surfaces as an exception.
    /// </summary>
    private static readonly UTF8Encoding StrictUtf8 =
        new(
            encoderShouldEmitUTF8Identifier: false,
            throwOnInvalidBytes: true);

    /// <summary>
    /// Parsed archive entries keyed by string id; stays null until the first cache miss that finds
    /// the resource.
    /// </summary>
    private static Dictionary<int, EncryptedEntry>?
        s_protectedStrings;

    /// <summary>
    /// Decrypted strings keyed by id; entries are only ever added.
    /// </summary>
    private static Dictionary<int, string>? s_resolvedStrings;

    /// <summary>
    /// The cache is checked first, so a resolved id never touches the archive again. An id absent
    /// from a loaded archive throws code 7 with the id appended. A failed decryption propagates and
    /// caches nothing, so a later call for that id tries again.
    /// </summary>
    internal static string GetString(int index)
    {
        lock (ProtectedStringsSyncRoot)
        {
            s_resolvedStrings ??= new();

            if (s_resolvedStrings.TryGetValue(
                    index,
                    out var cachedValue))
            {
                return cachedValue;
            }

            // Without the archive resource every id stands for itself as a token such as "#455".
            if (s_protectedStrings is null &&
                Assembly.GetExecutingAssembly().GetManifestResourceInfo(
                    ProtectedStringsResourceName()) is null)
            {
                // These tokens are not cached, so each call for such an id repeats the resource
                // check.
                return "#" + index.ToString(CultureInfo.InvariantCulture);
            }

            // Parses the archive on the first miss only; later misses reuse the same dictionary.
            s_protectedStrings ??= LoadProtectedStrings();

            if (!s_protectedStrings.TryGetValue(
                    index,
                    out var entry))
            {
                throw EncryptedStringException(7, index);
            }

            var decryptedString =
                DecryptString(entry);

            // Add is safe to use here because the id was absent from the cache and the lock has
            // been held since that check.
            s_resolvedStrings.Add(
                index,
                decryptedString);

            return decryptedString;
        }
    }

    /// <summary>
    /// Reads the archive sequentially. It starts with a 16-byte header and an Int32 entry count.
    /// Each entry then has four little-endian Int32 fields (id, nonce length, ciphertext length,
    /// tag length), followed by the nonce, ciphertext and tag bytes. Any mismatch or short read
    /// throws, so a dictionary is returned only for a fully valid stream.
    /// </summary>
    private static Dictionary<int, EncryptedEntry>
        LoadProtectedStrings()
    {
        // A missing resource stream becomes error code 1.
        using var resourceStream =
            Assembly.GetExecutingAssembly()
                .GetManifestResourceStream(
                    ProtectedStringsResourceName())
            ?? throw EncryptedStringException(1);

        var expectedHeader = ArchiveExpectedHeader();

        // A header mismatch throws code 2 before any count or length from the stream is trusted.
        if (!ReadStreamExact(
                resourceStream,
                expectedHeader.Length)
            .AsSpan()
            .SequenceEqual(expectedHeader))
        {
            throw EncryptedStringException(2);
        }

        var entryCount =
            ReadInt32(resourceStream);

        // A count of zero is accepted and yields an empty dictionary, after which every lookup
        // throws code 7.
        if (entryCount < 0 ||
            entryCount > ArchiveMaxKeys)
        {
            throw EncryptedStringException(3);
        }

        var entries = new Dictionary<
            int,
            EncryptedEntry>();

        for (var entryIndex = 0;
            entryIndex < entryCount;
            entryIndex++)
        {
            var stringIndex =
                ReadInt32(resourceStream);

            var nonceLength =
                ReadInt32(resourceStream);

            var ciphertextLength =
                ReadInt32(resourceStream);

            var tagLength =
                ReadInt32(resourceStream);

            // Validates all length fields before reading any bytes; for example, a ciphertext
            // length of 20,000,000 fails here with code 4 instead of being allocated.
            if (stringIndex < 0 ||
                nonceLength != ArchiveMetadataLength ||
                tagLength != ArchiveTagLength ||
                ciphertextLength < 0 ||
                ciphertextLength > ArchiveMaxCiphertextLength)
            {
                throw EncryptedStringException(4);
            }

            var nonce =
                ReadStreamExact(
                    resourceStream,
                    nonceLength);

            var cipherBytes =
                ReadStreamExact(
                    resourceStream,
                    ciphertextLength);

            var tag =
                ReadStreamExact(
                    resourceStream,
                    tagLength);

            // A duplicate id throws code 5 instead of letting one entry replace another.
            if (!entries.TryAdd(
                    stringIndex,
                    new(
                        stringIndex,
                        nonce,
                        cipherBytes,
                        tag)))
            {
                throw EncryptedStringException(5);
            }
        }

        // Trailing bytes after the last entry throw code 6, so the declared count must account for
        // the whole stream.
        if (resourceStream.ReadByte() != -1)
        {
            throw EncryptedStringException(6);
        }

        return entries;
    }

    /// <summary>
    /// Decrypts one entry with a freshly assembled archive key, binding the entry id as associated
    /// data so a blob stored under a different id fails authentication. The key, the plaintext
    /// buffer and the associated data are zeroed in finally on every path, after the string has
    /// been created.
    /// </summary>
    private static string
        DecryptString(EncryptedEntry entry)
    {
        var archiveKey = ArchiveKey();
        // GCM adds no padding, so the plaintext is exactly as long as the ciphertext.
        var stringPlaintext =
            new byte[entry.Ciphertext.Length];
        var associatedData = new byte[4];

        // Id 205, for example, becomes the bytes CD 00 00 00.
        BinaryPrimitives.WriteInt32LittleEndian(
            associatedData,
            entry.Id);

        try
        {
            if (archiveKey.Length !=
                ArchiveKeyLength)
            {
                throw EncryptedStringException(9);
            }

            using var aesGcm =
                new AesGcm(
                    archiveKey,
                    ArchiveTagLength);

            try
            {
                aesGcm.Decrypt(
                    entry.Nonce,
                    entry.Ciphertext,
                    entry.Tag,
                    stringPlaintext,
                    associatedData);
            }
            catch (CryptographicException exception)
            {
                // Rewraps an authentication failure as code 10, keeping the original as the inner
                // exception.
                throw EncryptedStringException(
                    10,
                    exception);
            }

            // Invalid UTF-8 throws from StrictUtf8 and is not caught here; the finally still
            // zeroes the buffers first.
            return StrictUtf8.GetString(
                stringPlaintext);
        }
        finally
        {
            CryptographicOperations.ZeroMemory(
                archiveKey);

            CryptographicOperations.ZeroMemory(
                stringPlaintext);

            CryptographicOperations.ZeroMemory(
                associatedData);
        }
    }

    /// <summary>
    /// Reads exactly four bytes as little-endian; for example, 05 00 00 00 gives 5.
    /// </summary>
    private static int ReadInt32(Stream resourceStream)
    {
        return BinaryPrimitives.ReadInt32LittleEndian(
            ReadStreamExact(resourceStream, 4));
    }

    /// <summary>
    /// Loops because Stream.Read may return fewer bytes than requested. A zero return means the
    /// stream ended early and throws code 8. A byteCount of zero returns an empty array without
    /// reading.
    /// </summary>
    private static byte[] ReadStreamExact(
        Stream resourceStream,
        int byteCount)
    {
        var bytes = new byte[byteCount];
        var readCount = 0;

        while (readCount < bytes.Length)
        {
            var currentReadCount =
                resourceStream.Read(
                    bytes,
                    readCount,
                    bytes.Length - readCount);

            if (currentReadCount == 0)
            {
                throw EncryptedStringException(8);
            }

            readCount += currentReadCount;
        }

        return bytes;
    }

    /// <summary>
    /// These three overloads build InvalidDataException from a coded message: this one uses the
    /// message alone, the next appends the string id after a space, and the last preserves an inner
    /// exception.
    /// </summary>
    private static InvalidDataException
        EncryptedStringException(int code)
    {
        return new(
            EncryptedStringExceptionMessage(code));
    }

    private static InvalidDataException
        EncryptedStringException(int code, int index)
    {
        return new(EncryptedStringExceptionMessage(code) + " " +
            index.ToString(CultureInfo.InvariantCulture));
    }

    private static InvalidDataException
        EncryptedStringException(
            int code,
            Exception exception)
    {
        return new(
            EncryptedStringExceptionMessage(code),
            exception);
    }

    /// <summary>
    /// Derives a message key as HMAC-SHA256 of the operation key under the archive key. It then
    /// decrypts the blob for the given code, with the code as little-endian associated data. Any
    /// exception is caught: unknown codes, blobs shorter than 28 bytes and failed decryption all
    /// return the fallback text instead.
    /// </summary>
    private static string EncryptedStringExceptionMessage(int code)
    {
        // Starts every buffer as an empty array so the finally can zero all of them even when an
        // earlier step throws.
        byte[] archiveKey = Array.Empty<byte>(), operationKey = Array.Empty<byte>();
        byte[] messageKey = Array.Empty<byte>(), associatedData = Array.Empty<byte>();
        byte[] encryptedMessage = Array.Empty<byte>(), messagePlaintext = Array.Empty<byte>();
        try
        {
            archiveKey = ArchiveKey();
            operationKey = ArchiveOperationKey();
            messageKey = new byte[ArchiveIntegrityKeyLength];
            associatedData = new byte[4];
            encryptedMessage = ArchiveCode(code);

            // Rejects blobs too short to hold a 12-byte nonce plus a 16-byte tag; unknown codes
            // arrive here as empty arrays.
            if (encryptedMessage.Length < ArchiveNonceLength + ArchiveTagLength)
            {
                return ArchiveFallback(code);
            }

            new HMACSHA256(archiveKey).ComputeHash(operationKey).CopyTo(messageKey, 0);

            BinaryPrimitives.WriteInt32LittleEndian(
                associatedData,
                code);

            // A 70-byte blob, for example, gives a plaintext buffer of 70 - 12 - 16 = 42 bytes.
            messagePlaintext = new byte[encryptedMessage.Length - ArchiveNonceLength - ArchiveTagLength];

            using var aesGcm =
                new AesGcm(
                    messageKey,
                    ArchiveTagLength);

            // Slices one buffer three ways: the nonce comes first, the tag follows it, and the
            // ciphertext runs from byte 28 to the end.
            aesGcm.Decrypt(
                encryptedMessage.AsSpan(0, ArchiveNonceLength),
                encryptedMessage.AsSpan(ArchiveNonceLength + ArchiveTagLength),
                encryptedMessage.AsSpan(ArchiveNonceLength, ArchiveTagLength),
                messagePlaintext,
                associatedData);

            return StrictUtf8.GetString(
                messagePlaintext);
        }
        catch
        {
            return ArchiveFallback(code);
        }
        finally
        {
            CryptographicOperations.ZeroMemory(archiveKey);
            CryptographicOperations.ZeroMemory(operationKey);
            CryptographicOperations.ZeroMemory(messageKey);
            CryptographicOperations.ZeroMemory(associatedData);
            CryptographicOperations.ZeroMemory(messagePlaintext);
        }
    }

    /// <summary>
    /// Produces "E" followed by the invariant-culture code; for example, code 10 gives "E10".
    /// </summary>
    private static string ArchiveFallback(int code)
    {
        return new string('E', 1) +
            code.ToString(
                System.Globalization.CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Returns a fresh array on each call, so zeroing one copy in EncryptedStringExceptionMessage
    /// leaves later calls unaffected.
    /// </summary>
    private static byte[] ArchiveOperationKey()
    {
        return new byte[]
        {
            0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
            0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00
        };
    }

    /// <summary>
    /// Builds a new 32-byte array on every call; callers zero their own copy, so nothing shared is
    /// cleared.
    /// </summary>
    private static byte[] ArchiveKey()
    {
        var key = new byte[ArchiveKeyLength];
        ArchiveKeyPartOne(key);
        ArchiveKeyPartTwo(key);
        ArchiveKeyPartThree(key);
        ArchiveKeyPartFour(key);
        return key;
    }

    /// <summary>
    /// Returns the bytes that the first 16 bytes of the resource must match exactly.
    /// </summary>
    private static byte[] ArchiveExpectedHeader()
    {
        return new byte[]
        {
            0xAF, 0xCA, 0xCD, 0xF6, 0xEC, 0x57, 0x3B, 0x8E,
            0x91, 0xFF, 0x5C, 0x30, 0x40, 0x0A, 0x64, 0x0D
        };
    }

    /// <summary>
    /// Supplies one name for both the existence check in GetString and the stream opened in
    /// LoadProtectedStrings, so the two cannot disagree.
    /// </summary>
    private static string ProtectedStringsResourceName()
    {
        return new string(new char[] { 's' });
    }

    /// <summary>
    /// Maps codes 1 through 11 to their packed message blobs and rebuilds the table on each call.
    /// Any other code returns an empty array, which the caller turns into the fallback text.
    /// </summary>
    private static byte[] ArchiveCode(int value)
    {
        var archiveTable = new Dictionary<int, byte[]>(
            EqualityComparer<int>.Default)
        {
            [1] = ArchiveMessageOne(),
            [2] = ArchiveMessageTwo(),
            [3] = ArchiveMessageThree(),
            [4] = ArchiveMessageFour(),
            [5] = ArchiveMessageFive(),
            [6] = ArchiveMessageSix(),
            [7] = ArchiveMessageSeven(),
            [8] = ArchiveMessageEight(),
            [9] = ArchiveMessageNine(),
            [10] = ArchiveMessageTen(),
            [11] = ArchiveMessageEleven(),
        };

        return archiveTable.TryGetValue(value, out var codeBytes)
            ? codeBytes
            : Array.Empty<byte>();
    }

    /// <summary>
    /// Each message method returns a new array holding one packed nonce, tag and ciphertext blob
    /// for its code.
    /// </summary>
    private static byte[] ArchiveMessageOne()
    {
        return new byte[]
        {
            0x90, 0xF8, 0x09, 0x9B, 0xE3, 0xAD, 0x4E, 0x8F,
            0xA9, 0x0C, 0x2C, 0xF0, 0xD4, 0xA0, 0x7A, 0xEC,
            0xFB, 0x00, 0x44, 0x67, 0x46, 0x0F, 0x86, 0xAE,
            0xB7, 0xE4, 0xA4, 0xE4, 0xF5, 0xE4, 0x6B, 0xF7,
            0xF1, 0xE6, 0x7D, 0xAA, 0xCC, 0x7F, 0x0D, 0x93,
            0xE6, 0xA7, 0x4C, 0x36, 0x09, 0x2C, 0x5F, 0x6D,
            0x31, 0x80, 0x6F, 0xDD, 0x8E, 0x50, 0xC6, 0x38,
            0xC1, 0x8F, 0xE7, 0x85, 0x27, 0xB8, 0x1A, 0xAE,
            0x61, 0x52, 0xBC, 0x53, 0x43, 0xBC
        };
    }

    private static byte[] ArchiveMessageTwo()
    {
        return new byte[]
        {
            0xD4, 0x4F, 0x96, 0xAC, 0x01, 0x63, 0x9A, 0x48,
            0xDC, 0xFD, 0x19, 0x9E, 0x52, 0xD6, 0x30, 0x63,
            0x4C, 0x48, 0xD2, 0xCA, 0xA7, 0xED, 0xAD, 0x21,
            0x96, 0xDD, 0x03, 0x2B, 0x32, 0x90, 0xC2, 0x88,
            0xAF, 0x38, 0xCE, 0xFE, 0x2D, 0x83, 0x30, 0x88,
            0xCB, 0x8D, 0xCD, 0x68, 0x24, 0x67, 0x6F, 0x61,
            0xC0, 0x80, 0x11, 0x73, 0x36, 0x20, 0x19, 0x5E,
            0x6B, 0x6F, 0x55, 0xBB, 0x2D, 0xCA, 0xC3, 0xFA,
            0x49, 0xC3, 0xB3, 0xDD, 0x1D, 0x5F, 0x68, 0x69,
            0x9C, 0x2F, 0x2E, 0x35, 0xF3
        };
    }

    private static byte[] ArchiveMessageThree()
    {
        return new byte[]
        {
            0xDD, 0xEF, 0x5F, 0x48, 0x8D, 0xAC, 0xC3, 0x1C,
            0x87, 0x33, 0x67, 0x8C, 0x73, 0xB2, 0x65, 0xBD,
            0xD8, 0xD0, 0x37, 0x9F, 0xC4, 0xA5, 0xBE, 0x9C,
            0x2A, 0x94, 0xB4, 0x62, 0x44, 0xC1, 0x01, 0x17,
            0x76, 0xCF, 0xFB, 0x24, 0xDD, 0x74, 0x01, 0xB5,
            0xCD, 0x10, 0x4C, 0x8C, 0x75, 0x54, 0x6C, 0x82,
            0xA3, 0x38, 0x9E, 0xDC, 0x86, 0x5E, 0x63, 0x40,
            0x0C, 0xEB, 0x26, 0xF2, 0x1A, 0x69, 0xC7, 0x48,
            0xB7, 0xE8, 0xB8, 0x04, 0x6A, 0x50, 0x0C, 0xC3,
            0x7A, 0x50, 0xB1, 0xF7, 0xD4, 0x75, 0xE1, 0xA1,
            0xC5, 0x3F
        };
    }

    private static byte[] ArchiveMessageFour()
    {
        return new byte[]
        {
            0x4E, 0x46, 0xB9, 0xA7, 0x98, 0x03, 0x8D, 0xD3,
            0xED, 0x18, 0x2D, 0x54, 0x77, 0x5A, 0xB5, 0x19,
            0x36, 0x5D, 0x4B, 0x45, 0xEC, 0xAA, 0x05, 0xF2,
            0x6D, 0x08, 0xE8, 0xEE, 0x39, 0xE7, 0x87, 0x30,
            0xAB, 0x0F, 0x88, 0x84, 0x64, 0xA7, 0x0E, 0x63,
            0x62, 0xAF, 0x46, 0x93, 0xE3, 0xC4, 0x12, 0xA0,
            0x98, 0x49, 0x2E, 0xF0, 0x92, 0x1E, 0x89, 0x95,
            0x85, 0x62, 0x45, 0x26, 0xDA, 0x15, 0x4A, 0xB8,
            0x8E, 0xFE, 0x25, 0xE0, 0x63, 0x76, 0x78, 0x02,
            0xA2, 0x30, 0x4E, 0xF5
        };
    }

    private static byte[] ArchiveMessageFive()
    {
        return new byte[]
        {
            0x8C, 0x53, 0x0A, 0x45, 0xB9, 0xD2, 0x0A, 0x29,
            0x1C, 0x54, 0x27, 0x28, 0x27, 0xFF, 0x51, 0x3B,
            0x48, 0xE5, 0x3E, 0x4A, 0x2E, 0x17, 0xE8, 0x2A,
            0xDD, 0x55, 0x01, 0x5E, 0x63, 0xDF, 0xB8, 0x69,
            0xC0, 0x63, 0x23, 0x8D, 0xEE, 0xAA, 0x6B, 0xE9,
            0x69, 0x5F, 0x57, 0xD9, 0xA9, 0xCB, 0x88, 0xC7,
            0xF9, 0x71, 0x14, 0x9D, 0x45, 0x18, 0xC3, 0x41,
            0x62, 0x2B, 0xB3, 0xE7, 0x1C, 0x46, 0x15, 0x0D,
            0x27, 0x45, 0xAB, 0x83, 0x33, 0x29, 0x46, 0xCD,
            0xDB, 0x53, 0x3E, 0xFE, 0x66, 0xFB, 0xAD, 0x2D,
            0x61, 0x80, 0xF3, 0x1A, 0x3A, 0x12, 0xCB, 0xD0,
            0x48, 0x99, 0x91, 0x40, 0xC2, 0xE9, 0xBD, 0xCE,
            0x9B, 0xA8
        };
    }

    private static byte[] ArchiveMessageSix()
    {
        return new byte[]
        {
            0x1C, 0x5E, 0x89, 0x83, 0x7B, 0xD8, 0x22, 0xB8,
            0xA2, 0x07, 0x3E, 0x98, 0x4F, 0xCA, 0x90, 0x3E,
            0x1F, 0x5C, 0x22, 0x29, 0x50, 0x6C, 0x19, 0x9E,
            0xCA, 0x7F, 0x06, 0xCA, 0x8F, 0x1F, 0xAD, 0x52,
            0x2B, 0x56, 0x69, 0xE6, 0x51, 0x4C, 0x2B, 0x7B,
            0x19, 0x50, 0x0D, 0xB8, 0x88, 0x8F, 0x54, 0x84,
            0x41, 0xA0, 0x97, 0xFD, 0x33, 0x99, 0x0A, 0x54,
            0xB9, 0xCA, 0xC9, 0xE3, 0xC2, 0xDC, 0xDE, 0x09,
            0x91, 0x67, 0xEE, 0x6F, 0x23, 0x96, 0xAA, 0x7F,
            0x75, 0x08, 0xF4, 0xF1, 0x4D, 0xA0, 0x0C, 0x12,
            0xBB, 0x7C
        };
    }

    private static byte[] ArchiveMessageSeven()
    {
        return new byte[]
        {
            0x36, 0xEF, 0x6E, 0xF6, 0x52, 0xF0, 0xE1, 0x69,
            0xCA, 0x30, 0x96, 0xBA, 0x89, 0x40, 0xE8, 0x0E,
            0x5F, 0xDC, 0x05, 0xCA, 0x1E, 0x5C, 0xFB, 0x52,
            0xB4, 0x14, 0xBE, 0xBF, 0x84, 0x74, 0x96, 0x8F,
            0xF2, 0x75, 0x46, 0xB1, 0x45, 0x05, 0x06, 0x94,
            0xA2, 0x9F, 0xA1, 0x87, 0x9E, 0x48, 0xA6, 0xA4,
            0x78, 0xED, 0xA8, 0xC1, 0x98, 0x77, 0x66, 0x17,
            0xC6, 0x78, 0x40, 0x9E, 0x16, 0x84, 0xC6, 0x65,
            0x1A, 0xF6, 0xE8, 0x0D, 0xAA, 0x01, 0xD9, 0x1D,
            0x33, 0x20, 0x0E, 0x87, 0x10, 0x62, 0xD1, 0x3F,
            0xEA, 0x09, 0x32, 0x54, 0xE8, 0x5C, 0xA9, 0x5F,
            0xE1, 0xC0
        };
    }

    private static byte[] ArchiveMessageEight()
    {
        return new byte[]
        {
            0x39, 0x4F, 0x06, 0x1F, 0x9D, 0xC4, 0x51, 0x65,
            0xB9, 0x9B, 0x22, 0xBB, 0x84, 0x6E, 0x63, 0xE3,
            0xC1, 0x8F, 0x61, 0xD0, 0xD0, 0x8A, 0x3B, 0x1D,
            0xFA, 0x8F, 0xB3, 0x9E, 0xEB, 0xAF, 0xEC, 0x22,
            0x5C, 0x6B, 0x1D, 0x38, 0x2C, 0x9B, 0xA2, 0x9A,
            0xEB, 0xF8, 0x51, 0xA4, 0xE6, 0x2E, 0x73, 0xB2,
            0x2D, 0x27, 0xAE, 0xB6, 0x5E, 0x7F, 0xD1, 0x0E,
            0x43, 0x08, 0xC2, 0xB0, 0x18, 0x98, 0x1F, 0x54,
            0x4E, 0x13, 0x8D, 0x00, 0x27, 0x80, 0x28, 0x0A,
            0x50, 0x49, 0xE5, 0x07, 0xD4, 0xCE, 0x7D
        };
    }

    private static byte[] ArchiveMessageNine()
    {
        return new byte[]
        {
            0xE6, 0x65, 0x42, 0xF5, 0x6E, 0xB4, 0x46, 0x6C,
            0x9D, 0xFF, 0x75, 0x51, 0xC4, 0x45, 0x1D, 0xF6,
            0x3B, 0x89, 0x15, 0x68, 0x76, 0x6D, 0x01, 0x79,
            0x5F, 0xB2, 0x03, 0x01, 0xDD, 0x4E, 0x3F, 0xB3,
            0x3F, 0x89, 0x18, 0x6E, 0x4E, 0x9B, 0x6C, 0xBE,
            0x2A, 0x94, 0xDB, 0x56, 0x29, 0xB4, 0x18, 0x27,
            0x6A, 0x4E, 0x1C, 0x33, 0xDC, 0xBF, 0xAD, 0xC0,
            0x5B, 0x8F, 0x0F, 0x42, 0x91, 0x02, 0xE5, 0xA1,
            0xEF, 0xD6, 0x07, 0xF9, 0x45, 0x07, 0xAB, 0x17,
            0x52, 0xAF
        };
    }

    private static byte[] ArchiveMessageTen()
    {
        return new byte[]
        {
            0xAE, 0xE5, 0x9B, 0xB2, 0x15, 0xA7, 0x29, 0x87,
            0xEE, 0x84, 0xAD, 0x56, 0x41, 0x78, 0xC1, 0x91,
            0xDD, 0x45, 0x69, 0x7F, 0x4C, 0x19, 0xAE, 0x91,
            0x97, 0x38, 0x69, 0x08, 0x49, 0xB6, 0xBD, 0xA4,
            0x86, 0x79, 0x26, 0xD1, 0x96, 0x05, 0x71, 0x8E,
            0x47, 0x1F, 0x07, 0x7E, 0x8D, 0xF4, 0x4C, 0x55,
            0x88, 0xB8, 0x1A, 0x2A, 0x00, 0x2A, 0x72, 0x79,
            0x47, 0x87, 0x1A, 0x84, 0xCF, 0x0D, 0xE7, 0x01,
            0x62, 0xCD, 0x29, 0xBD, 0x1C, 0x73, 0xDD, 0x8A,
            0x9D, 0xD1, 0x44, 0xBE, 0xB9, 0x1B, 0x67, 0xE0,
            0x86, 0x10, 0x3A, 0x39, 0xF9, 0xD7, 0xA8
        };
    }

    private static byte[] ArchiveMessageEleven()
    {
        return new byte[]
        {
            0xF8, 0xFB, 0xE5, 0x4E, 0x7C, 0x6D, 0xF5, 0x67,
            0xBE, 0x05, 0xE1, 0x4E, 0xAC, 0x65, 0x33, 0x3D,
            0x36, 0xBB, 0xE0, 0xB4, 0x5A, 0x57, 0xF3, 0x0F,
            0xC5, 0xC1, 0x78, 0xB0, 0x8A, 0x37, 0xC3, 0xC9,
            0x24, 0x28, 0x94, 0x06, 0x7A, 0xE6, 0x83, 0x63,
            0x83, 0x5D, 0x0A, 0xB5, 0x31, 0x5E, 0x23, 0x0E,
            0x5A, 0x73, 0x5B, 0xC6, 0xEF, 0x30, 0xD7, 0xCA,
            0xDF, 0x8C, 0x02, 0x6B, 0x7C, 0x97, 0x38, 0x5B,
            0x77, 0xDF, 0x5B, 0xBA, 0x05, 0x6E, 0x87, 0x58,
            0xA2, 0x91, 0x5F, 0x06, 0xE9, 0xC6, 0xE3
        };
    }

    /// <summary>
    /// The four part methods each fill one eight-byte range (0-7, 8-15, 16-23, 24-31), so together
    /// they cover the whole key.
    /// </summary>
    private static void ArchiveKeyPartOne(byte[] key)
    {
        key[0] = 0x00;
        key[1] = 0x00;
        key[2] = 0x00;
        key[3] = 0x00;
        key[4] = 0x00;
        key[5] = 0x00;
        key[6] = 0x00;
        key[7] = 0x00;
    }

    private static void ArchiveKeyPartTwo(byte[] key)
    {
        key[8] = 0x00;
        key[9] = 0x00;
        key[10] = 0x00;
        key[11] = 0x00;
        key[12] = 0x00;
        key[13] = 0x00;
        key[14] = 0x00;
        key[15] = 0x00;
    }

    private static void ArchiveKeyPartThree(byte[] key)
    {
        key[16] = 0x00;
        key[17] = 0x00;
        key[18] = 0x00;
        key[19] = 0x00;
        key[20] = 0x00;
        key[21] = 0x00;
        key[22] = 0x00;
        key[23] = 0x00;
    }

    private static void ArchiveKeyPartFour(byte[] key)
    {
        key[24] = 0x00;
        key[25] = 0x00;
        key[26] = 0x00;
        key[27] = 0x00;
        key[28] = 0x00;
        key[29] = 0x00;
        key[30] = 0x00;
        key[31] = 0x00;
    }

    /// <summary>
    /// Holds one parsed archive entry; Id is kept so DecryptString can bind it as associated data.
    /// </summary>
    private sealed class EncryptedEntry
    {
        internal EncryptedEntry(
            int id,
            byte[] nonce,
            byte[] ciphertext,
            byte[] tag)
        {
            Id = id;
            Nonce = nonce;
            Ciphertext = ciphertext;
            Tag = tag;
        }

        internal int Id
        {
            get;
        }

        internal byte[] Nonce
        {
            get;
        }

        internal byte[] Ciphertext
        {
            get;
        }

        internal byte[] Tag
        {
            get;
        }
    }
}
