namespace App.Controls;

using System;
using System.IO;

internal static class CertificateLocator
{
    private const long MaximumCertificateAlignmentPadding = 7;

    public static bool TryGetCertificateRange(string filePath, out FileSegment trailingCertificateData)
    {
        trailingCertificateData = default;
        try
        {
            using var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
            using var reader = new BinaryReader(stream);

            if (stream.Length < 256 || reader.ReadUInt16() != 0x5A4D)
            {
                trailingCertificateData = default;
                return false;
            }

            stream.Position = 0x3C;
            var peHeaderOffset = reader.ReadInt32();
            if (peHeaderOffset <= 0 || peHeaderOffset > stream.Length - 24)
            {
                trailingCertificateData = default;
                return false;
            }

            stream.Position = peHeaderOffset;
            if (reader.ReadUInt32() != 0x4550)
            {
                trailingCertificateData = default;
                return false;
            }

            reader.ReadUInt16();
            var sectionCount = reader.ReadUInt16();
            stream.Position += 12;

            var optionalHeaderSize = reader.ReadUInt16();
            stream.Position += 2;
            var optionalHeaderOffset = stream.Position;
            if (optionalHeaderSize < 96 || optionalHeaderOffset + optionalHeaderSize > stream.Length)
            {
                trailingCertificateData = default;
                return false;
            }

            var optionalHeaderMagic = reader.ReadUInt16();
            // PE32 and PE32+ optional headers place the data directories at different offsets; any
            // other magic leaves no signature table.
            var dataDirectoryOffset = optionalHeaderMagic == 0x10B
                ? optionalHeaderOffset + 96
                : optionalHeaderMagic == 0x20B
                    ? optionalHeaderOffset + 112
                    : -1L;

            var certificateTableOffset = 0L;
            var certificateTableSize = 0L;
            if (dataDirectoryOffset >= 0 && dataDirectoryOffset + 40 <= optionalHeaderOffset + optionalHeaderSize)
            {
                // The security directory is entry 4 of the data directories, each 8 bytes, giving
                // the 32-byte step; its offset is a file offset.
                stream.Position = dataDirectoryOffset + 32;
                certificateTableOffset = reader.ReadUInt32();
                certificateTableSize = reader.ReadUInt32();
            }

            stream.Position = optionalHeaderOffset + optionalHeaderSize;
            var highestSectionDataOffset = 0L;
            // Stops early if a 40-byte section header would run past the end of the file.
            for (var index = 0; index < sectionCount && stream.Position + 40 <= stream.Length; index++)
            {
                stream.Position += 16;
                var sectionSize = reader.ReadUInt32();
                var sectionDataOffset = reader.ReadUInt32();
                stream.Position += 16;

                if (sectionSize > 0 && sectionDataOffset > 0)
                {
                    // The offset plus size of a section is its raw data end; the largest such end
                    // marks where the sections stop. Sections with zero size or offset are
                    // skipped.
                    highestSectionDataOffset = Math.Max(highestSectionDataOffset, unchecked((long)sectionDataOffset + sectionSize));
                }
            }

            // Requires data to remain after the last section; otherwise nothing is appended.
            if (highestSectionDataOffset <= 0 || highestSectionDataOffset >= stream.Length)
            {
                trailingCertificateData = default;
                return false;
            }

            var certificateTableEnd = certificateTableOffset + certificateTableSize;
            var hasValidCertificateTableRange = certificateTableSize > 0 &&
                                                certificateTableOffset >= highestSectionDataOffset &&
                                                certificateTableEnd >= certificateTableOffset &&
                                                certificateTableEnd <= stream.Length;

            // Without a usable signature table, everything after the last section counts as
            // trailing data.
            if (!hasValidCertificateTableRange)
            {
                var paddedExtraOverlaySize = stream.Length - highestSectionDataOffset;
                trailingCertificateData = new FileSegment(highestSectionDataOffset, paddedExtraOverlaySize);
                return trailingCertificateData.Size > 0;
            }

            // The certificate table starts at or after the last section end, so this gap is never
            // negative; up to 7 bytes is treated as alignment padding rather than appended data.
            var unpaddedExtraOverlaySize = certificateTableOffset - highestSectionDataOffset;
            if (unpaddedExtraOverlaySize > MaximumCertificateAlignmentPadding)
            {
                trailingCertificateData = new FileSegment(highestSectionDataOffset, unpaddedExtraOverlaySize);
                return true;
            }

            // Gap is only padding, so trailing data is whatever follows the signature table; a
            // file ending exactly at the table has none.
            if (stream.Length > certificateTableEnd)
            {
                trailingCertificateData = new FileSegment(certificateTableEnd, stream.Length - certificateTableEnd);
                return trailingCertificateData.Size > 0;
            }

            trailingCertificateData = default;
            return false;
        }
        catch
        {
            trailingCertificateData = default;
            return false;
        }
    }
}
