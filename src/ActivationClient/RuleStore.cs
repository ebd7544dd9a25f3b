/*
 * Manages on-disk folders of user-supplied detection rules (hash lists, byte-signature lists and
 * YARA-style rule files) below a resource root fixed at construction. Imports copy files of the
 * right extension from a folder tree or from an explicit list into the category's folder,
 * enforcing per-file, per-batch and file-count limits. Listing walks those folders and returns
 * sorted FileEntry records, and deleting removes a single mutable file under the root.
 * SummarizeRules re-validates stored files and renames any file with a bad entry by appending a
 * suffix, and the RemovedFiles listing then finds those files. Every directory walk goes through
 * EnumerateFilesSafely, which stops with an exception at the first reparse point.
 */
using System.Globalization;
using App.Resources;

namespace ActivationClient;

internal sealed class RuleStore
{
    /// <summary>
    /// Upper bound on files per import call; it also caps how many files SummarizeRules scans and
    /// how many files AddResources examines per folder.
    /// </summary>
    private const int MaximumImportedFiles = 256;
    /// <summary>
    /// 32 MiB per single file; a larger file aborts an import and counts as one invalid entry in
    /// SummarizeRules.
    /// </summary>
    private const long MaximumImportedFileBytes = 32L * 1024L * 1024L;
    /// <summary>
    /// 128 MiB across one import call; e.g. five 30 MiB files: after four are copied the total is
    /// 120 MiB, and the fifth brings it to 150 MiB, so that call throws and the first four stay
    /// copied.
    /// </summary>
    private const long MaximumImportedBatchBytes = 128L * 1024L * 1024L;
    /// <summary>
    /// Full path with no trailing separator; every category directory and the root path are built
    /// from it.
    /// </summary>
    private readonly string resourceRoot;
    /// <summary>
    /// Read only by GetExternalDirectory; nothing else in this class uses it.
    /// </summary>
    private readonly string trustedApplicationDirectory;

    /// <summary>
    /// Both paths are resolved to full paths here, so relative inputs depend on the current
    /// directory at construction time; null or whitespace input throws ArgumentException.
    /// </summary>
    internal RuleStore(string resourceRootDirectory, string applicationDirectory)
    {
        this.resourceRoot = RuleStore.GetSafeDirectoryPath(
            resourceRootDirectory,
            EncryptedStrings.Lookup(9534));
        this.trustedApplicationDirectory = RuleStore.GetSafeDirectoryPath(
            applicationDirectory,
            EncryptedStrings.Lookup(9535));
    }

    /// <summary>
    /// Recursively copies files with the category's extension into the category folder, keeping
    /// their relative subpaths and overwriting same-named files. Limits are checked before each
    /// copy, so an exception leaves the earlier files copied; the result holds the copied count and
    /// the destination.
    /// </summary>
    internal ImportSpec ImportFromFolder(
        IndicatorCategory category,
        string sourceDirectory)
    {
        string sourcePath = RuleStore.GetSafeDirectoryPath(
            sourceDirectory,
            EncryptedStrings.Lookup(9536));
        if (!Directory.Exists(sourcePath))
        {
            throw new DirectoryNotFoundException(
                EncryptedStrings.Lookup(9537));
        }

        string destinationPath = this.GetKindDirectory(category);
        // Source and destination must not be nested either way; otherwise the walk could enumerate
        // files it is copying into the same tree, or copy files onto themselves.
        if (RuleStore.IsPathUnderDirectory(sourcePath, destinationPath) ||
            RuleStore.IsPathUnderDirectory(destinationPath, sourcePath))
        {
            throw new InvalidOperationException(
                EncryptedStrings.Lookup(9538));
        }

        // Created before enumeration, so the returned destination exists even when no file matches
        // and the count is zero.
        Directory.CreateDirectory(destinationPath);
        int copiedFiles = 0;
        long copiedBytes = 0L;

        foreach (string sourceFile in RuleStore.EnumerateFilesSafely(sourcePath))
        {
            // Files with other extensions are skipped silently and count toward neither limit.
            if (!RuleStore.IsAllowedExtension(category, sourceFile))
            {
                continue;
            }

            FileInfo sourceInfo = new(sourceFile);
            if (sourceInfo.Length > MaximumImportedFileBytes)
            {
                throw new InvalidDataException(
                    EncryptedStrings.Lookup(9539));
            }

            // checked makes an overflow throw OverflowException instead of wrapping below the
            // limits.
            copiedFiles = checked(copiedFiles + 1);
            copiedBytes = checked(copiedBytes + sourceInfo.Length);
            if (copiedFiles > MaximumImportedFiles ||
                copiedBytes > MaximumImportedBatchBytes)
            {
                throw new InvalidOperationException(
                    EncryptedStrings.Lookup(9540));
            }

            string relativePath = Path.GetRelativePath(sourcePath, sourceFile);
            // The combined path is resolved and then confirmed to stay inside destinationPath, so
            // nothing is written outside it.
            string destinationFile = Path.GetFullPath(
                Path.Combine(destinationPath, relativePath));
            if (!RuleStore.IsPathUnderDirectory(
                    destinationFile,
                    destinationPath))
            {
                throw new InvalidDataException(
                    EncryptedStrings.Lookup(9541));
            }

            // Recreates the source's subfolder structure; destinationFile is a full path inside
            // destinationPath, so it always has a parent directory.
            Directory.CreateDirectory(Path.GetDirectoryName(destinationFile)!);
            File.Copy(sourceFile, destinationFile, overwrite: true);
        }

        return new ImportSpec(copiedFiles, destinationPath);
    }

    /// <summary>
    /// Copies an explicit list flat into the category folder under each file's name only, so two
    /// sources with the same name from different folders overwrite each other and the last one
    /// wins. Entries that differ only in case are merged before the loop; a null list throws.
    /// </summary>
    internal ImportSpec ImportFiles(
        IndicatorCategory category,
        IEnumerable<string> sourceFiles)
    {
        ArgumentNullException.ThrowIfNull(sourceFiles, EncryptedStrings.Lookup(9542));

        string destinationPath = this.GetKindDirectory(category);
        Directory.CreateDirectory(destinationPath);

        int copiedFiles = 0;
        long copiedBytes = 0L;

        foreach (string sourceFile in sourceFiles.Distinct(StringComparer.OrdinalIgnoreCase))
        {
            // Relative entries resolve against the current directory.
            string fullSourcePath = Path.GetFullPath(sourceFile);
            // The extension is checked before existence, so a missing file with another extension
            // is skipped, not reported.
            if (!RuleStore.IsAllowedExtension(category, fullSourcePath))
            {
                continue;
            }

            FileInfo sourceInfo = new(fullSourcePath);
            // A missing file and a reparse point both raise FileNotFoundException carrying the
            // path.
            if (!sourceInfo.Exists ||
                (sourceInfo.Attributes & FileAttributes.ReparsePoint) != 0)
            {
                throw new FileNotFoundException(
                    EncryptedStrings.Lookup(9543),
                    fullSourcePath);
            }

            if (sourceInfo.Length > MaximumImportedFileBytes)
            {
                throw new InvalidDataException(
                    EncryptedStrings.Lookup(9539));
            }

            copiedFiles = checked(copiedFiles + 1);
            copiedBytes = checked(copiedBytes + sourceInfo.Length);
            if (copiedFiles > MaximumImportedFiles ||
                copiedBytes > MaximumImportedBatchBytes)
            {
                throw new InvalidOperationException(
                    EncryptedStrings.Lookup(9540));
            }

            // Only the name part is used, so the target always lies directly in destinationPath.
            string destinationFile = Path.Combine(destinationPath, sourceInfo.Name);
            File.Copy(sourceInfo.FullName, destinationFile, overwrite: true);
        }

        return new ImportSpec(copiedFiles, destinationPath);
    }

    /// <summary>
    /// Returns entries for the five listed categories and an empty array for any other.
    /// RemovedFiles scans the whole root for suffixed files, the three custom categories list
    /// mutable files, and PlainHashes lists read-only ones. Results are sorted folders first, then
    /// by folder and then by name, both case-insensitively.
    /// </summary>
    internal IReadOnlyList<FileEntry> ListRules(
        IndicatorCategory category)
    {
        if (category != IndicatorCategory.CustomHashes &&
            category != IndicatorCategory.PlainHashes &&
            category != IndicatorCategory.CustomSignatures &&
            category != IndicatorCategory.CustomYaraRules &&
            category != IndicatorCategory.RemovedFiles)
        {
            return Array.Empty<FileEntry>();
        }

        List<FileEntry> resources = new();

        if (category == IndicatorCategory.RemovedFiles)
        {
            this.AddResources(
                resources,
                category,
                this.GetRootPath(),
                isMutable: true,
                listRemovedFiles: true);
            return resources;
        }

        if (category == IndicatorCategory.CustomHashes ||
            category == IndicatorCategory.CustomSignatures ||
            category == IndicatorCategory.CustomYaraRules)
        {
            this.AddResources(
                resources,
                category,
                this.GetKindDirectory(category),
                isMutable: true,
                listRemovedFiles: false);
        }
        else
        {
            // An InvalidOperationException while listing the read-only folder is swallowed and
            // leaves the list empty; InvalidDataException from a reparse point is not caught.
            try
            {
                this.AddResources(
                    resources,
                    category,
                    this.GetKindDirectoryWithPlain(category),
                    isMutable: false,
                    listRemovedFiles: false);
            }
            catch (InvalidOperationException)
            {
            }
        }

        return resources
            .OrderByDescending(item => item.IsFolder)
            .ThenBy(item => item.Folder, StringComparer.OrdinalIgnoreCase)
            .ThenBy(item => item.Name, StringComparer.OrdinalIgnoreCase)
            .ToArray();
    }

    /// <summary>
    /// Deletes one stored file: it returns false if the file is already gone and true after
    /// deleting it. Read-only entries and paths outside the root throw with the same message, and
    /// folder entries throw with their own message.
    /// </summary>
    internal bool DeleteRule(FileEntry file)
    {
        ArgumentNullException.ThrowIfNull(file, EncryptedStrings.Lookup(9544));

        if (!file.IsMutable)
        {
            throw new InvalidOperationException(
                EncryptedStrings.Lookup(9545));
        }

        // Compares case-insensitively by path prefix, so an entry whose AbsolutePath points
        // outside the root is refused even if it is marked mutable.
        if (!RuleStore.IsPathUnderDirectory(
                file.AbsolutePath,
                this.GetRootPath()))
        {
            throw new InvalidOperationException(
                EncryptedStrings.Lookup(9545));
        }

        if (file.IsFolder)
        {
            throw new InvalidOperationException(
                EncryptedStrings.Lookup(9546));
        }

        if (!File.Exists(file.AbsolutePath))
        {
            return false;
        }

        File.Delete(file.AbsolutePath);
        return true;
    }

    /// <summary>
    /// For the three custom categories, counts valid and invalid entries across the category folder
    /// and renames each file that is empty, oversized or has an invalid entry. Returns scanned,
    /// removed, valid and invalid counts; a missing folder gives all zeros, and any other category
    /// throws.
    /// </summary>
    internal ScanSummary SummarizeRules(IndicatorCategory category)
    {
        if (category != IndicatorCategory.CustomHashes &&
            category != IndicatorCategory.CustomSignatures &&
            category != IndicatorCategory.CustomYaraRules)
        {
            throw new InvalidOperationException(
                EncryptedStrings.Lookup(9547));
        }

        string directoryPath = this.GetKindDirectory(category);
        if (!Directory.Exists(directoryPath))
        {
            return new ScanSummary(0, 0, 0, 0);
        }

        int filesScanned = 0;
        int filesRemoved = 0;
        int validEntries = 0;
        int invalidEntries = 0;

        // Filtering by extension comes before counting, so other files do not use up the limit; a
        // 257th matching file throws after earlier files may already have been renamed.
        foreach (string filePath in RuleStore.EnumerateFilesSafely(directoryPath)
                     .Where(item => RuleStore.IsAllowedExtension(category, item)))
        {
            filesScanned = checked(filesScanned + 1);
            if (filesScanned > MaximumImportedFiles)
            {
                throw new InvalidOperationException(
                    EncryptedStrings.Lookup(9548));
            }

            FileInfo info = new(filePath);
            // An empty or oversized file counts as one invalid entry and is renamed without being
            // read.
            if (info.Length <= 0L || info.Length > MaximumImportedFileBytes)
            {
                invalidEntries = checked(invalidEntries + 1);
                RuleStore.UseSafeClearing(filePath);
                filesRemoved = checked(filesRemoved + 1);
                continue;
            }

            // A YARA file is judged as a whole: either its whole rule count is added as valid, or
            // it adds one invalid entry and is renamed.
            if (category == IndicatorCategory.CustomYaraRules)
            {
                if (RuleStore.TryReadYaraCustomRuleCount(
                        File.ReadAllText(filePath),
                        out int ruleCount))
                {
                    validEntries = checked(validEntries + ruleCount);
                }
                else
                {
                    invalidEntries = checked(invalidEntries + 1);
                    RuleStore.UseSafeClearing(filePath);
                    filesRemoved = checked(filesRemoved + 1);
                }

                continue;
            }

            // Each non-blank, non-comment line counts separately, and one bad line renames the
            // file while its good lines still count; e.g. 10 good lines and 1 bad line add 10
            // valid, 1 invalid and 1 removed.
            bool hasInvalidLine = false;
            foreach (string rawLine in File.ReadLines(filePath))
            {
                string line = RuleStore.CleanSignatureLine(rawLine);
                if (line.Length == 0)
                {
                    continue;
                }

                bool valid = category == IndicatorCategory.CustomHashes
                    ? RuleStore.ValidateHashLine(line)
                    : RuleStore.ValidateSignatureLine(line);

                if (valid)
                {
                    validEntries = checked(validEntries + 1);
                }
                else
                {
                    invalidEntries = checked(invalidEntries + 1);
                    hasInvalidLine = true;
                }
            }

            // The rename happens after ReadLines has finished, so the reader no longer holds the
            // file open.
            if (hasInvalidLine)
            {
                RuleStore.UseSafeClearing(filePath);
                filesRemoved = checked(filesRemoved + 1);
            }
        }

        return new ScanSummary(
            filesScanned,
            filesRemoved,
            validEntries,
            invalidEntries);
    }

    /// <summary>
    /// Maps only the three custom categories to subfolders of resourceRoot; any other category,
    /// PlainHashes included, throws, and imports and the summary rely on that to refuse it.
    /// </summary>
    internal string GetKindDirectory(IndicatorCategory category)
    {
        string relativeDirectory = category switch
        {
            IndicatorCategory.CustomHashes => Path.Combine(
                EncryptedStrings.Lookup(54),
                EncryptedStrings.Lookup(55),
                EncryptedStrings.Lookup(57)),
            IndicatorCategory.CustomSignatures => Path.Combine(
                EncryptedStrings.Lookup(54),
                EncryptedStrings.Lookup(58),
                EncryptedStrings.Lookup(59)),
            IndicatorCategory.CustomYaraRules => Path.Combine(
                EncryptedStrings.Lookup(54),
                EncryptedStrings.Lookup(58),
                EncryptedStrings.Lookup(60)),
            _ => throw new InvalidOperationException(
                EncryptedStrings.Lookup(9547)),
        };

        return Path.GetFullPath(Path.Combine(
            this.resourceRoot,
            relativeDirectory));
    }

    /// <summary>
    /// The normalized application directory set in the constructor.
    /// </summary>
    internal string GetExternalDirectory()
    {
        return this.trustedApplicationDirectory;
    }

    /// <summary>
    /// Common parent of all category folders; DeleteRule confines deletions to it, and the
    /// RemovedFiles listing scans it.
    /// </summary>
    internal string GetRootPath()
    {
        return Path.GetFullPath(Path.Combine(
            this.resourceRoot,
            EncryptedStrings.Lookup(54)));
    }

    /// <summary>
    /// Same mapping as GetKindDirectory plus PlainHashes; ListRules uses it only for the read-only
    /// listing.
    /// </summary>
    internal string GetKindDirectoryWithPlain(IndicatorCategory category)
    {
        string relativeDirectory = category switch
        {
            IndicatorCategory.CustomHashes => Path.Combine(
                EncryptedStrings.Lookup(54),
                EncryptedStrings.Lookup(55),
                EncryptedStrings.Lookup(57)),
            IndicatorCategory.PlainHashes => Path.Combine(
                EncryptedStrings.Lookup(54),
                EncryptedStrings.Lookup(55),
                EncryptedStrings.Lookup(56)),
            IndicatorCategory.CustomSignatures => Path.Combine(
                EncryptedStrings.Lookup(54),
                EncryptedStrings.Lookup(58),
                EncryptedStrings.Lookup(59)),
            IndicatorCategory.CustomYaraRules => Path.Combine(
                EncryptedStrings.Lookup(54),
                EncryptedStrings.Lookup(58),
                EncryptedStrings.Lookup(60)),
            _ => throw new InvalidOperationException(
                EncryptedStrings.Lookup(9549)),
        };

        return Path.GetFullPath(Path.Combine(
            this.resourceRoot,
            relativeDirectory));
    }

    /// <summary>
    /// Appends one FileEntry per file found under directoryPath, recursing. listRemovedFiles
    /// selects either files ending in the rename suffix or files without it, and the extension
    /// filter applies only to the latter. The status label is chosen among removed, mutable and
    /// read-only; a missing folder adds nothing.
    /// </summary>
    private void AddResources(
        ICollection<FileEntry> resources,
        IndicatorCategory category,
        string directoryPath,
        bool isMutable,
        bool listRemovedFiles)
    {
        if (!Directory.Exists(directoryPath))
        {
            return;
        }

        // Take limits the files enumerated before any filtering, so in a large tree, matching
        // files after the first 256 visited are not listed.
        foreach (string filePath in RuleStore.EnumerateFilesSafely(directoryPath)
                     .Take(MaximumImportedFiles))
        {
            bool isRemovedFile = filePath.EndsWith(
                EncryptedStrings.Lookup(9550),
                StringComparison.OrdinalIgnoreCase);
            if (listRemovedFiles != isRemovedFile)
            {
                continue;
            }

            if (!listRemovedFiles &&
                !RuleStore.IsAllowedExtension(category, filePath))
            {
                continue;
            }

            FileInfo info = new(filePath);
            // The last-write time is wrapped with a zero offset, so the stored timestamp stays in
            // UTC.
            resources.Add(new FileEntry(
                category,
                info.Name,
                info.DirectoryName ?? directoryPath,
                info.FullName,
                info.Length,
                new DateTimeOffset(info.LastWriteTimeUtc, TimeSpan.Zero),
                isRemovedFile
                    ? EncryptedStrings.Lookup(9553)
                    : isMutable
                        ? EncryptedStrings.Lookup(9552)
                        : EncryptedStrings.Lookup(9551),
                false,
                isMutable));
        }
    }

    /// <summary>
    /// Null or whitespace throws ArgumentException with argumentName. Trimming the trailing
    /// separator makes "C:\data\" and "C:\data" normalize alike, which the prefix test in
    /// IsPathUnderDirectory needs.
    /// </summary>
    private static string GetSafeDirectoryPath(string directoryPath, string argumentName)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(directoryPath, argumentName);
        return Path.TrimEndingDirectorySeparator(Path.GetFullPath(directoryPath));
    }

    /// <summary>
    /// Lazy depth-first walk using an explicit stack: it yields a directory's files, then pushes
    /// its subdirectories, so the last subdirectory listed is visited first. The first
    /// reparse-point directory (the root included) or file throws InvalidDataException, after
    /// callers may already have handled earlier files.
    /// </summary>
    private static IEnumerable<string> EnumerateFilesSafely(string rootDirectory)
    {
        Stack<string> pending = new();
        pending.Push(rootDirectory);

        while (pending.Count > 0)
        {
            string currentDirectory = pending.Pop();
            DirectoryInfo currentInfo = new(currentDirectory);
            if ((currentInfo.Attributes & FileAttributes.ReparsePoint) != 0)
            {
                throw new InvalidDataException(
                    EncryptedStrings.Lookup(10179));
            }

            IEnumerator<string> fileEnumerator =
                Directory.EnumerateFiles(currentDirectory).GetEnumerator();
            // The finally disposes the file enumerator even when the consumer stops early or a
            // reparse check throws.
            try
            {
                while (fileEnumerator.MoveNext())
                {
                    FileInfo info = new(fileEnumerator.Current);
                    if ((info.Attributes & FileAttributes.ReparsePoint) != 0)
                    {
                        throw new InvalidDataException(
                            EncryptedStrings.Lookup(10180));
                    }

                    yield return info.FullName;
                }
            }
            finally
            {
                fileEnumerator.Dispose();
            }

            // Subdirectories are only queued here; their reparse check happens when they are
            // popped.
            foreach (string childDirectory in Directory.EnumerateDirectories(currentDirectory))
            {
                pending.Push(childDirectory);
            }
        }
    }

    /// <summary>
    /// Extensions are compared case-insensitively, and both hash categories share one extension.
    /// Any other category allows nothing, so imports copy nothing and AddResources lists nothing
    /// for it.
    /// </summary>
    private static bool IsAllowedExtension(
        IndicatorCategory category,
        string filePath)
    {
        return category switch
        {
            IndicatorCategory.CustomHashes or IndicatorCategory.PlainHashes =>
                Path.GetExtension(filePath).Equals(
                    EncryptedStrings.Lookup(9554),
                    StringComparison.OrdinalIgnoreCase),
            IndicatorCategory.CustomSignatures =>
                Path.GetExtension(filePath).Equals(
                    EncryptedStrings.Lookup(9555),
                    StringComparison.OrdinalIgnoreCase),
            IndicatorCategory.CustomYaraRules =>
                Path.GetExtension(filePath).Equals(
                    EncryptedStrings.Lookup(9556),
                    StringComparison.OrdinalIgnoreCase),
            _ => false,
        };
    }

    /// <summary>
    /// Trims the line; blank lines and lines starting with '#' or ';' become empty, which callers
    /// treat as skip.
    /// </summary>
    private static string CleanSignatureLine(string rawLine)
    {
        string line = rawLine.Trim();
        if (line.Length == 0 || line.StartsWith('#') || line.StartsWith(';'))
        {
            return string.Empty;
        }

        return line;
    }

    /// <summary>
    /// Splits on whitespace into at most three columns, so the third holds the rest of the line
    /// including inner spaces, and only that column is checked as a digest. A line with two columns
    /// fails.
    /// </summary>
    private static bool ValidateHashLine(string line)
    {
        string[] columns = line.Split((char[]?)null, 3, StringSplitOptions.RemoveEmptyEntries);
        if (columns.Length != 3)
        {
            return false;
        }

        return RuleStore.IsHexDigestLength(columns[2]);
    }

    /// <summary>
    /// Needs at least three whitespace-separated tokens and passes if any run starting at the third
    /// token or later forms a valid byte pattern; e.g. tokens "x y zz 4D 5A" fail from "zz" but
    /// pass from "4D".
    /// </summary>
    private static bool ValidateSignatureLine(string line)
    {
        string[] tokens = line.Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries);
        if (tokens.Length < 3)
        {
            return false;
        }

        for (int index = 2; index < tokens.Length; index++)
        {
            if (RuleStore.IsValidBytePattern(tokens.AsSpan(index)))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// After two lookup substrings are removed, a token equal to one lookup value counts one
    /// position. Any other token must have even length and is read as two-character pairs, each one
    /// position; a pair matching another lookup value is a position but not a parsed byte. Any
    /// other pair must be hexadecimal with no '?'.
    /// </summary>
    private static bool IsValidBytePattern(ReadOnlySpan<string> tokens)
    {
        int patternLength = 0;
        int parsedBytes = 0;

        foreach (string token in tokens)
        {
            string normalized = token.Trim()
                .Replace(EncryptedStrings.Lookup(8414), string.Empty)
                .Replace(EncryptedStrings.Lookup(9514), string.Empty);
            if (normalized == EncryptedStrings.Lookup(80))
            {
                patternLength++;
                continue;
            }

            if (normalized.Length == 0 || normalized.Length % 2 != 0)
            {
                return false;
            }

            for (int offset = 0; offset < normalized.Length; offset += 2)
            {
                string pair = normalized.Substring(offset, 2);
                patternLength++;
                if (pair == EncryptedStrings.Lookup(79))
                {
                    continue;
                }

                if (pair.Contains('?', StringComparison.Ordinal) ||
                    !byte.TryParse(
                        pair,
                        NumberStyles.HexNumber,
                        CultureInfo.InvariantCulture,
                        out _))
                {
                    return false;
                }

                parsedBytes++;
            }
        }

        // Accepts 1 to 4096 positions with at least one real byte; e.g. 2049 four-hex-digit tokens
        // give 4098 positions and fail.
        if (patternLength <= 0 || patternLength > 4096)
        {
            return false;
        }

        return parsedBytes > 0;
    }

    /// <summary>
    /// Structural check only: braces must balance and never close before they open, lines starting
    /// with one of three prefixes are counted as rules, and "condition:" must appear somewhere,
    /// case-insensitively. Braces inside strings or comments count as well.
    /// </summary>
    private static bool TryReadYaraCustomRuleCount(
        string fileText,
        out int ruleCount)
    {
        ruleCount = 0;
        // The character count is compared against the byte limit.
        if (string.IsNullOrWhiteSpace(fileText) ||
            fileText.Length > MaximumImportedFileBytes)
        {
            return false;
        }

        int braceDepth = 0;
        bool hasConditionSection = false;
        for (int index = 0; index < fileText.Length; index++)
        {
            char symbol = fileText[index];
            if (symbol == '{')
            {
                braceDepth++;
            }
            else if (symbol == '}' && --braceDepth < 0)
            {
                return false;
            }
        }

        if (braceDepth != 0)
        {
            return false;
        }

        // Removing CR makes CRLF and LF files split into the same lines.
        string[] lines = fileText
            .Replace("\r", string.Empty)
            .Split('\n', StringSplitOptions.None);
        foreach (string rawLine in lines)
        {
            string line = rawLine.Trim();
            if (line.StartsWith(EncryptedStrings.Lookup(9557), StringComparison.Ordinal) ||
                line.StartsWith(EncryptedStrings.Lookup(9558), StringComparison.Ordinal) ||
                line.StartsWith(EncryptedStrings.Lookup(9559), StringComparison.Ordinal))
            {
                ruleCount++;
            }

            if (line.Contains("condition:", StringComparison.OrdinalIgnoreCase))
            {
                hasConditionSection = true;
            }
        }

        // If no line starts with the first prefix but the text contains it somewhere, the file
        // counts as one rule.
        if (ruleCount == 0 &&
            fileText.Contains(EncryptedStrings.Lookup(9557), StringComparison.Ordinal))
        {
            ruleCount = 1;
        }

        if (!hasConditionSection &&
            fileText.Contains("condition:", StringComparison.OrdinalIgnoreCase))
        {
            hasConditionSection = true;
        }

        // True only when there is at least one rule and a condition section; ruleCount keeps its
        // counted value even when the result is false.
        return ruleCount > 0 & hasConditionSection;
    }

    /// <summary>
    /// Accepts 32, 40 or 64 hex digits, the hex lengths of MD5, SHA-1 and SHA-256 digests, after
    /// removing spaces and one lookup substring; hex case does not matter.
    /// </summary>
    private static bool IsHexDigestLength(string hash)
    {
        string normalized = hash.Trim()
            .Replace(" ", string.Empty)
            .Replace(EncryptedStrings.Lookup(8414), string.Empty);
        int length = normalized.Length;
        if ((length == 32 || length == 40 || length == 64) &&
            normalized.All(Uri.IsHexDigit))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Moves the file aside rather than deleting it by appending the suffix. If that name is taken,
    /// it tries a numbered form starting at 2, then 3 and so on until a name is free; a failing
    /// Move, for example on a locked file, propagates.
    /// </summary>
    private static void UseSafeClearing(string filePath)
    {
        string quarantinedPath = filePath + EncryptedStrings.Lookup(9550);
        int attempts = 2;
        while (File.Exists(quarantinedPath))
        {
            quarantinedPath = filePath
                + EncryptedStrings.Lookup(9514)
                + attempts.ToString(CultureInfo.InvariantCulture)
                + EncryptedStrings.Lookup(9550);
            attempts = checked(attempts + 1);
        }

        File.Move(filePath, quarantinedPath);
    }

    /// <summary>
    /// Case-insensitive, and a path equal to the root counts as inside it. The separator added to
    /// the prefix stops "C:\data2" from matching root "C:\data"; roots built by this class carry no
    /// trailing separator.
    /// </summary>
    private static bool IsPathUnderDirectory(string candidatePath, string rootPath)
    {
        string fullCandidate = Path.GetFullPath(candidatePath);
        string fullRoot = Path.GetFullPath(rootPath);
        if (fullCandidate.Equals(fullRoot, StringComparison.OrdinalIgnoreCase))
        {
            return true;
        }

        return fullCandidate.StartsWith(
            fullRoot + Path.DirectorySeparatorChar,
            StringComparison.OrdinalIgnoreCase);
    }
}
