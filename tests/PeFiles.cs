namespace Tests;

/// <summary>
/// Writes a minimal PE32 file: headers, one section of raw data and the given overlay after it.
/// </summary>
internal static class PeFiles
{
    internal const int SectionEnd = 0x400;

    internal static string Write(byte[] overlay, byte[]? sectionData = null)
    {
        byte[] bytes = new byte[SectionEnd + overlay.Length];
        bytes[0] = (byte)'M';
        bytes[1] = (byte)'Z';
        // Offset 0x3C holds the offset of the "PE" signature, 0x80.
        BitConverter.GetBytes(0x80).CopyTo(bytes, 0x3C);
        "PE\0\0"u8.ToArray().CopyTo(bytes, 0x80);
        // Machine 0x14C, one section, a 0xE0-byte optional header, and magic 0x10B (PE32).
        BitConverter.GetBytes((ushort)0x14C).CopyTo(bytes, 0x84);
        BitConverter.GetBytes((ushort)1).CopyTo(bytes, 0x86);
        BitConverter.GetBytes((ushort)0xE0).CopyTo(bytes, 0x94);
        BitConverter.GetBytes((ushort)0x10B).CopyTo(bytes, 0x98);
        "text\0\0\0\0"u8.ToArray().CopyTo(bytes, 0x178);
        // The raw size (+16) and raw offset (+20) are both 0x200, so the section ends at 0x200 +
        // 0x200 = 0x400. Everything after that is overlay.
        BitConverter.GetBytes(0x200).CopyTo(bytes, 0x178 + 16);
        BitConverter.GetBytes(0x200).CopyTo(bytes, 0x178 + 20);
        sectionData?.CopyTo(bytes, 0x200);
        overlay.CopyTo(bytes, SectionEnd);
        string path = Path.Combine(Path.GetTempPath(), "pe-" + Guid.NewGuid().ToString("N") + ".exe");
        File.WriteAllBytes(path, bytes);
        return path;
    }
}
