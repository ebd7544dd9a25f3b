// Stand-in for System.Security.Cryptography.AesGcm, which net48 lacks and Mono does not run: the
// members the vault and the string archive call, with AES-GCM itself done by BouncyCastle.
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Modes;
using Org.BouncyCastle.Crypto.Parameters;

namespace System.Security.Cryptography;

/// <summary>
/// Authenticated encryption with AES in Galois/Counter Mode; ciphertext and tag are kept apart as
/// in the .NET type.
/// </summary>
internal sealed class AesGcm : IDisposable
{
    private readonly byte[] _key;
    private readonly int _tagSizeInBytes;

    public AesGcm(byte[] key, int tagSizeInBytes)
    {
        ArgumentNullException.ThrowIfNull(key);
        if (key.Length is not (16 or 24 or 32))
            throw new CryptographicException("Specified key is not a valid size for this algorithm.");
        if (tagSizeInBytes is < 12 or > 16)
            throw new ArgumentException("Specified tag size is not valid.", nameof(tagSizeInBytes));
        _key = (byte[])key.Clone();
        _tagSizeInBytes = tagSizeInBytes;
    }

    public void Encrypt(ReadOnlySpan<byte> nonce, ReadOnlySpan<byte> plaintext, Span<byte> ciphertext, Span<byte> tag, ReadOnlySpan<byte> associatedData = default)
    {
        if (ciphertext.Length != plaintext.Length || tag.Length != _tagSizeInBytes)
            throw new ArgumentException("Buffer sizes do not match.");
        byte[] output = Run(true, nonce, plaintext.ToArray(), associatedData);
        output.AsSpan(0, plaintext.Length).CopyTo(ciphertext);
        output.AsSpan(plaintext.Length).CopyTo(tag);
    }

    /// <summary>
    /// A tag that does not verify throws CryptographicException and leaves the plaintext unwritten.
    /// </summary>
    public void Decrypt(ReadOnlySpan<byte> nonce, ReadOnlySpan<byte> ciphertext, ReadOnlySpan<byte> tag, Span<byte> plaintext, ReadOnlySpan<byte> associatedData = default)
    {
        if (ciphertext.Length != plaintext.Length || tag.Length != _tagSizeInBytes)
            throw new ArgumentException("Buffer sizes do not match.");
        byte[] input = new byte[ciphertext.Length + tag.Length];
        ciphertext.CopyTo(input);
        tag.CopyTo(input.AsSpan(ciphertext.Length));
        byte[] output;
        try
        {
            output = Run(false, nonce, input, associatedData);
        }
        catch (InvalidCipherTextException exception)
        {
            // On a tag mismatch the .NET type also clears the plaintext buffer; this stub keeps
            // whatever the buffer already held.
            throw new CryptographicException("The computed authentication tag did not match the input authentication tag.", exception);
        }
        output.CopyTo(plaintext);
    }

    /// <summary>
    /// Dispose only zeroes the stored key copy and sets no disposed flag, so later Encrypt or
    /// Decrypt calls still run here, whereas the .NET type throws ObjectDisposedException after
    /// disposal.
    /// </summary>
    public void Dispose() => CryptographicOperations.ZeroMemory(_key);

    private byte[] Run(bool encrypt, ReadOnlySpan<byte> nonce, byte[] input, ReadOnlySpan<byte> associatedData)
    {
        if (nonce.Length != 12)
            throw new ArgumentException("The specified nonce is not a valid size for this algorithm.", nameof(nonce));
        var cipher = new GcmBlockCipher(new AesEngine());
        cipher.Init(encrypt, new AeadParameters(new KeyParameter(_key), _tagSizeInBytes * 8, nonce.ToArray(), associatedData.ToArray()));
        byte[] output = new byte[cipher.GetOutputSize(input.Length)];
        int length = cipher.ProcessBytes(input, 0, input.Length, output, 0);
        cipher.DoFinal(output, length);
        return output;
    }
}
