using System.Security.Cryptography;
using System.Text;
using ActivationClient;
using App.Resources;

namespace Tests;

/// <summary>
/// The scanning jobs through the classes LookupClient runs them with. LookupClient itself is not
/// built here: its workspace is the storage layout, whose owner identifier must start with a
/// hidden string (Contracts.cs IdentifierValidator), so every construction stops there.
/// </summary>
public class ScanningServiceTests
{
    private static string TempDirectory()
    {
        string path = Path.Combine(Path.GetTempPath(), "scan-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(path);
        return path;
    }

    [Fact]
    public void OfflineClientStopsAtTheHiddenWorkspaceIdentifier()
    {
        var error = Assert.Throws<ArgumentException>(() => LookupClient.Create(true));
        Assert.Equal(EncryptedStrings.Lookup(165), error.ParamName);
        // With a path resolver the workspace's folder name takes a GUID in a hidden format.
        Assert.Throws<FormatException>(() => LookupClient.Create(true, null, _ => Path.GetTempPath()));
    }

    [Fact]
    public async Task ListedHashIsAMatchAndAnUnlistedOneIsNot()
    {
        byte[] content = Encoding.UTF8.GetBytes("listed sample");
        // ToHexString gives upper case, while the registry is filled with lower case. The lookup
        // below still matches.
        string md5 = Convert.ToHexString(MD5.HashData(content));
        string sha256 = Convert.ToHexString(SHA256.HashData(content));
        using var registry = new IndicatorRegistry(256, 4194304);
        registry.Add(new Indicator("user-1", QueryFormat.Md5, md5.ToLowerInvariant(), true));
        registry.Add(new Indicator("user-2", QueryFormat.Sha256, sha256.ToLowerInvariant(), true));

        Assert.True(registry.TryGetByKindAndValue(QueryFormat.Md5, md5, out Indicator? entry));
        Assert.Equal("user-1", entry!.Id);
        // The same value under another kind does not match.
        Assert.False(registry.TryGetByKindAndValue(QueryFormat.Sha1, md5, out _));

        using var reputation = new ReputationClient(registry);
        LookupResult listed = await reputation.LookupSha256Async(sha256, TimeSpan.FromSeconds(5), CancellationToken.None);
        Assert.True(listed.IsMatch);
        Assert.Equal("user-2", listed.Label);
        // An unlisted hash is a successful lookup with no match, not a failure.
        LookupResult unknown = await reputation.LookupSha256Async(new string('A', 64), TimeSpan.FromSeconds(5), CancellationToken.None);
        Assert.False(unknown.IsMatch);
        Assert.Equal(LookupOutcome.Succeeded, unknown.OperationStatus);
    }

    [Fact]
    public void RegistryRefusesEntriesPastItsCeiling()
    {
        using var registry = new IndicatorRegistry(1, 4194304);
        registry.Add(new Indicator("a", QueryFormat.Hex, "4D5A", true));
        // This differs only in case from the entry above, so it does not use up the ceiling of 1.
        registry.Add(new Indicator("a", QueryFormat.Hex, "4d5a", true));
        Assert.Throws<InvalidOperationException>(() => registry.Add(new Indicator("b", QueryFormat.Hex, "9000", true)));
        Assert.Single(registry.Snapshot());
    }

    [Fact]
    public void WildcardSignatureMatchesAndBadLinesAreCounted()
    {
        string baseDirectory = TempDirectory();
        string updates = TempDirectory();
        // These two hashes differ only in case: one signature plus one duplicate.
        File.WriteAllText(Path.Combine(baseDirectory, SignatureDatabase.FileName), "H1 Known.Hash " + new string('b', 64) + "\nH2 Again " + new string('B', 64) + "\n");
        // The comment line is skipped. P2's half byte "5?" counts as an error. A pattern may start
        // with a wildcard (P3).
        File.WriteAllText(Path.Combine(updates, SignatureDatabase.FileName), "# patterns\nP1 Test Pattern 4D5A??00 FF\nP2 Broken 4D5?\nP3 Led ??4D5A\n");

        SignatureDatabase database = SignatureDatabase.LoadWithUpdates(baseDirectory, updates);
        Assert.Equal(1, database.TotalSignatureCount);
        Assert.Equal(1, database.DuplicateCount);
        Assert.Equal(2, database.PatternCount);
        Assert.Equal(1, database.PatternErrors);

        // "??" matches any one byte (0x77 here); the match starts at offset 2.
        SignatureInfo? hit = database.FindPattern(new byte[] { 1, 2, 0x4D, 0x5A, 0x77, 0x00, 0xFF, 3 });
        Assert.Equal("P1", hit!.Id);
        Assert.Equal("Test Pattern", hit.Name);
        // 0x01 stands where the pattern demands 0x00.
        Assert.Null(database.FindPattern(new byte[] { 0x4D, 0x5A, 0x77, 0x01, 0xFF }));
        // A file shorter than a wildcard-led pattern simply does not match it.
        Assert.Null(database.FindPattern(Array.Empty<byte>()));
        // Empty MD5 and SHA-1 are passed; the uppercase SHA-256 finds the lowercase entry.
        Assert.Equal("Known.Hash", database.FindByHashes("", "", new string('B', 64))!.DetectionName);
    }

    /// <summary>
    /// The detection-library page's actions as it calls them through the rule store. The rule
    /// files' extensions are hidden strings (ids 9554-9556) that no extension can equal, so an
    /// import copies nothing and validation finds nothing to check; deleting works on the page's
    /// own entries, and a built-in (PlainHashes) entry is refused.
    /// </summary>
    [Fact]
    public void DetectionLibraryImportsValidatesAndDeletesThroughTheRuleStore()
    {
        var store = new RuleStore(TempDirectory(), TempDirectory());
        string source = Path.Combine(TempDirectory(), "hashes.txt");
        File.WriteAllText(source, "H1 Known " + new string('a', 64) + "\nnot a hash line\n");
        Assert.Equal(0, store.ImportFiles(IndicatorCategory.CustomHashes, new[] { source }).CopiedFiles);
        Assert.Equal(new ScanSummary(0, 0, 0, 0), store.SummarizeRules(IndicatorCategory.CustomHashes));
        // A built-in category is refused rather than summarized.
        Assert.Throws<InvalidOperationException>(() => store.SummarizeRules(IndicatorCategory.PlainHashes));

        string stored = Path.Combine(store.GetKindDirectory(IndicatorCategory.CustomHashes), "hashes.txt");
        File.Copy(source, stored);
        var entry = new FileEntry(IndicatorCategory.CustomHashes, "hashes.txt", Path.GetDirectoryName(stored)!, stored, 80, DateTimeOffset.UtcNow, "", false, true);
        Assert.True(store.DeleteRule(entry));
        Assert.False(File.Exists(stored));
        // Once the file is gone, a second delete returns false.
        Assert.False(store.DeleteRule(entry));
        // An immutable built-in entry throws instead of returning false.
        Assert.Throws<InvalidOperationException>(() => store.DeleteRule(entry with { Kind = IndicatorCategory.PlainHashes, IsMutable = false }));
    }

    [Fact]
    public async Task SmallPeFileIsIdentifiedWithItsOverlay()
    {
        string path = PeFiles.Write(new byte[100]);
        FileSummary summary = await FileInspector.InspectAsync(path, CancellationToken.None);
        Assert.Contains("PE32", summary.PeSignature);
        // The overlay is the file length minus the section end: 0x400 + 100 - 0x400 = 100.
        Assert.Equal($"Overlay: {100L.ToString(EncryptedStrings.Lookup(802))} bytes", summary.Overlay);

        string text = Path.Combine(TempDirectory(), "notes.txt");
        File.WriteAllText(text, "not a program");
        Assert.Equal(App.Controls.ScanResult.NonPe.DisplayText, (await FileInspector.InspectAsync(text, CancellationToken.None)).PeSignature);
    }

    [Fact]
    public void BatchOfTwoFilesGivesTwoReports()
    {
        var cache = new ResultCache(10);
        var first = new LaunchTarget("File", "a.exe", null, "/tmp/a.exe");
        var second = new LaunchTarget("File", "b.exe", null, "/tmp/b.exe");
        cache.Acquire(first).RecordHash(true, true, false, null!);
        cache.Acquire(second).RecordHash(false, false, true, "missing");
        // Acquiring a known target again reuses its entry, so two reports remain. A cache of 1
        // refuses a second, new target.
        cache.Acquire(first);

        ScanReport[] reports = cache.Snapshot().OrderBy(report => report.DisplayName).ToArray();
        Assert.Equal(2, reports.Length);
        Assert.Equal(("Completed", "Completed"), (reports[0].HashResult, reports[0].Status));
        Assert.Equal(("Failed", "missing"), (reports[1].Status, reports[1].FailureReason));
        var full = new ResultCache(1);
        full.Acquire(first);
        Assert.Throws<InvalidOperationException>(() => full.Acquire(second));
    }

    [Fact]
    public void LoggerWritesEachLevelUnderItsOwnName()
    {
        string directory = TempDirectory();
        string path;
        using (var logger = new FileLogger(directory))
        {
            path = logger.LogPath;
            logger.Warning("slow file");
            logger.Error("unreadable file");
        }

        string log = File.ReadAllText(path);
        // Single also proves that each message was written exactly once.
        Assert.Contains("WARN", log.Split('\n').Single(line => line.Contains("slow file")));
        Assert.Contains("ERROR", log.Split('\n').Single(line => line.Contains("unreadable file")));
    }

    [Fact]
    public async Task YaraWorkerScansWithTheValidRuleSources()
    {
        string directory = TempDirectory();
        var batch = new Scanner.Protocol.SourceBatch(new[]
        {
            new Scanner.Protocol.SourceFile("rules/marker.yar", "rule Marker : demo { meta: author = \"tests\" strings: $a = \"MARKER-42\" condition: $a }"),
            new Scanner.Protocol.SourceFile("rules/broken.yar", "rule Broken { condition: }"),
            new Scanner.Protocol.SourceFile("rules/empty.yar", null!),
        });
        // camelCase names match what the worker reads. The hash passed below is taken over these
        // exact bytes.
        byte[] json = System.Text.Json.JsonSerializer.SerializeToUtf8Bytes(batch, new System.Text.Json.JsonSerializerOptions { PropertyNamingPolicy = System.Text.Json.JsonNamingPolicy.CamelCase });
        string rules = Path.Combine(directory, "rules.json");
        File.WriteAllBytes(rules, json);
        string target = Path.Combine(directory, "target.bin");
        File.WriteAllText(target, "xx MARKER-42 yy");

        Scanner.Protocol.ScanSummary summary = Scanner.Protocol.ScanWorker.ScanBatch(rules, target, Convert.ToHexString(SHA256.HashData(json)));
        Assert.True(summary.Success, summary.Error);
        Assert.Equal((2, 1), (summary.ValidRuleFiles, summary.InvalidRuleFiles));
        Scanner.Protocol.RuleHit hit = Assert.Single(summary.Hits);
        Assert.Equal(("Marker", "demo", "author=tests"), (hit.RuleName, hit.Tags, hit.Meta));

        // A hash that does not match the rules file gives an unsuccessful summary, not a throw.
        Assert.False(Scanner.Protocol.ScanWorker.ScanBatch(rules, target, new string('0', 64)).Success);

        // The worker mode that PipeWorker starts: one JSON outcome written to the caller's pipe.
        string pipeName = "yara-test-" + Guid.NewGuid().ToString("N");
        // The server exists before the worker starts, so the worker's connect finds it. Only the
        // worker writes.
        using var server = new System.IO.Pipes.NamedPipeServerStream(pipeName, System.IO.Pipes.PipeDirection.In);
        var worker = Task.Run(() => Scanner.Protocol.ScanWorker.RunBatch(new[] { "--yara-worker", pipeName, rules, target, Convert.ToHexString(SHA256.HashData(json)) }));
        server.WaitForConnection();
        using var reader = new StreamReader(server);
        // ReadToEnd returns once the worker closes its end of the pipe.
        string outcome = reader.ReadToEnd();
        Assert.Equal(0, await worker);
        using var document = System.Text.Json.JsonDocument.Parse(outcome);
        Assert.True(document.RootElement.GetProperty("success").GetBoolean());
        Assert.Equal("Marker", document.RootElement.GetProperty("hits")[0].GetProperty("ruleName").GetString());
    }
}
