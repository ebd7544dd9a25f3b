using App.Controls;

namespace ActivationClient;

/// <summary>
/// Identifies what built or wrapped a PE file from its own structure: a CLR header marks .NET, a
/// section named in the known-names list marks a packer, and data after the last section marks an
/// overlay. The metadata tells PE32 from PE32+ and whether a signature table is present.
/// </summary>
internal static class SignatureScanner
{
    private const int ClrDirectory = 14;
    private const int SecurityDirectory = 4;

    internal static ScanResult Scan(string path)
    {
        byte[] headers;
        try
        {
            using var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
            // Only the first 64 KiB are read, and section headers past that point are not seen. An
            // empty file gives an empty buffer and is reported as NonPe.
            headers = new byte[(int)Math.Min(stream.Length, 64 * 1024)];
            stream.ReadExactly(headers);
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            return ScanResult.Unavailable;
        }

        // The offset at 0x3C is read only when the 64-byte DOS header is present. The range check
        // keeps the "PE\0\0" signature and the 20-byte file header inside the buffer.
        int pe = headers.Length >= 0x40 ? BitConverter.ToInt32(headers, 0x3C) : -1;
        if (headers.Length < 0x40 || headers[0] != 'M' || headers[1] != 'Z' || pe <= 0 || pe > headers.Length - 24 || BitConverter.ToUInt32(headers, pe) != 0x4550)
        {
            return ScanResult.NonPe;
        }

        int sectionCount = BitConverter.ToUInt16(headers, pe + 6);
        int optionalSize = BitConverter.ToUInt16(headers, pe + 20);
        int optional = pe + 24;
        ushort magic = optional + 2 <= headers.Length ? BitConverter.ToUInt16(headers, optional) : (ushort)0;
        // Any magic other than 0x20B, including one outside the buffer, is treated as PE32. For
        // PE32 the CLR entry's size sits at optional + 96 + 14 * 8 + 4 = optional + 212.
        int directories = magic == 0x20B ? optional + 112 : optional + 96;
        // A directory entry beyond the buffer or beyond the declared optional header reads as size
        // 0, that is, absent.
        uint DirectorySize(int index) => directories + index * 8 + 8 <= Math.Min(headers.Length, optional + optionalSize) ? BitConverter.ToUInt32(headers, directories + index * 8 + 4) : 0u;

        var matches = new List<ContainerMatch>();
        if (DirectorySize(ClrDirectory) > 0)
        {
            matches.Add(new ContainerMatch(".NET", "CLR header", ContainerKind.DotNet, 90));
        }

        // Each section header is 40 bytes with a NUL-padded 8-byte name. The loop stops at the end
        // of the buffer even when the count claims more sections.
        for (int index = 0, header = optional + optionalSize; index < sectionCount && header + 40 <= headers.Length; index++, header += 40)
        {
            string name = System.Text.Encoding.ASCII.GetString(headers, header, 8).TrimEnd('\0');
            if (KnownNames.IsKnown(name))
            {
                matches.Add(new ContainerMatch(name, "Section name", ContainerKind.Packer, 80));
            }
        }

        bool hasOverlay = CertificateLocator.TryGetCertificateRange(path, out FileSegment overlay);
        if (hasOverlay)
        {
            matches.Add(new ContainerMatch("Overlay", "Trailing data", ContainerKind.Overlay, 50));
        }

        var metadata = new Metadata(magic == 0x20B ? "PE32+" : "PE32", DirectorySize(SecurityDirectory) > 0, hasOverlay);
        return ScanResult.Build(matches, metadata);
    }
}
