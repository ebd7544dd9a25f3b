/*
 * Loads hash and byte-pattern signatures from several files into one in-memory set and checks
 * scanned content against it. LoadWithUpdates feeds each file to ReadFile, which sends every line
 * either to the hash dictionary or, through TryParsePattern, to the pattern list, and counts the
 * lines it rejects. FindByHashes and FindPattern only read those two collections, so lookups
 * should follow loading. Because a digest that is already present keeps its first entry, the order
 * in which files are read decides which name a hash reports.
 */
using System.Globalization;

namespace ActivationClient;

/// <summary>
/// The hash and byte-pattern signatures: the base database (signature_database.bin beside the
/// program), its update in the application folder, and the detection library's hash and
/// signature files. Hash lines are "ID Name Hash" (MD5, SHA-1 or SHA-256); signature lines are
/// "ID Name pattern" with hex bytes and "??" wildcards. Blank lines and lines starting with '#'
/// or ';' are skipped; a bad line is counted and skipped.
/// </summary>
internal sealed class SignatureDatabase
{
    internal const string FileName = "signature_database.bin";

    /// <summary>
    /// Keys ignore case, so a digest in upper or lower case finds the same entry; the stored
    /// HashSignature carries the upper-case form.
    /// </summary>
    private readonly Dictionary<string, HashSignature> hashes = new(StringComparer.OrdinalIgnoreCase);
    private readonly List<PatternSignature> patterns = new();

    private SignatureDatabase()
    {
    }

    /// <summary>
    /// Counts hash entries only. Patterns are counted by PatternCount, and repeated digests that
    /// were skipped are counted in DuplicateCount.
    /// </summary>
    internal int TotalSignatureCount => hashes.Count;

    internal int PatternCount => patterns.Count;

    internal int HashFilesRead { get; private set; }

    internal int HashErrors { get; private set; }

    internal int DuplicateCount { get; private set; }

    internal int PatternErrors { get; private set; }

    internal static SignatureDatabase LoadWithUpdates(string baseDirectory, string updateDirectory)
    {
        var database = new SignatureDatabase();
        // The base file is read before the update file. An update line that repeats a base digest
        // is therefore counted as a duplicate and does not replace the base entry.
        foreach (string directory in new[] { baseDirectory, updateDirectory })
        {
            string path = Path.Combine(directory, FileName);
            if (File.Exists(path))
            {
                database.ReadFile(path, hashes: true, patterns: true);
            }
        }

        var library = new RuleStore(baseDirectory, updateDirectory);
        // Library hash files are read with patterns off, so every line that is not a valid digest
        // counts toward HashErrors.
        foreach (FileEntry file in library.ListRules(IndicatorCategory.PlainHashes).Concat(library.ListRules(IndicatorCategory.CustomHashes)))
        {
            database.ReadFile(file.AbsolutePath, hashes: true, patterns: false);
        }

        // Signature files are read with hashes off, so a hex tail that looks like a digest is
        // still parsed as a pattern.
        foreach (FileEntry file in library.ListRules(IndicatorCategory.CustomSignatures))
        {
            database.ReadFile(file.AbsolutePath, hashes: false, patterns: true);
        }

        return database;
    }

    /// <summary>
    /// The first listed signature whose digest equals one of the file's.
    /// </summary>
    internal HashSignature? FindByHashes(string md5, string sha1, string sha256)
    {
        foreach (string hash in new[] { md5, sha1, sha256 })
        {
            if (!string.IsNullOrEmpty(hash) && hashes.TryGetValue(hash, out HashSignature? signature))
            {
                return signature;
            }
        }

        return null;
    }

    /// <summary>
    /// The first pattern found anywhere in the content; wildcard positions match any byte.
    /// </summary>
    internal PatternSignature? FindPattern(byte[] content)
    {
        foreach (PatternSignature signature in patterns)
        {
            BytePattern pattern = signature.Pattern;
            if (content.Length < pattern.Length)
            {
                continue;
            }

            byte anchor = pattern.Bytes[pattern.AnchorIndex];
            // The anchor search starts at AnchorIndex, so offset is never negative. For a 4-byte
            // pattern anchored at 1 in 10 bytes, an anchor at 8 gives offset 7; 7 + 4 exceeds 10,
            // so the loop stops, since any later anchor would overrun too.
            for (int start = Array.IndexOf(content, anchor, pattern.AnchorIndex); start >= 0; start = Array.IndexOf(content, anchor, start + 1))
            {
                int offset = start - pattern.AnchorIndex;
                if (offset + pattern.Length > content.Length)
                {
                    break;
                }

                // Only fixed positions are compared; wildcard positions are skipped.
                if (pattern.FixedIndexes.All(index => content[offset + index] == pattern.Bytes[index]))
                {
                    return signature;
                }
            }
        }

        return null;
    }

    private void ReadFile(string path, bool hashes, bool patterns)
    {
        string database = Path.GetFileName(path);
        bool readHash = false;
        foreach (string rawLine in File.ReadLines(path))
        {
            string line = rawLine.Trim();
            if (line.Length == 0 || line.StartsWith('#') || line.StartsWith(';'))
            {
                continue;
            }

            // The line is split at whitespace into at most three columns, so the third column
            // keeps the rest of the line. Removing its spaces lets a digest written in spaced
            // groups still be read.
            string[] columns = line.Split((char[]?)null, 3, StringSplitOptions.RemoveEmptyEntries);
            string? digest = columns.Length == 3 ? columns[2].Replace(" ", string.Empty) : null;
            // The hash test comes first. When a file allows both kinds, a line whose tail is 32,
            // 40 or 64 hex digits is stored as a hash, never as a pattern.
            if (hashes && digest is { Length: 32 or 40 or 64 } && digest.All(Uri.IsHexDigit))
            {
                readHash = true;
                string kind = digest.Length switch { 32 => "MD5", 40 => "SHA1", _ => "SHA256" };
                if (!this.hashes.TryAdd(digest, new HashSignature(columns[1], database, kind, digest.ToUpperInvariant())))
                {
                    DuplicateCount++;
                }
            }
            else if (patterns && TryParsePattern(line, out PatternSignature? signature))
            {
                this.patterns.Add(signature!);
            }
            else if (hashes && !patterns)
            {
                HashErrors++;
            }
            else
            {
                PatternErrors++;
            }
        }

        // A file counts as read when at least one hash line was accepted, duplicates included.
        if (readHash)
        {
            HashFilesRead++;
        }
    }

    /// <summary>
    /// The name runs from the second token up to the first tail of tokens that is a whole pattern
    /// of at most 4096 positions with at least one fixed byte.
    /// </summary>
    private static bool TryParsePattern(string line, out PatternSignature? signature)
    {
        string[] tokens = line.Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries);
        // Tails are tried from the third token on, so the shortest name wins. For "7 Foo Bar 4D 5A
        // ??", the tail starting at "Bar" fails on its odd length. The tail "4D 5A ??" succeeds,
        // the name becomes "Foo Bar", and position 2 is a wildcard.
        for (int index = 2; index < tokens.Length; index++)
        {
            var bytes = new List<byte>();
            var wildcards = new List<bool>();
            bool valid = true;
            foreach (string token in tokens.Skip(index))
            {
                if (token.Length % 2 != 0)
                {
                    valid = false;
                    break;
                }

                for (int offset = 0; offset < token.Length && valid; offset += 2)
                {
                    string pair = token.Substring(offset, 2);
                    valid = pair == "??" || byte.TryParse(pair, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out _);
                    bytes.Add(pair == "??" || !valid ? (byte)0 : byte.Parse(pair, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture));
                    wildcards.Add(pair == "??");
                }
            }

            // At least one fixed byte is required because BytePattern.AnchorIndex throws when
            // every position is a wildcard.
            if (valid && bytes.Count is > 0 and <= 4096 && wildcards.Contains(false))
            {
                string hex = string.Join(" ", tokens.Skip(index));
                signature = new PatternSignature(tokens[0], string.Join(" ", tokens.Skip(1).Take(index - 1)), hex, new BytePattern(bytes.ToArray(), wildcards.ToArray()));
                return true;
            }
        }

        signature = null;
        return false;
    }
}
