using System.Net;
using System.Reflection;
using App.Resources;
using System.Net.Sockets;
using System.Text;
using ActivationClient;
using Inventory;
using Stubs;
using OperationOutcome = Inventory.OperationOutcome;

namespace Tests;

/// <summary>
/// The look-up jobs through the classes LookupClient runs them with, against the stand-in
/// provider and feed servers on this machine.
/// </summary>
[Collection("environment")]
public class LookupServiceTests
{
    /// <summary>
    /// This is 64 lowercase hex digits. A key in another shape is refused at construction.
    /// </summary>
    private const string ApiKey = "0123456789abcdef0123456789abcdef0123456789abcdef0123456789abcdef";
    /// <summary>
    /// The provider's table is keyed on upper case. The lookup below passes lower case, so
    /// CreateIndicator must bring it to the stored form.
    /// </summary>
    private static readonly string KnownHash = new('A', 64);

    private static int FreePort()
    {
        // Port 0 lets the system pick a free port. The listener stops at once so the server can
        // bind that port.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    private static LookupProviderServer StartProvider()
    {
        var server = new LookupProviderServer(FreePort(), ApiKey,
            new Dictionary<string, int> { ["files/" + KnownHash] = 12, ["domains/bad.example"] = 3 },
            new Dictionary<string, string[]> { ["files/" + KnownHash] = new[] { "Seen in a phishing kit.", "Drops a loader." } });
        // The client takes its base address from this variable. Tests in the "environment"
        // collection run one at a time, so they don't overwrite it for each other.
        Environment.SetEnvironmentVariable("LOOKUP_BASE_URI", server.BaseUri);
        return server;
    }

    [Fact]
    public async Task OnlineLookupUploadAndCommentsAnswerFromTheProvider()
    {
        using LookupProviderServer server = StartProvider();
        using var client = new VirusTotalClient(ApiKey, null);

        ProviderResponse known = await client.LookupAsync(IndicatorNormalizer.CreateIndicator(IndicatorType.FileHash, KnownHash.ToLowerInvariant()), TimeSpan.FromSeconds(10), CancellationToken.None);
        // Twelve detections give a match, with partial coverage.
        Assert.Equal((LookupOutcome.Succeeded, MatchVerdict.IndicatorMatch, CoverageLevel.Partial), (known.OperationStatus, known.Verdict, known.Coverage));
        Assert.Contains("12 engines", known.Summary);
        Assert.Contains("last_analysis_stats", known.RawJson);

        ProviderResponse unknown = await client.LookupAsync(IndicatorNormalizer.CreateIndicator(IndicatorType.Domain, "Quiet.Example."), TimeSpan.FromSeconds(10), CancellationToken.None);
        // An unlisted domain is still a successful lookup: Inconclusive, with no raw JSON. The
        // trailing dot and upper case are normalized away.
        Assert.Equal((LookupOutcome.Succeeded, MatchVerdict.Inconclusive, ""), (unknown.OperationStatus, unknown.Verdict, unknown.RawJson));

        string file = Path.Combine(Path.GetTempPath(), "upload-" + Guid.NewGuid().ToString("N") + ".bin");
        File.WriteAllText(file, "sample for upload");
        ProviderResponse upload = await client.UploadFileAsync(file, TimeSpan.FromSeconds(10), CancellationToken.None);
        Assert.Equal(LookupOutcome.Succeeded, upload.OperationStatus);
        Assert.Contains("submitted, analysis ", upload.Summary);
        string uploaded = Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(File.ReadAllBytes(file))).ToLowerInvariant();
        // The report for the upload is found under the lowercase SHA-256 of the file's bytes.
        ProviderResponse uploadedReport = await client.LookupAsync(new LookupIndicator(IndicatorType.FileHash, uploaded), TimeSpan.FromSeconds(10), CancellationToken.None);
        Assert.Contains("last_analysis_stats", uploadedReport.RawJson);
        // A missing file is reported as Unavailable, not thrown.
        Assert.Equal(LookupOutcome.Unavailable, (await client.UploadFileAsync(file + ".missing", TimeSpan.FromSeconds(10), CancellationToken.None)).OperationStatus);

        (LookupOutcome status, string text, _) = await client.GetCommentsAsync(new LookupIndicator(IndicatorType.FileHash, KnownHash), TimeSpan.FromSeconds(10), CancellationToken.None);
        Assert.Equal(LookupOutcome.Succeeded, status);
        Assert.Contains("Drops a loader.", text);
        (LookupOutcome unknownStatus, string unknownText, _) = await client.GetCommentsAsync(new LookupIndicator(IndicatorType.Domain, "quiet.example"), TimeSpan.FromSeconds(10), CancellationToken.None);
        Assert.Equal((LookupOutcome.Succeeded, ""), (unknownStatus, unknownText));

        using var wrongKey = new VirusTotalClient(new string('f', 64), null);
        ProviderResponse refused = await wrongKey.LookupAsync(new LookupIndicator(IndicatorType.FileHash, KnownHash), TimeSpan.FromSeconds(10), CancellationToken.None);
        // A key the provider rejects gives Unavailable, not an exception.
        Assert.Equal(LookupOutcome.Unavailable, refused.OperationStatus);
    }

    [Fact]
    public void MalformedKeysAndIndicatorsAreRefused()
    {
        Assert.Throws<InvalidDataException>(() => new VirusTotalClient("not-a-key", null));
        Assert.Throws<InvalidDataException>(() => IndicatorNormalizer.CreateIndicator(IndicatorType.Url, "ftp://files.example/x"));
        // 300 is above the largest octet, 255.
        Assert.Throws<InvalidDataException>(() => IndicatorNormalizer.CreateIndicator(IndicatorType.IpAddress, "300.1.1.1"));
        // Surrounding spaces are trimmed and the host is lower-cased.
        Assert.Equal("https://files.example/a", IndicatorNormalizer.CreateIndicator(IndicatorType.Url, " https://FILES.example/a ").CanonicalIndicator);
    }

    [Fact]
    public async Task SavedReportIsReadBack()
    {
        string directory = Path.Combine(Path.GetTempPath(), "reports-" + Guid.NewGuid().ToString("N"));
        using var archive = new EvidenceArchive(directory, 1, 1048576, 16777216);
        var assessment = new ThreatAssessment(LookupOutcome.Succeeded, CoverageLevel.Partial, MatchVerdict.IndicatorMatch, AlertMode.AlertOnly, false,
            new SingleItemCollection<Observation>(new Observation("sha256:" + KnownHash, "Local signatures", "scan", DateTimeOffset.UtcNow, "Matched a listed hash.", false)));
        var record = new ReportRecord(1, new string('c', 64), "Scans", DateTimeOffset.UtcNow, assessment);

        Assert.True(await archive.SaveAsync(record, CancellationToken.None));
        // Saving the same record again returns false and keeps a single copy.
        Assert.False(await archive.SaveAsync(record, CancellationToken.None));
        ReportRecord read = Assert.Single(await archive.LoadAsync(CancellationToken.None));
        Assert.Equal(("Scans", MatchVerdict.IndicatorMatch, "Matched a listed hash."), (read.Source, read.Result.Verdict, read.Result.Evidence[0].Summary));

        var other = new ReportRecord(1, new string('d', 64), "Scans", DateTimeOffset.UtcNow, assessment);
        // A second, different record throws instead of returning false.
        await Assert.ThrowsAsync<InvalidOperationException>(() => archive.SaveAsync(other, CancellationToken.None));
        // The identifier must be 64 characters long.
        Assert.Throws<InvalidDataException>(() => new ReportRecord(1, "short", "Scans", DateTimeOffset.UtcNow, assessment));
    }

    /// <summary>
    /// The feeds fetched through the downloader from approved endpoints within their limit, and
    /// the parsers LookupClient applies to them. The vulnerability feed's property names are
    /// hidden strings, so the document is written with the names the reader looks up; the
    /// advisory feed's element names are hidden strings that can't be XML names, so no advisory
    /// is found in it.
    /// </summary>
    [Fact]
    public async Task FeedsAreFetchedFromApprovedEndpointsWithinTheirLimitAndParsed()
    {
        // The second item repeats the first id in lower case. Only one item survives, the first,
        // so ids are compared without regard to case.
        string json = "{\"" + EncryptedStrings.Lookup(9892) + "\":[{\"" + EncryptedStrings.Lookup(9894) + "\":\"CVE-2026-0001\",\"" + EncryptedStrings.Lookup(9895) + "\":\"Remote code execution\",\""
            + EncryptedStrings.Lookup(9896) + "\":\"2026-11-02\"},{\"" + EncryptedStrings.Lookup(9894) + "\":\"cve-2026-0001\",\"" + EncryptedStrings.Lookup(9895) + "\":\"Duplicate\"}]}";
        byte[] xml = Encoding.UTF8.GetBytes("<rss><channel><item><title>Advisory</title></item></channel></rss>");
        using var server = new FeedServer(FreePort(), new Dictionary<string, byte[]> { ["advisories.xml"] = xml, ["known-exploited-vulnerabilities.json"] = Encoding.UTF8.GetBytes(json) });
        Environment.SetEnvironmentVariable("FEED_BASE_URI", server.BaseUri);
        using SecureDownloader downloader = SecureDownloader.Create();
        MethodInfo parseJson = typeof(LookupClient).GetMethod("ParseVulnerabilityJson", BindingFlags.NonPublic | BindingFlags.Static)!;
        MethodInfo parseXml = typeof(LookupClient).GetMethod("ParseAdvisoryXml", BindingFlags.NonPublic | BindingFlags.Static)!;

        ReadOnlyMemory<byte> advisories = await downloader.GetAsync(FeedEndpoints.AdvisoriesUri, "advisories", 1048576, TimeSpan.FromSeconds(10), CancellationToken.None);
        Assert.Equal(xml, advisories.ToArray());
        Assert.Empty(((AdvisoryReport)parseXml.Invoke(null, new object[] { advisories })!).Items);
        // A 64-byte limit is below the body size, so the download is refused.
        await Assert.ThrowsAsync<InvalidDataException>(() => downloader.GetAsync(FeedEndpoints.KnownExploitedVulnerabilitiesUri, "kev", 64, TimeSpan.FromSeconds(10), CancellationToken.None));
        // The same server, but a path outside the approved endpoints.
        await Assert.ThrowsAsync<InvalidOperationException>(() => downloader.GetAsync(new Uri(server.BaseUri + "other.xml"), "other", 4096, TimeSpan.FromSeconds(10), CancellationToken.None));

        ReadOnlyMemory<byte> body = await downloader.GetAsync(FeedEndpoints.KnownExploitedVulnerabilitiesUri, "kev", 4194304, TimeSpan.FromSeconds(10), CancellationToken.None);
        var report = (AdvisoryReport)parseJson.Invoke(null, new object[] { body })!;
        Advisory item = Assert.Single(report.Items);
        Assert.Equal(("CVE-2026-0001", new DateTimeOffset(2026, 11, 2, 0, 0, 0, TimeSpan.Zero)), (item.Id, item.PublishedAtUtc));
        // Reflection wraps the parser's throw. A document without the expected top-level property
        // is invalid.
        var malformed = Assert.Throws<TargetInvocationException>(() => parseJson.Invoke(null, new object[] { new ReadOnlyMemory<byte>(Encoding.UTF8.GetBytes("{\"items\":[]}")) }));
        Assert.IsType<InvalidDataException>(malformed.InnerException);
    }

    /// <summary>
    /// The broker exchange, with the broker's side played by a transport that hands out a
    /// challenge. The envelope's capability is a hidden string in LicenseService (9658) that
    /// SessionTicket compares with another (Inventory.Messages.Get(71)), so the envelope is
    /// refused before it is framed, and the refusal comes back as this request's own receipt.
    /// </summary>
    [Fact]
    public async Task RefusedEnvelopeBecomesAnInvalidRequestReceipt()
    {
        var request = new VaultRequest(1, "req-1", "idem-1", VaultOperation.ListVault, DateTimeOffset.UtcNow, true, null, null, new PageQuery(1, 64, null));
        var broker = new RecordingBroker(Array.Empty<byte>());
        var service = new LicenseService(broker, SystemClock.Instance, new ClientIdentity("S-1-5-21-1000", 1, true, "local", ""));

        CommandReceipt answer = await service.SendRequestAsync(request, null, CancellationToken.None);
        // The refusal echoes the request's own id and idempotency key.
        Assert.Equal((OperationOutcome.InvalidRequest, "req-1", "idem-1"), (answer.Outcome, answer.RequestId, answer.IdempotencyKey));
        // Sent stays null because the transport's transform never ran.
        Assert.Null(broker.Sent);
    }

    private sealed class RecordingBroker : IContentHasher
    {
        private readonly byte[] reply;

        public RecordingBroker(byte[] reply) => this.reply = reply;

        public byte[]? Sent { get; private set; }

        /// <summary>
        /// This plays the broker. It hands the transform a fixed challenge, keeps the bytes it
        /// returns, and answers with the preset reply.
        /// </summary>
        public Task<byte[]> ComputeHashAsync(Func<string, byte[]> transform, CancellationToken cancellationToken)
        {
            Sent = transform("challenge-1");
            return Task.FromResult(reply);
        }
    }
}
