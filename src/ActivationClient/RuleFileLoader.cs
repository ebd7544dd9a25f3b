using System.Diagnostics;
using System.Reflection;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace ActivationClient;

/// <summary>
/// Runs the detection library's YARA rule files over content: the sources go to the YARA worker
/// (this program started again in worker mode) as one hashed batch, and its hits come back with
/// the rule file each rule is written in.
/// </summary>
internal sealed class RuleFileLoader
{
    /// <summary>
    /// Property names in the serialized batch are written in camelCase.
    /// </summary>
    private static readonly JsonSerializerOptions BatchJsonOptions = new() { PropertyNamingPolicy = JsonNamingPolicy.CamelCase };
    private readonly RuleStore ruleStore;
    private readonly string? workerPath;

    /// <summary>
    /// Without a worker path the worker is this program's own executable.
    /// </summary>
    internal RuleFileLoader(string resourceRootDirectory, string applicationDirectory, string? workerPath)
    {
        ruleStore = new RuleStore(resourceRootDirectory, applicationDirectory);
        this.workerPath = workerPath;
    }

    /// <summary>
    /// Every custom YARA rule file is read again on each call. With none present the result is
    /// unsuccessful and no worker is started.
    /// </summary>
    internal async Task<RuleScanResult> ParseRuleFileAsync(ReadOnlyMemory<byte> content, CancellationToken cancellation)
    {
        string root = ruleStore.GetKindDirectory(IndicatorCategory.CustomYaraRules);
        var sources = ruleStore.ListRules(IndicatorCategory.CustomYaraRules)
            .Select(entry => new Scanner.Protocol.SourceFile(GetRelativePath(root, entry.AbsolutePath), File.ReadAllText(entry.AbsolutePath)))
            .ToArray();
        if (sources.Length == 0)
        {
            return new RuleScanResult(false, false, 0, 0, Array.Empty<RuleMatch>(), "No YARA rule files.");
        }

        // GUID "N" names, 32 hex digits without hyphens, keep concurrent calls from sharing temp
        // files.
        string rulesPath = Path.Combine(Path.GetTempPath(), "yara-rules-" + Guid.NewGuid().ToString("N") + ".json");
        string scanPath = Path.Combine(Path.GetTempPath(), "yara-scan-" + Guid.NewGuid().ToString("N") + ".bin");
        try
        {
            byte[] batch = JsonSerializer.SerializeToUtf8Bytes(new Scanner.Protocol.SourceBatch(sources), BatchJsonOptions);
            File.WriteAllBytes(rulesPath, batch);
            File.WriteAllBytes(scanPath, content.ToArray());
            // The worker is the explicit path if set, else the entry assembly, else the current
            // process's main module. The SHA-256 passed along is taken over the same bytes written
            // to rulesPath.
            WorkerResult result = await PipeWorker.RunWorkerAsync(
                workerPath ?? Assembly.GetEntryAssembly()?.Location ?? Process.GetCurrentProcess().MainModule!.FileName,
                rulesPath,
                scanPath,
                Convert.ToHexString(SHA256.HashData(batch)),
                cancellation).ConfigureAwait(false);
            // A hit with no matching source gets an empty rule-file path. When two files define
            // the same rule name, the first in list order wins.
            RuleMatch[] hits = result.Hits.Select(hit => new RuleMatch(hit.RuleName, FindRuleFile(sources, hit.RuleName), hit.Tags, hit.Meta, hit.MatchedText)).ToArray();
            return new RuleScanResult(result.Succeeded, result.WorkerProcessCompleted, result.ValidRuleFiles, result.InvalidRuleFiles, hits, result.Diagnostic);
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException or DllNotFoundException or EntryPointNotFoundException or System.ComponentModel.Win32Exception or InvalidOperationException)
        {
            // Only the listed exception types become a failed result. Any other exception,
            // cancellation included, propagates after the temp files are deleted.
            return new RuleScanResult(false, false, 0, 0, Array.Empty<RuleMatch>(), "YARA worker failed: " + exception.Message);
        }
        finally
        {
            // File.Delete does not throw for a missing file, so cleanup also holds when a write
            // never happened.
            File.Delete(rulesPath);
            File.Delete(scanPath);
        }
    }

    /// <summary>
    /// With root C:\r, the path C:\r\a\b.yar gives a\b.yar. A path outside the root gives only its
    /// file name, and the prefix check ignores case.
    /// </summary>
    private static string GetRelativePath(string root, string path) =>
        path.StartsWith(root + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase) ? path.Substring(root.Length + 1) : Path.GetFileName(path);

    private static string FindRuleFile(IEnumerable<Scanner.Protocol.SourceFile> sources, string ruleName) =>
        sources.FirstOrDefault(source => Regex.IsMatch(source.Text, @"\brule\s+" + Regex.Escape(ruleName) + @"\b"))?.RelativePath ?? string.Empty;
}
