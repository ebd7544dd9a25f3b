/*
 * Runs file, content and indicator checks and fetches advisory feeds and vault inventory, all from
 * one disposable client. The constructor picks offline or online collaborators and builds a
 * per-instance or per-user workspace. Scans and lookups share an in-memory indicator registry,
 * loaded once from the document store, and a signature database, loaded once and cached. The
 * active indicator lookup can be replaced at run time: callers read it under a lock and await it
 * outside the lock, and replaced lookups are kept until Dispose. Every public entry point calls
 * ThrowIfDisposed first.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using App.Resources;
using App.Serialization;

namespace ActivationClient
{
    internal sealed partial class LookupClient : IDisposable
    {
        /// <summary>
        /// Caps the items kept from each advisory feed and the number of hex feed entries that
        /// ScanFileAsync turns into byte patterns.
        /// </summary>
        private const int MaximumFeedItems = 64;
        private readonly bool offline;
        /// <summary>
        /// Shared registry of user and stored indicators. EnsureIndexLoadedAsync fills it from
        /// documentStore, AddIndicatorsAsync appends to it, and the scan and lookup methods read
        /// it.
        /// </summary>
        private readonly IndicatorRegistry indicators = new(256, 4194304);
        private readonly ISha256Lookup sha256Lookup;
        private readonly IContentDownloader downloader;
        /// <summary>
        /// Current provider. It is read and replaced only while holding lookupGate, so a caller
        /// always gets a whole reference even during SwapLookupEndpoint.
        /// </summary>
        private IIndicatorLookup lookup;
        private readonly object lookupGate = new();
        /// <summary>
        /// Lookups replaced by SwapLookupEndpoint. They stay alive here until Dispose.
        /// </summary>
        private readonly List<IIndicatorLookup> retiredLookups = new();
        private readonly EvidenceLoader evidenceLoader;
        private readonly Func<bool, string> pathResolver;
        private readonly DocumentStore documentStore;
        private readonly EvidenceArchive evidenceArchive;
        private readonly ILicenseClient licenseService;
        private readonly RuleStore ruleStore;
        private readonly RuleFileLoader ruleLoader;
        /// <summary>
        /// True only when the client is offline and no license service was passed in. In that case
        /// vault calls return an empty inventory and never reach the license service.
        /// </summary>
        private readonly bool vaultDisabled;
        private readonly SemaphoreSlim indexGate = new(1, 1);
        private readonly SemaphoreSlim ruleSetGate = new(1, 1);
        /// <summary>
        /// Set once the stored indicators have been copied into the registry. It is checked before
        /// and after taking indexGate.
        /// </summary>
        private bool indexLoaded;
        /// <summary>
        /// Signature database cached by GetRuleSetAsync. ResetRuleSet clears it so the next call
        /// loads it again.
        /// </summary>
        private SignatureDatabase? ruleSet;
        /// <summary>
        /// Rule file counts from the most recent ScanFileAsync. They are written and read with
        /// Volatile so GetStatsAsync sees the latest values from any thread, and both are zero
        /// until a file has been scanned.
        /// </summary>
        private int ruleFileCount;
        private int invalidRuleFiles;
        private bool disposed;
        private readonly ObservationPublisher publisher;

        /// <summary>
        /// Collaborators left null get offline or online defaults. The order of steps matters: the
        /// workspace is built from the caller's pathResolver argument, not from the DefaultDataRoot
        /// fallback, before the stores and rule paths that depend on it are created.
        /// </summary>
        private LookupClient(bool offline, IContentDownloader? downloader, Func<bool, string>? pathResolver, ISha256Lookup? sha256Lookup = null, EvidenceLoader? evidenceLoader = null, IIndicatorLookup? lookupProvider = null, DocumentStore? documentStore = null, EvidenceArchive? evidenceArchive = null, ILicenseClient? licenseService = null)
        {
            this.offline = offline;
            this.sha256Lookup = sha256Lookup ?? AppFactory.CreateSession(indicators);
            this.evidenceLoader = evidenceLoader ?? new EvidenceLoader(null);
            // Offline clients get the local OfflineLookupProvider. Online clients get a
            // VirusTotalClient built with the built-in key.
            lookup = lookupProvider ?? (offline ? new OfflineLookupProvider() : new VirusTotalClient(BuiltInApiKey.Text, null));
            this.downloader = downloader ?? (offline ? new BundledDownloader() : AppFactory.GetSettings());
            this.pathResolver = pathResolver ?? DefaultDataRoot;
            Workspace workspace = CreateWorkspace(offline, pathResolver);
            this.documentStore = documentStore ?? new DocumentStore(workspace, 256, 4194304);
            // A supplied pathResolver roots the evidence archive at pathResolver(false). Otherwise
            // the archive lives in the workspace.
            this.evidenceArchive = evidenceArchive ?? (pathResolver is null ? new EvidenceArchive(workspace, 256, 1048576, 16777216) : new EvidenceArchive(pathResolver(false), 256, 1048576, 16777216));
            // This is computed before the fallback below, so a license service created by the
            // fallback does not count as supplied.
            vaultDisabled = offline && licenseService is null;
            this.licenseService = licenseService ?? LicenseService.CreateForCurrentUser();
            ruleStore = new RuleStore(AppContext.BaseDirectory, workspace.ApplicationRoot);
            ruleLoader = new RuleFileLoader(AppContext.BaseDirectory, workspace.ApplicationRoot, null);
            // The license check runs after all services are built. An expired license makes
            // construction throw, including for offline clients whose license service was created
            // by the fallback.
            if (this.licenseService.IsLicenseExpired) throw new InvalidOperationException(EncryptedStrings.Lookup(9867));
            publisher = new ObservationPublisher(256, 32);
        }

        internal ObservationPublisher Throttle
        {
            get
            {
                return publisher;
            }
        }

        internal RuleStore Paths
        {
            get
            {
                return ruleStore;
            }
        }

        /// <summary>
        /// Drops the cached signature database. The next scan or stats call reloads it through
        /// GetRuleSetAsync.
        /// </summary>
        internal void ResetRuleSet() => ruleSet = null;
        /// <summary>
        /// Holds the raw provider response from the last LookupIndicatorAsync call that reached the
        /// provider. It is null when that call was answered locally.
        /// </summary>
        internal ProviderResponse? LastResult { get; private set; }

        /// <summary>
        /// Builds the replacement before taking the lock, so only the reference swap happens under
        /// lookupGate.
        /// </summary>
        internal void SwapLookupEndpoint(string apiKey)
        {
            ThrowIfDisposed();
            var replacement = new VirusTotalClient(apiKey, null);
            lock (lookupGate)
            {
                // A request may still be awaiting the previous lookup, so it is disposed with this
                // client rather than here.
                retiredLookups.Add(lookup);
                lookup = replacement;
            }
        }

        /// <summary>
        /// Uploading is supported only when the current lookup is a VirusTotalClient. For any other
        /// provider, such as the offline one, it returns an Unavailable response without sending
        /// anything.
        /// </summary>
        internal async Task<ProviderResponse> UploadFileAsync(string path, CancellationToken cancellation)
        {
            ThrowIfDisposed();
            IIndicatorLookup current;
            // Takes a snapshot under the lock so a concurrent swap cannot change the provider
            // between the type test and the call.
            lock (lookupGate) current = lookup;
            if (current is not VirusTotalClient client)
            {
                return new ProviderResponse(LookupOutcome.Unavailable, CoverageLevel.None, MatchVerdict.Inconclusive, EncryptedStrings.Lookup(10305), EncryptedStrings.Lookup(10385), EncryptedStrings.Lookup(10386), "");
            }
            return await client.UploadFileAsync(path, TimeSpan.FromSeconds(30), cancellation).ConfigureAwait(true);
        }

        /// <summary>
        /// The indicator is normalized before the provider type is checked, so a malformed
        /// indicator throws even when the result would be Unavailable.
        /// </summary>
        internal async Task<(LookupOutcome, string, string)> GetCommentsAsync(IndicatorType kind, string indicator, CancellationToken cancellation)
        {
            ThrowIfDisposed();
            LookupIndicator normalized = IndicatorNormalizer.CreateIndicator(kind, indicator);
            IIndicatorLookup current;
            lock (lookupGate) current = lookup;
            // Providers other than VirusTotalClient produce an Unavailable tuple with an empty
            // middle field.
            return current is VirusTotalClient client
                ? await client.GetCommentsAsync(normalized, TimeSpan.FromSeconds(10), cancellation).ConfigureAwait(true)
                : (LookupOutcome.Unavailable, string.Empty, EncryptedStrings.Lookup(10332));
        }

        /// <summary>
        /// Only Create honours the offline flag. Every other factory builds an offline client and
        /// supplies some of the services directly.
        /// </summary>
        internal static LookupClient Create(bool offline, IContentDownloader? downloader = null, Func<bool, string>? pathResolver = null) => new(offline, downloader, pathResolver);
        internal static LookupClient CreateWithStore(ISha256Lookup sha256Lookup, EvidenceLoader evidenceLoader, IContentDownloader? downloader = null, Func<bool, string>? pathResolver = null) => new(true, downloader, pathResolver, sha256Lookup, evidenceLoader);
        internal static LookupClient CreateWithProvider(ISha256Lookup sha256Lookup, EvidenceLoader evidenceLoader, IIndicatorLookup lookupProvider, IContentDownloader? downloader = null, Func<bool, string>? pathResolver = null) => new(true, downloader, pathResolver, sha256Lookup, evidenceLoader, lookupProvider);
        internal static LookupClient CreateWithServices(ISha256Lookup sha256Lookup, EvidenceLoader evidenceLoader, IIndicatorLookup lookupProvider, DocumentStore documentStore, EvidenceArchive evidenceArchive, ILicenseClient licenseService, IContentDownloader? downloader = null, Func<bool, string>? pathResolver = null) => new(true, downloader, pathResolver, sha256Lookup, evidenceLoader, lookupProvider, documentStore, evidenceArchive, licenseService);

        /// <summary>
        /// Combines three checks on loaded content: a remote or cached SHA-256 reputation, the
        /// signature database's hash list, and MD5/SHA-1 entries in the indicator registry. A local
        /// hit from either the signature database or the registry overrides a failed reputation
        /// lookup. For example, if the reputation status is not Succeeded but the MD5 is listed,
        /// the outcome is Succeeded and the verdict is IndicatorMatch.
        /// </summary>
        internal async Task<ThreatAssessment> ScanContentAsync(string path, CancellationToken cancellation)
        {
            ThrowIfDisposed();
            await EnsureIndexLoadedAsync(cancellation).ConfigureAwait(true);
            LoadedEvidence loaded = await evidenceLoader.LoadAsync(path, TimeSpan.FromSeconds(20), cancellation).ConfigureAwait(true);
            // A failed load passes on the loader's own status and diagnostic.
            if (loaded.Input is null) return CreateFailure(loaded.OperationStatus, loaded.Diagnostic, EncryptedStrings.Lookup(10352));
            EvidenceArtifact artifact = loaded.Input;

            if (cancellation.IsCancellationRequested)
            {
                return CreateFailure(LookupOutcome.Cancelled, EncryptedStrings.Lookup(10353), EncryptedStrings.Lookup(10354));
            }

            LookupResult? reputation = await LookupHashAsync(loaded.Identity.Sha256, cancellation).ConfigureAwait(true);
            // A null reputation is reported the same way as a cancellation requested before the
            // lookup.
            if (reputation is null)
            {
                return CreateFailure(LookupOutcome.Cancelled, EncryptedStrings.Lookup(10353), EncryptedStrings.Lookup(10354));
            }

            // MD5 and SHA-1 are computed here from the content bytes, while SHA-256 comes from the
            // loaded identity. Convert.ToHexString gives uppercase hex.
            string md5 = Convert.ToHexString(MD5.HashData(artifact.Content.Span));
            string sha1 = Convert.ToHexString(SHA1.HashData(artifact.Content.Span));
            SignatureDatabase signatures = await GetRuleSetAsync(cancellation).ConfigureAwait(true);
            HashSignature? signature = signatures.FindByHashes(md5, sha1, loaded.Identity.Sha256);
            bool md5Listed = indicators.TryGetByKindAndValue(QueryFormat.Md5, md5, out Indicator? md5Entry);
            bool sha1Listed = indicators.TryGetByKindAndValue(QueryFormat.Sha1, sha1, out Indicator? sha1Entry);
            bool listed = md5Listed | sha1Listed;
            // When both hashes are listed, the MD5 entry is the one reported.
            Indicator? listedEntry = md5Entry ?? sha1Entry;
            bool signed = signature is not null;
            // Because && binds tighter than ||, a reputation match counts only when its lookup
            // Succeeded. A signature or registry hit counts regardless of the reputation status.
            bool matched = (signed || reputation.OperationStatus == LookupOutcome.Succeeded && reputation.IsMatch) | listed;

            LookupOutcome outcome = signed | listed ? LookupOutcome.Succeeded : reputation.OperationStatus;
            // The verdict is Inconclusive only when nothing matched and the reputation lookup did
            // not succeed.
            MatchVerdict verdict = matched ? MatchVerdict.IndicatorMatch : reputation.OperationStatus == LookupOutcome.Succeeded ? MatchVerdict.NoKnownMatch : MatchVerdict.Inconclusive;
            string source = signed
                ? EncryptedStrings.Lookup(10357)
                : listed ? EncryptedStrings.Lookup(10356) : reputation.Metadata?.Source ?? EncryptedStrings.Lookup(10355);

            string summary;
            // The summary source has a fixed priority: a signature hit first, then a registry
            // entry, then the reputation label or a no-match text.
            if (signed)
            {
                summary = $"{EncryptedStrings.Lookup(10336)}{signature!.Kind}{EncryptedStrings.Lookup(10362)}{signature.DetectionName}{EncryptedStrings.Lookup(10363)}{signature.Database}{EncryptedStrings.Lookup(10338)}";
            }
            else if (listed)
            {
                summary = $"{EncryptedStrings.Lookup(10336)}{listedEntry!.Kind}{EncryptedStrings.Lookup(10361)}{listedEntry.Id}{EncryptedStrings.Lookup(10338)}";
            }
            else
            {
                summary = matched ? string.Concat(EncryptedStrings.Lookup(10360), reputation.Label, EncryptedStrings.Lookup(689)) : EncryptedStrings.Lookup(10359);
            }

            return new ThreatAssessment(outcome, CoverageLevel.Partial, verdict, AlertMode.AlertOnly, false, new SingleItemCollection<Observation>(new Observation(artifact.RootObservationId, source, EncryptedStrings.Lookup(10358), DateTimeOffset.UtcNow, summary, false)));
        }

        /// <summary>
        /// Scans file bytes for byte patterns and runs the rule files. Pattern sources are the
        /// signature database, an optional caller-supplied hex pattern and up to MaximumFeedItems
        /// hex indicators from the registry. The result is Succeeded/Partial when any patterns
        /// existed or the rule scan succeeded, and Unavailable/None otherwise.
        /// </summary>
        internal async Task<ThreatAssessment> ScanFileAsync(string filePath, string knownHash, CancellationToken cancellation)
        {
            ThrowIfDisposed();
            await EnsureIndexLoadedAsync(cancellation).ConfigureAwait(true);
            LoadedEvidence loaded = await evidenceLoader.LoadAsync(filePath, TimeSpan.FromSeconds(20), cancellation).ConfigureAwait(true);
            if (loaded.Input is null) return CreateFailure(loaded.OperationStatus, loaded.Diagnostic, EncryptedStrings.Lookup(10314));
            EvidenceArtifact artifact = loaded.Input;

            SignatureDatabase signatures = await GetRuleSetAsync(cancellation).ConfigureAwait(true);
            // FindPattern is skipped when the database has no patterns. Otherwise it receives a
            // copy of the content.
            PatternSignature? patternHit = signatures.PatternCount <= 0 ? null : signatures.FindPattern(artifact.Content.ToArray());
            RuleScanResult ruleScan = await ruleLoader.ParseRuleFileAsync(artifact.Content, cancellation).ConfigureAwait(true);
            // Stores the rule file counts for GetStatsAsync.
            Volatile.Write(ref ruleFileCount, ruleScan.RuleFileCount);
            Volatile.Write(ref invalidRuleFiles, ruleScan.InvalidRuleFiles);

            var patterns = new List<(string Id, byte[] Bytes)>();
            // The knownHash argument is parsed as a spaced or unspaced hex byte pattern by
            // ParseHex, and invalid hex throws. It is always checked first.
            if (!string.IsNullOrWhiteSpace(knownHash))
            {
                patterns.Add((EncryptedStrings.Lookup(10315), ParseHex(knownHash)));
            }

            // The pattern budget is 65536 bytes in total and includes the caller's pattern.
            int totalBytes = patterns.Sum(x => x.Bytes.Length);
            // Only the first MaximumFeedItems hex entries of the snapshot are considered, and
            // Convert.FromHexString throws if a stored value is not valid hex.
            foreach (Indicator entry in indicators.Snapshot().Where(x => x.Kind == QueryFormat.Hex).Take(MaximumFeedItems))
            {
                byte[] bytes = Convert.FromHexString(entry.Value);
                // Written as a subtraction so the sum is never formed. For example, with 65000
                // bytes used, a 600-byte pattern gives 65000 > 64936, so the loop stops and later
                // entries are skipped even if they are smaller.
                if (totalBytes > 65536 - bytes.Length)
                {
                    break;
                }
                patterns.Add((entry.Id, bytes));
                totalBytes += bytes.Length;
            }

            // Patterns are tested in list order and the first one found is reported. When none
            // matches, FirstOrDefault returns the default tuple, whose Id is null.
            string? matchedPattern = patterns.FirstOrDefault(x => artifact.Content.Span.IndexOf(new ReadOnlySpan<byte>(x.Bytes)) >= 0).Id;
            bool hasPatterns = patterns.Count > 0 || signatures.PatternCount > 0;
            // At most 16 rule hits are kept, and only these affect the verdict and the summary.
            RuleMatch[] hits = ruleScan.Hits.Take(16).ToArray();
            bool matched = patternHit is not null || matchedPattern is not null || hits.Length != 0;
            bool evaluated = hasPatterns || ruleScan.Succeeded;
            string hitList = hits.Length == 0
                ? EncryptedStrings.Lookup(10316)
                : string.Join(EncryptedStrings.Lookup(7765), hits.Select(x => x.RuleName + EncryptedStrings.Lookup(10312) + x.RelativeRulePath + EncryptedStrings.Lookup(73)));

            string patternPart = $"{EncryptedStrings.Lookup(10317)}{(signatures.PatternCount + patterns.Count).ToString(EncryptedStrings.Lookup(802))}{EncryptedStrings.Lookup(10318)}";
            // A signature database hit takes precedence over a byte-pattern hit in the summary
            // text.
            string signaturePart = patternHit is null
                ? matchedPattern is not null ? string.Concat(EncryptedStrings.Lookup(10320), matchedPattern, EncryptedStrings.Lookup(10321)) : EncryptedStrings.Lookup(10319)
                : $"{EncryptedStrings.Lookup(10322)}{patternHit.Id} {patternHit.Name}{EncryptedStrings.Lookup(10321)}";
            // When the rule scan failed, the summary shows its diagnostic in place of the file
            // count and hit list.
            string rulePart = !ruleScan.Succeeded
                ? string.Concat(EncryptedStrings.Lookup(10323), ruleScan.Diagnostic, " ")
                : $"{EncryptedStrings.Lookup(10324)}{ruleScan.RuleFileCount.ToString(EncryptedStrings.Lookup(802))}{EncryptedStrings.Lookup(10325)}{hitList}{EncryptedStrings.Lookup(8378)}";
            string summary = string.Concat(patternPart, signaturePart, rulePart, EncryptedStrings.Lookup(10326));

            return new ThreatAssessment(
                evaluated ? LookupOutcome.Succeeded : LookupOutcome.Unavailable,
                evaluated ? CoverageLevel.Partial : CoverageLevel.None,
                matched ? MatchVerdict.IndicatorMatch : evaluated ? MatchVerdict.NoKnownMatch : MatchVerdict.Inconclusive,
                AlertMode.AlertOnly,
                false,
                new SingleItemCollection<Observation>(new Observation(artifact.RootObservationId, EncryptedStrings.Lookup(10327), EncryptedStrings.Lookup(10328), DateTimeOffset.UtcNow, summary, false)));
        }

        /// <summary>
        /// Answers file hashes from the registry first, then answers SHA-256 hashes from the
        /// reputation lookup when it matches, and sends everything else to the current provider.
        /// MD5 and SHA-1 misses go straight to the provider, and so does a SHA-256 reputation
        /// result that is not a match.
        /// </summary>
        internal async Task<ThreatAssessment> LookupIndicatorAsync(IndicatorType kind, string indicator, CancellationToken cancellation)
        {
            ThrowIfDisposed();
            // Cleared first so a locally answered call does not leave the previous provider
            // response visible.
            LastResult = null;
            LookupIndicator normalized = IndicatorNormalizer.CreateIndicator(kind, indicator);
            if (kind == IndicatorType.FileHash)
            {
                await EnsureIndexLoadedAsync(cancellation).ConfigureAwait(true);
                // The hash type is decided only by the length of the canonical text: 32, 40 or 64
                // characters. Any other length throws.
                QueryFormat format = normalized.CanonicalIndicator.Length switch
                {
                    32 => QueryFormat.Md5,
                    40 => QueryFormat.Sha1,
                    64 => QueryFormat.Sha256,
                    _ => throw new InvalidDataException(EncryptedStrings.Lookup(10333)),
                };

                if (indicators.TryGetByKindAndValue(format, normalized.CanonicalIndicator, out Indicator? entry))
                {
                    // The observation id is the lowercased format name, a separator, and the
                    // canonical hash.
                    string observationId = string.Concat(format.ToString().ToLowerInvariant(), EncryptedStrings.Lookup(9752), normalized.CanonicalIndicator);
                    string summary = $"{EncryptedStrings.Lookup(10336)}{format}{EncryptedStrings.Lookup(10337)}{entry!.Id}{EncryptedStrings.Lookup(10338)}";
                    return new ThreatAssessment(LookupOutcome.Succeeded, CoverageLevel.Partial, MatchVerdict.IndicatorMatch, AlertMode.AlertOnly, false, new SingleItemCollection<Observation>(new Observation(observationId, EncryptedStrings.Lookup(10334), EncryptedStrings.Lookup(10335), DateTimeOffset.UtcNow, summary, false)));
                }

                if (format == QueryFormat.Sha256)
                {
                    LookupResult? reputation = await LookupHashAsync(normalized.CanonicalIndicator, cancellation).ConfigureAwait(true);
                    if (reputation is null)
                    {
                        return CreateFailure(LookupOutcome.Cancelled, EncryptedStrings.Lookup(10339), EncryptedStrings.Lookup(10340));
                    }
                    if (reputation.IsMatch)
                    {
                        return new ThreatAssessment(reputation.OperationStatus, CoverageLevel.Partial, MatchVerdict.IndicatorMatch, AlertMode.AlertOnly, false, new SingleItemCollection<Observation>(new Observation(string.Concat("sha256:", normalized.CanonicalIndicator), reputation.Metadata?.Source ?? EncryptedStrings.Lookup(10341), EncryptedStrings.Lookup(10335), DateTimeOffset.UtcNow, string.Concat(EncryptedStrings.Lookup(10342), reputation.Label, EncryptedStrings.Lookup(10338)), false)));
                    }
                }
            }

            IIndicatorLookup current;
            lock (lookupGate) current = lookup;
            // The provider is awaited outside the lock on the snapshot. A swap during the call
            // affects only later calls.
            ProviderResponse response = await current.LookupAsync(normalized, TimeSpan.FromSeconds(10), cancellation).ConfigureAwait(true);
            // Assigned before the checks below, so a rejected response is still available in
            // LastResult after the throw.
            LastResult = response;
            // A provider response is rejected when it carries a NoKnownMatch or Confirmed verdict,
            // claims Complete coverage on success, or leaves the provider, policy or summary
            // blank. For example, the offline provider's Inconclusive response with Partial or
            // None coverage and non-blank fields passes.
            if (response.Verdict is MatchVerdict.NoKnownMatch or MatchVerdict.Confirmed
                || response.OperationStatus == LookupOutcome.Succeeded && response.Coverage == CoverageLevel.Complete
                || string.IsNullOrWhiteSpace(response.Provider)
                || string.IsNullOrWhiteSpace(response.PolicyId)
                || string.IsNullOrWhiteSpace(response.Summary))
            {
                throw new InvalidDataException(EncryptedStrings.Lookup(10343));
            }

            string id = string.Concat(kind.ToString().ToLowerInvariant(), EncryptedStrings.Lookup(9752), normalized.CanonicalIndicator);
            return new ThreatAssessment(response.OperationStatus, response.Coverage, response.Verdict, AlertMode.AlertOnly, false, new SingleItemCollection<Observation>(new Observation(id, response.Provider, response.PolicyId, DateTimeOffset.UtcNow, response.Summary, false)));
        }

        /// <summary>
        /// Parses newline-separated indicators, persists them as one batch, then adds them to the
        /// registry and returns the full registry snapshot. Any invalid line throws before anything
        /// is stored, so a batch is accepted whole or not at all.
        /// </summary>
        internal async Task<IReadOnlyList<Indicator>> AddIndicatorsAsync(string text, CancellationToken cancellation)
        {
            ThrowIfDisposed();
            await EnsureIndexLoadedAsync(cancellation).ConfigureAwait(true);
            // The input must be non-blank and at most 1 MiB when encoded as UTF-8.
            if (string.IsNullOrWhiteSpace(text) || Encoding.UTF8.GetByteCount(text) > 1048576)
            {
                throw new InvalidDataException(EncryptedStrings.Lookup(10329));
            }

            // CRLF is normalized to LF before splitting. A trailing newline produces one more
            // empty line, which counts toward the 1024-line limit but is then skipped.
            string[] lines = text.Replace("\r\n", "\n").Split('\n', StringSplitOptions.None);
            if (lines.Length > 1024)
            {
                throw new InvalidDataException(EncryptedStrings.Lookup(10330));
            }

            var list = new List<Indicator>();
            for (int index = 0; index < lines.Length; index++)
            {
                cancellation.ThrowIfCancellationRequested();
                string line = lines[index].Trim();
                // Blank lines and lines starting with '#' after trimming are ignored.
                if (line.Length == 0 || line.StartsWith('#'))
                {
                    continue;
                }

                (QueryFormat kind, string value) = ParseIndicatorLine(line);
                // The id is derived from the kind and value: the first 16 hex characters of the
                // SHA-256 of their combined text, lowercased. The same kind and value always
                // produce the same id.
                string entryId = EncryptedStrings.Lookup(10331) + Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes($"{kind}{EncryptedStrings.Lookup(9752)}{value}"))).Substring(0, 16).ToLowerInvariant();
                list.Add(new Indicator(entryId, kind, value, true));
            }

            // The batch is persisted before the registry is updated, so if the store throws, the
            // in-memory registry stays unchanged.
            await documentStore.AddBatchAsync(list, cancellation).ConfigureAwait(true);
            foreach (Indicator item in list)
            {
                indicators.Add(item);
            }

            return indicators.Snapshot();
        }

        internal async Task<IReadOnlyList<Indicator>> GetIndicatorsAsync(CancellationToken cancellation)
        {
            ThrowIfDisposed();
            await EnsureIndexLoadedAsync(cancellation).ConfigureAwait(true);
            return indicators.Snapshot();
        }

        /// <summary>
        /// Combines signature database totals with registry counts. hashKinds adds the number of
        /// distinct hash types present, from 0 to 3, to the database's hash file count. The checked
        /// sums throw OverflowException instead of wrapping.
        /// </summary>
        internal async Task<ScanStatistics> GetStatsAsync(CancellationToken cancellation)
        {
            ThrowIfDisposed();
            await EnsureIndexLoadedAsync(cancellation).ConfigureAwait(true);
            SignatureDatabase signatures = await GetRuleSetAsync(cancellation).ConfigureAwait(true);
            IReadOnlyList<Indicator> entries = indicators.Snapshot();
            int hashCount = entries.Count(x => IsHashKind(x.Kind));
            int hashKinds = entries.Where(x => IsHashKind(x.Kind)).Select(x => x.Kind).Distinct().Count();
            int patternCount = entries.Count(x => x.Kind == QueryFormat.Hex);
            return new ScanStatistics(checked(signatures.TotalSignatureCount + hashCount), checked(signatures.HashFilesRead + hashKinds), checked(signatures.PatternCount + patternCount), Volatile.Read(ref ruleFileCount), signatures.HashErrors, signatures.DuplicateCount, signatures.PatternErrors, Volatile.Read(ref invalidRuleFiles));
        }

        private static bool IsHashKind(QueryFormat kind) => kind is QueryFormat.Sha256 or QueryFormat.Sha1 or QueryFormat.Md5;

        /// <summary>
        /// Loads stored indicators only once, using double-checked locking on indexGate. If the
        /// load throws, indexLoaded stays false and the next call tries again.
        /// </summary>
        private async Task EnsureIndexLoadedAsync(CancellationToken cancellation)
        {
            if (indexLoaded)
            {
                return;
            }

            // The cancellation token applies only while waiting for the gate and during the store
            // load.
            await indexGate.WaitAsync(cancellation).ConfigureAwait(true);
            try
            {
                if (indexLoaded)
                {
                    return;
                }

                foreach (Indicator entry in await documentStore.LoadAsync(cancellation).ConfigureAwait(true))
                {
                    indicators.Add(entry);
                }
                indexLoaded = true;
            }
            finally
            {
                indexGate.Release();
            }
        }

        /// <summary>
        /// Same once-only pattern as EnsureIndexLoadedAsync, but for the signature database. The
        /// load runs on the thread pool, and the token can cancel only the wait or a Task.Run that
        /// has not started yet.
        /// </summary>
        private async Task<SignatureDatabase> GetRuleSetAsync(CancellationToken cancellation)
        {
            if (ruleSet is not null)
            {
                return ruleSet;
            }

            await ruleSetGate.WaitAsync(cancellation).ConfigureAwait(true);
            try
            {
                if (ruleSet is not null)
                {
                    return ruleSet;
                }

                ruleSet = await Task.Run(LoadSignatureDatabase, cancellation).ConfigureAwait(true);
                return ruleSet;
            }
            finally
            {
                ruleSetGate.Release();
            }
        }

        /// <summary>
        /// Prefixed lines are stripped of their prefix, matched without regard to case: 4
        /// characters for HEX:, 13 for YARA-LITERAL: and 5 for YARA:. Both YARA forms map to Yara.
        /// Unprefixed lines are classified only by length, with the characters themselves left
        /// unchecked and unchanged.
        /// </summary>
        private static (QueryFormat Kind, string Value) ParseIndicatorLine(string line)
        {
            if (line.StartsWith("HEX:", StringComparison.OrdinalIgnoreCase))
            {
                return (QueryFormat.Hex, line.Substring(4).Trim());
            }
            if (line.StartsWith("YARA-LITERAL:", StringComparison.OrdinalIgnoreCase))
            {
                return (QueryFormat.Yara, line.Substring(13).Trim());
            }
            if (line.StartsWith("YARA:", StringComparison.OrdinalIgnoreCase))
            {
                return (QueryFormat.Yara, line.Substring(5).Trim());
            }

            return line.Length switch
            {
                32 => (QueryFormat.Md5, line),
                40 => (QueryFormat.Sha1, line),
                64 => (QueryFormat.Sha256, line),
                _ => throw new InvalidDataException(EncryptedStrings.Lookup(9868)),
            };
        }

        /// <summary>
        /// The size limit is passed to the downloader and then checked again on the returned body
        /// before it is parsed as XML.
        /// </summary>
        internal async Task<AdvisoryReport> FetchPrimaryFeedAsync(CancellationToken cancellation)
        {
            ThrowIfDisposed();
            ReadOnlyMemory<byte> body = await downloader.GetAsync(FeedEndpoints.AdvisoriesUri, EncryptedStrings.Lookup(9808), 1048576, TimeSpan.FromSeconds(20), cancellation).ConfigureAwait(false);
            if (body.Length > 1048576)
            {
                throw new InvalidDataException(EncryptedStrings.Lookup(10263));
            }
            return ParseAdvisoryXml(body);
        }

        /// <summary>
        /// Same pattern as the primary feed, with a 4 MiB limit and JSON parsing.
        /// </summary>
        internal async Task<AdvisoryReport> FetchSecondaryFeedAsync(CancellationToken cancellation)
        {
            ThrowIfDisposed();
            ReadOnlyMemory<byte> body = await downloader.GetAsync(FeedEndpoints.KnownExploitedVulnerabilitiesUri, EncryptedStrings.Lookup(9809), 4194304, TimeSpan.FromSeconds(20), cancellation).ConfigureAwait(false);
            if (body.Length > 4194304)
            {
                throw new InvalidDataException(EncryptedStrings.Lookup(10263));
            }
            return ParseVulnerabilityJson(body);
        }

        /// <summary>
        /// Collects the vault inventory page by page, 64 entries per page, following the server's
        /// cursor. The whole listing fails with an empty entry list on any unsuccessful page, a
        /// missing inventory, a duplicate entry id, more than 4096 entries, a cursor that repeats,
        /// or more than 65 pages.
        /// </summary>
        internal async Task<OutcomeReport> ListVaultInventoryAsync(CancellationToken cancellation)
        {
            ThrowIfDisposed();
            if (vaultDisabled)
            {
                // Yields so that the disabled path still completes asynchronously, like the
                // network path.
                await Task.Yield();
                return new OutcomeReport(ResponsePayload.Succeeded, Array.Empty<ReportEntry>(), EncryptedStrings.Lookup(10372));
            }

            var entries = new List<ReportEntry>(4096);
            var seen = new HashSet<string>(StringComparer.Ordinal);
            string? cursor = null;
            // Pages run from 0 to 64 inclusive. That is 65 requests, one more than the 64 full
            // pages that would reach the 4096-entry cap.
            for (int page = 0; page <= 64; page++)
            {
                string requestId = Guid.NewGuid().ToString(EncryptedStrings.Lookup(764));
                var request = new ClientRequest(1, string.Concat(EncryptedStrings.Lookup(10373), requestId), string.Concat(EncryptedStrings.Lookup(10374), requestId), Inventory.VaultOperation.ListVault, DateTimeOffset.UtcNow, true, null, null, new Inventory.PageQuery(1, 64, cursor));
                ClientResponse response = await licenseService.SendRequestAsync(request, null, cancellation).ConfigureAwait(true);
                if (response.Outcome != ResponsePayload.Succeeded)
                {
                    return new OutcomeReport(response.Outcome, Array.Empty<ReportEntry>(), $"{EncryptedStrings.Lookup(10375)}{response.Outcome}{EncryptedStrings.Lookup(8378)}{response.Message}");
                }
                if (response.VaultInventory is null)
                {
                    return new OutcomeReport(ResponsePayload.ProtocolError, Array.Empty<ReportEntry>(), EncryptedStrings.Lookup(10376));
                }

                foreach (ReportEntry entry in response.VaultInventory.Entries)
                {
                    // Entry ids are compared ordinally across all pages.
                    if (!seen.Add(entry.VaultEntryId))
                    {
                        return new OutcomeReport(ResponsePayload.ProtocolError, Array.Empty<ReportEntry>(), EncryptedStrings.Lookup(10377));
                    }
                    entries.Add(entry);
                    if (entries.Count > 4096)
                    {
                        return new OutcomeReport(ResponsePayload.ProtocolError, Array.Empty<ReportEntry>(), EncryptedStrings.Lookup(10378));
                    }
                }

                string? next = response.VaultInventory.NextAfterEntryId;
                if (next is null)
                {
                    return new OutcomeReport(ResponsePayload.Succeeded, entries.ToArray(), $"{EncryptedStrings.Lookup(10379)}{entries.Count}{EncryptedStrings.Lookup(10380)}");
                }
                // A cursor equal to the one just sent would request the same page again, so it is
                // treated as a protocol error.
                if (next.Equals(cursor, StringComparison.Ordinal))
                {
                    return new OutcomeReport(ResponsePayload.ProtocolError, Array.Empty<ReportEntry>(), EncryptedStrings.Lookup(10381));
                }
                cursor = next;
            }

            return new OutcomeReport(ResponsePayload.ProtocolError, Array.Empty<ReportEntry>(), EncryptedStrings.Lookup(10382));
        }

        /// <summary>
        /// Sends a Restore request for the given vault entry id and returns the service response
        /// unchanged.
        /// </summary>
        internal async Task<ClientResponse> RemoveVaultEntryAsync(ReportEntry entry, CancellationToken cancellation)
        {
            ThrowIfDisposed();
            ArgumentNullException.ThrowIfNull(entry, EncryptedStrings.Lookup(9544));
            string requestId = Guid.NewGuid().ToString(EncryptedStrings.Lookup(764));
            var request = new ClientRequest(1, string.Concat(EncryptedStrings.Lookup(10383), requestId), string.Concat(EncryptedStrings.Lookup(10384), entry.VaultEntryId, EncryptedStrings.Lookup(8414), requestId), Inventory.VaultOperation.Restore, DateTimeOffset.UtcNow, true, null, entry.VaultEntryId, null);
            return await licenseService.SendRequestAsync(request, null, cancellation).ConfigureAwait(true);
        }

        /// <summary>
        /// Quarantine needs an exact identity from the evidence loader. Without one, an
        /// InvalidRequest response is built locally and nothing is sent.
        /// </summary>
        internal async Task<ClientResponse> CreateVaultEntryAsync(string identity, CancellationToken cancellation)
        {
            ThrowIfDisposed();
            LoadedEvidence loaded = await evidenceLoader.LoadAsync(identity, TimeSpan.FromSeconds(20), cancellation).ConfigureAwait(true);
            if (loaded.ExactIdentity is null)
            {
                string failedId = Guid.NewGuid().ToString(EncryptedStrings.Lookup(764));
                return new ClientResponse(1, string.Concat(EncryptedStrings.Lookup(10348), failedId), string.Concat(EncryptedStrings.Lookup(10349), failedId), ResponsePayload.InvalidRequest, DateTimeOffset.UtcNow, EncryptedStrings.Lookup(10350), null);
            }

            string requestId = Guid.NewGuid().ToString(EncryptedStrings.Lookup(764));
            var request = new ClientRequest(1, string.Concat(EncryptedStrings.Lookup(10348), requestId), string.Concat(EncryptedStrings.Lookup(10351), loaded.ExactIdentity.Sha256, EncryptedStrings.Lookup(8414), requestId), Inventory.VaultOperation.Quarantine, DateTimeOffset.UtcNow, true, loaded.ExactIdentity, null, null);
            // The canonical path from the loaded identity goes with the request, and the SHA-256
            // of the exact identity is part of its description.
            return await licenseService.SendRequestAsync(request, loaded.Identity.CanonicalPath, cancellation).ConfigureAwait(true);
        }

        /// <summary>
        /// Runs ListRuleFiles on the thread pool. The token also prevents the work from starting if
        /// it is already cancelled.
        /// </summary>
        internal Task<EntryListResult> RunAsync(bool strict, CancellationToken token)
        {
            ThrowIfDisposed();
            return Task.Run(() => ListRuleFiles(strict, token), token);
        }

        /// <summary>
        /// Returns the resolver's path made absolute. The alternate flag selects the resolver's
        /// second location.
        /// </summary>
        internal string ResolvePath(bool alternate)
        {
            ThrowIfDisposed();
            return Path.GetFullPath(pathResolver(alternate));
        }

        /// <summary>
        /// The default resolver builds a path under the local application data folder from two
        /// fixed segments and a leaf that depends on the flag.
        /// </summary>
        private static string DefaultDataRoot(bool alternate)
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), EncryptedStrings.Lookup(754), EncryptedStrings.Lookup(9886), alternate ? EncryptedStrings.Lookup(9888) : EncryptedStrings.Lookup(9887));
        }

        /// <summary>
        /// An offline client with a caller-supplied resolver gets a new temporary workspace under a
        /// unique GUID-named folder, so separate instances never share state. All other clients use
        /// the per-user default workspace.
        /// </summary>
        private static Workspace CreateWorkspace(bool offline, Func<bool, string>? pathResolver)
        {
            if (offline && pathResolver is not null)
            {
                // The result is discarded. Path.GetFullPath is called only so that an invalid
                // resolver path throws before the temporary workspace is created.
                _ = Path.GetFullPath(pathResolver(false));
                string root = Path.Combine(Path.GetTempPath(), string.Concat(EncryptedStrings.Lookup(9889), Guid.NewGuid().ToString(EncryptedStrings.Lookup(764))));
                return Workspace.Create(Path.Combine(root, EncryptedStrings.Lookup(8964)), Path.Combine(root, EncryptedStrings.Lookup(9890)), AppContext.BaseDirectory, EncryptedStrings.Lookup(9891));
            }

            using WindowsIdentity? identity = OperatingSystem.IsWindows() ? WindowsIdentity.GetCurrent(TokenAccessLevels.Query) : null;
            string? sid = OperatingSystem.IsWindows() ? identity!.User?.Value : Environment.UserName;
            // The per-user workspace is keyed by the current Windows account SID, or off Windows
            // by the user name. Construction fails if no SID is available.
            return sid is null ? throw new InvalidOperationException(EncryptedStrings.Lookup(9656)) : Workspace.CreateDefault(AppContext.BaseDirectory, sid);
        }

        private static bool IsFileAccessError(Exception exception) => exception is IOException or SecurityException or UnauthorizedAccessException or NotSupportedException;

        internal static IReadOnlyList<ExplanationGroup> ParseRuleEntries(string text) => CatalogReader.ParseGroups(text);

        internal static IReadOnlyList<FindingRecord> ParseRuleSources(string text) => CatalogReader.ParseItems(text);

        /// <summary>
        /// The first call releases owned resources and later calls return at once. The semaphores
        /// are disposed last, after the stores and lookups.
        /// </summary>
        public void Dispose()
        {
            if (disposed)
            {
                return;
            }

            disposed = true;
            // Throttle returns the publisher created in the constructor.
            Throttle.Dispose();
            sha256Lookup.Dispose();
            indicators.Dispose();
            documentStore.Dispose();
            evidenceArchive.Dispose();
            // The lookups are disposed under the gate so they cannot be swapped at the same moment.
            lock (lookupGate)
            {
                (lookup as IDisposable)?.Dispose();
                retiredLookups.ForEach(retired => (retired as IDisposable)?.Dispose());
            }
            indexGate.Dispose();
            ruleSetGate.Dispose();
        }

        /// <summary>
        /// Reads every descendant element that has one of two local names, at any depth. Elements
        /// with an empty id or summary are skipped, ids are de-duplicated without regard to case,
        /// and the first MaximumFeedItems are kept.
        /// </summary>
        private static AdvisoryReport ParseAdvisoryXml(ReadOnlyMemory<byte> content)
        {
            using var stream = new MemoryStream(content.ToArray(), writable: false);
            XmlReaderSettings settings = new();
            // DTDs are prohibited and no resolver is set, so external entities and references are
            // never fetched. The document is also limited to 1 MiB of characters.
            settings.DtdProcessing = DtdProcessing.Prohibit;
            settings.MaxCharactersInDocument = 1048576;
            settings.XmlResolver = null;
            using XmlReader reader = XmlReader.Create(stream, settings);
            // The query is lazy, so ToAdvisory runs only on elements reached before the cap. An
            // oversized field in any of those elements makes the whole feed throw.
            IEnumerable<Advisory> advisories = XDocument.Load(reader, LoadOptions.None).Descendants()
                .Where(IsFeedElement)
                .Select(ToAdvisory);
            List<Advisory> items = new(MaximumFeedItems);
            HashSet<string> seen = new(StringComparer.OrdinalIgnoreCase);
            foreach (Advisory item in advisories)
            {
                if (item.Id.Length != 0 && item.Summary.Length != 0 && seen.Add(item.Id))
                {
                    items.Add(item);
                    if (items.Count == MaximumFeedItems) break;
                }
            }
            return new AdvisoryReport(LookupOutcome.Succeeded, CoverageLevel.Partial, MatchVerdict.Informational, items);
        }

        private static bool IsFeedElement(XElement element)
        {
            return element.Name.LocalName.Equals(EncryptedStrings.Lookup(9955), StringComparison.OrdinalIgnoreCase)
                || element.Name.LocalName.Equals(EncryptedStrings.Lookup(9544), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The id falls back to a second child name when the first is empty. The timestamp is taken
        /// from the first child that parses, and if neither parses, the default DateTimeOffset
        /// value is used.
        /// </summary>
        private static Advisory ToAdvisory(XElement element)
        {
            string summary = ReadElement(element, EncryptedStrings.Lookup(8516), 512);
            string id = ReadElement(element, EncryptedStrings.Lookup(10313), 256);
            if (id.Length == 0)
            {
                id = ReadElement(element, EncryptedStrings.Lookup(453), 256);
            }
            DateTimeOffset published = (ParseTimestamp(ReadElement(element, EncryptedStrings.Lookup(8520), 128))
                ?? ParseTimestamp(ReadElement(element, EncryptedStrings.Lookup(8521), 128))).GetValueOrDefault();
            return new Advisory(id, published.ToUniversalTime(), summary, true);
        }

        /// <summary>
        /// Unlike the XML feed, one item with a missing id or summary fails the whole JSON feed,
        /// not just that item. Nesting is limited to 16 levels.
        /// </summary>
        private static AdvisoryReport ParseVulnerabilityJson(ReadOnlyMemory<byte> content)
        {
            using JsonDocument document = JsonDocument.Parse(content, new JsonDocumentOptions
            {
                MaxDepth = 16
            });
            // The root must have the expected property and it must be an array. Anything else
            // throws.
            if (!document.RootElement.TryGetProperty(EncryptedStrings.Lookup(9892), out JsonElement array) || array.ValueKind != JsonValueKind.Array)
            {
                throw new InvalidDataException(EncryptedStrings.Lookup(9893));
            }

            List<Advisory> list = [];
            HashSet<string> seen = new(StringComparer.OrdinalIgnoreCase);
            foreach (JsonElement item in array.EnumerateArray())
            {
                string id = ReadProperty(item, EncryptedStrings.Lookup(9894), 64);
                string summary = ReadProperty(item, EncryptedStrings.Lookup(9895), 512);
                DateTimeOffset added = ParseTimestamp(ReadProperty(item, EncryptedStrings.Lookup(9896), 64)).GetValueOrDefault();
                if (id.Length == 0 || summary.Length == 0)
                {
                    throw new InvalidDataException(EncryptedStrings.Lookup(9897));
                }

                if (seen.Add(id))
                {
                    list.Add(new Advisory(id, added.ToUniversalTime(), summary, true));
                    if (list.Count == MaximumFeedItems)
                    {
                        break;
                    }
                }
            }

            return new AdvisoryReport(LookupOutcome.Succeeded, CoverageLevel.Partial, MatchVerdict.Informational, list);
        }

        /// <summary>
        /// Takes the first child element whose local name matches without regard to case, and trims
        /// its text. A missing child gives an empty string. Values longer than maxLength or
        /// containing NUL throw.
        /// </summary>
        private static string ReadElement(XElement element, string name, int maxLength)
        {
            string value = element.Elements().FirstOrDefault(e => e.Name.LocalName.Equals(name, StringComparison.OrdinalIgnoreCase))?.Value.Trim() ?? string.Empty;
            return value.Length > maxLength || value.Any(c => c == '\0') ? throw new InvalidDataException(EncryptedStrings.Lookup(9898)) : value;
        }

        /// <summary>
        /// A missing or non-string property reads as empty. The same length and NUL limits as
        /// ReadElement apply.
        /// </summary>
        private static string ReadProperty(JsonElement element, string name, int maxLength)
        {
            string value = element.TryGetProperty(name, out JsonElement property) && property.ValueKind == JsonValueKind.String
                ? property.GetString()?.Trim() ?? string.Empty
                : string.Empty;
            return value.Length > maxLength || value.Any(c => c == '\0') ? throw new InvalidDataException(EncryptedStrings.Lookup(9898)) : value;
        }

        /// <summary>
        /// Text without an offset is taken as UTC. Unparseable or empty text gives null.
        /// </summary>
        private static DateTimeOffset? ParseTimestamp(string text)
        {
            return DateTimeOffset.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out DateTimeOffset value) ? value : null;
        }

        /// <summary>
        /// Spaces are removed first, then 2 to 4096 hex digits of even length are required, so at
        /// most 2048 bytes. For example, "0A 1B" becomes "0A1B", which gives the two bytes 0x0A and
        /// 0x1B.
        /// </summary>
        private static byte[] ParseHex(string text)
        {
            string compact = text.Replace(" ", string.Empty);
            int length = compact.Length;
            return length < 2 || length > 4096 || compact.Length % 2 != 0 || compact.Any(c => !Uri.IsHexDigit(c)) ? throw new InvalidDataException(EncryptedStrings.Lookup(9899)) : Convert.FromHexString(compact);
        }

        private static string NormalizeSha256(string text) => text == null || text.Length != 64 || text.Any(c => !Uri.IsHexDigit(c)) ? throw new InvalidDataException(EncryptedStrings.Lookup(9900)) : text.ToUpperInvariant();

        /// <summary>
        /// Builds a failed assessment with no coverage and an Inconclusive verdict. The caller's
        /// detail becomes the observation summary under the caller's observation id.
        /// </summary>
        private static ThreatAssessment CreateFailure(LookupOutcome outcome, string detail, string observationId) => new(outcome, CoverageLevel.None, MatchVerdict.Inconclusive, AlertMode.AlertOnly, false, new SingleItemCollection<Observation>(new Observation(observationId, EncryptedStrings.Lookup(9901), EncryptedStrings.Lookup(9902), DateTimeOffset.UtcNow, detail, false)));

        private void ThrowIfDisposed()
        {
            ObjectDisposedException.ThrowIf(disposed, this);
        }

        /// <summary>
        /// Loads the bundled database from the application folder together with updates from the
        /// rule store's external directory. It runs on the thread pool through GetRuleSetAsync.
        /// </summary>
        private SignatureDatabase LoadSignatureDatabase()
        {
            return SignatureDatabase.LoadWithUpdates(AppContext.BaseDirectory, ruleStore.GetExternalDirectory());
        }

        /// <summary>
        /// Offline provider that answers without any I/O. File hashes get Succeeded with Partial
        /// coverage, other kinds get Unavailable with no coverage, and the verdict is always
        /// Inconclusive. Its non-blank fields let it pass LookupIndicatorAsync's response checks.
        /// </summary>
        private sealed class OfflineLookupProvider : IIndicatorLookup
        {
            public Task<ProviderResponse> LookupAsync(LookupIndicator indicator, TimeSpan timeout, CancellationToken cancellation)
            {
                TimeoutValidator.EnsureValidTimeout(timeout);
                cancellation.ThrowIfCancellationRequested();
                bool fileHash = indicator.Kind == IndicatorType.FileHash;
                return Task.FromResult(new ProviderResponse(
                    fileHash ? LookupOutcome.Succeeded : LookupOutcome.Unavailable,
                    fileHash ? CoverageLevel.Partial : CoverageLevel.None,
                    MatchVerdict.Inconclusive,
                    EncryptedStrings.Lookup(10305),
                    EncryptedStrings.Lookup(10306),
                    $"{indicator.Kind}{EncryptedStrings.Lookup(8898)}{indicator.CanonicalIndicator}{EncryptedStrings.Lookup(10307)}",
                    ""));
            }
        }

        /// <summary>
        /// Offline downloader that serves fixed built-in bodies for the two feed URIs and throws
        /// for any other URI. It still checks cancellation, the timeout and maxBytes, the same
        /// limits a network download would be held to.
        /// </summary>
        private sealed class BundledDownloader : IContentDownloader
        {
            private static readonly byte[] Advisories = Encoding.UTF8.GetBytes(EncryptedStrings.Lookup(10310));
            private static readonly byte[] Vulnerabilities = Encoding.UTF8.GetBytes(EncryptedStrings.Lookup(10311));

            public Task<ReadOnlyMemory<byte>> GetAsync(Uri uri, string label, int maxBytes, TimeSpan timeout, CancellationToken cancellation)
            {
                cancellation.ThrowIfCancellationRequested();
                TimeoutValidator.EnsureValidTimeout(timeout);
                byte[] content;
                if (uri == FeedEndpoints.AdvisoriesUri)
                {
                    content = Advisories;
                }
                else if (uri == FeedEndpoints.KnownExploitedVulnerabilitiesUri)
                {
                    content = Vulnerabilities;
                }
                else
                {
                    throw new InvalidOperationException(EncryptedStrings.Lookup(10308));
                }

                // Enforces the caller's size limit so the bundled feeds stay within the limits the
                // fetch methods expect.
                if (content.Length > maxBytes)
                {
                    throw new InvalidDataException(EncryptedStrings.Lookup(10309));
                }
                return Task.FromResult<ReadOnlyMemory<byte>>(content);
            }
        }
    }
}
