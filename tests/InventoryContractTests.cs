using Inventory;

namespace Tests;

/// <summary>
/// The broker contracts' rules and their length-prefixed framing.
/// </summary>
public class InventoryContractTests
{
    /// <summary>
    /// The default page is page 1 with 10 items. The read-back test checks for that 10 after the
    /// round trip.
    /// </summary>
    private static VaultRequest ListRequest(PageQuery? page = null) =>
        new(1, "req-1", "idem-1", VaultOperation.ListVault, DateTimeOffset.UtcNow, false, null, null, page ?? new PageQuery(1, 10, null));

    /// <summary>
    /// Only the protocol version and the target path vary, so each refusal test trips exactly one
    /// of the ticket's checks.
    /// </summary>
    private static SessionTicket Ticket(VaultRequest request, int protocolVersion = 1, string? targetPath = null) =>
        new(1, ReleaseInfo.Default.Product, ReleaseInfo.Default.Version, ReleaseInfo.Default.ReleaseChannel, protocolVersion,
            Messages.Get(71), "corr-1", "nonce-1", DateTimeOffset.UtcNow, "S-1-5-21-1000", 1, true, "session-token", targetPath, request);

    [Fact]
    public async Task TicketIsFramedAndReadBack()
    {
        SessionTicket ticket = Ticket(ListRequest());
        using var stream = new MemoryStream();
        await LengthPrefixedText.WriteValueAsync(stream, ticket, CancellationToken.None);

        byte[] frame = stream.ToArray();
        // The first 4 bytes hold the body length in the machine's byte order (BitConverter). The
        // length excludes the header itself, so it equals the frame length minus 4.
        Assert.Equal(frame.Length - 4, BitConverter.ToInt32(frame, 0));
        // Writing leaves the position at the end, and reading starts from the current position.
        stream.Position = 0;
        SessionTicket read = await LengthPrefixedText.ReadValueAsync(stream, CancellationToken.None);
        Assert.Equal("corr-1", read.CorrelationId);
        Assert.Equal(VaultOperation.ListVault, read.Request.Operation);
        Assert.Equal(10, read.Request.VaultPage!.MaximumItems);

        // An empty text is a legal frame: a zero length with no body reads back as "".
        using var empty = new MemoryStream();
        await LengthPrefixedText.WriteTextAsync(empty, "", CancellationToken.None);
        empty.Position = 0;
        Assert.Equal("", await LengthPrefixedText.ReadTextAsync(empty, CancellationToken.None));
    }

    [Fact]
    public void TicketRefusesAnotherProtocolAndARestoreWithoutTarget()
    {
        // Any protocol version other than 1 is refused.
        Assert.Throws<ArgumentException>(() => Ticket(ListRequest(), protocolVersion: 2));
        // A Restore without a target path is refused once wrapped in a ticket. A ListVault with a
        // target path is refused too, as the next check shows.
        var restore = new VaultRequest(1, "req-2", "idem-2", VaultOperation.Restore, DateTimeOffset.UtcNow, true, null, "entry-1");
        Assert.Throws<ArgumentException>(() => Ticket(restore));
        Assert.Throws<ArgumentException>(() => Ticket(ListRequest(), targetPath: Path.GetTempPath()));
    }

    [Fact]
    public void RequestAndPageRulesFollowTheOperation()
    {
        // Quarantine is refused when both trailing arguments are null.
        Assert.Throws<ArgumentException>(() => new VaultRequest(1, "req-3", "idem-3", VaultOperation.Quarantine, DateTimeOffset.UtcNow, false, null, null));
        // A page is refused on GetStatus.
        Assert.Throws<ArgumentException>(() => new VaultRequest(1, "req-4", "idem-4", VaultOperation.GetStatus, DateTimeOffset.UtcNow, false, null, null, new PageQuery(1, 5, null)));
        // This has two faults: spaces in the request id and a +2h offset instead of UTC. Either
        // one throws, so this does not show which check fired.
        Assert.Throws<ArgumentException>(() => new VaultRequest(1, "req 5 ", "idem-5", VaultOperation.GetStatus, DateTimeOffset.Now.ToOffset(TimeSpan.FromHours(2)), false, null, null));
        // 65 is one past the item ceiling; the broker exchange test uses 64 without a throw.
        Assert.Throws<ArgumentOutOfRangeException>(() => new PageQuery(1, 65, null));
        // A first argument other than 1 is out of range.
        Assert.Throws<ArgumentOutOfRangeException>(() => new PageQuery(2, 5, null));
    }

    [Fact]
    public async Task ReceiptCarriesAPageOnlyOnSuccessAndIsFramed()
    {
        var page = new VaultPage(1, Array.Empty<QuarantineRecord>(), null);
        // A receipt that did not succeed may not carry a page.
        Assert.Throws<ArgumentException>(() => new CommandReceipt(1, "req-1", "idem-1", OperationOutcome.InvalidRequest, DateTimeOffset.UtcNow, "refused", page));

        var receipt = new CommandReceipt(1, "req-1", "idem-1", OperationOutcome.Succeeded, DateTimeOffset.UtcNow, "listed", page);
        using var stream = new MemoryStream();
        await LengthPrefixedText.WriteEntryAsync(stream, receipt, CancellationToken.None);
        stream.Position = 0;
        CommandReceipt read = await LengthPrefixedText.ReadEntryAsync(stream, CancellationToken.None);
        Assert.Equal(OperationOutcome.Succeeded, read.Outcome);
        // An empty page comes back as an empty entry list, not null.
        Assert.Empty(read.VaultInventory.Entries);
    }

    [Fact]
    public async Task FramingRejectsOversizedTruncatedAndMalformedFrames()
    {
        // The header alone claims 65,537 bytes, one past 64 KiB. It is refused with no body
        // present.
        var oversized = new MemoryStream(BitConverter.GetBytes(64 * 1024 + 1));
        await Assert.ThrowsAsync<InvalidDataException>(() => LengthPrefixedText.ReadTextAsync(oversized, CancellationToken.None));

        // The header claims 10 bytes but only one follows. A short body is reported as
        // InvalidDataException, not end of stream.
        var truncated = new MemoryStream(new byte[] { 10, 0, 0, 0, (byte)'{' });
        await Assert.ThrowsAsync<InvalidDataException>(() => LengthPrefixedText.ReadTextAsync(truncated, CancellationToken.None));

        // The framing and JSON are sound, but the empty RequestId breaks the receipt's own rules.
        // DecodeEntry reports that as InvalidDataException as well.
        byte[] json = System.Text.Encoding.UTF8.GetBytes("{\"SchemaVersion\":1,\"RequestId\":\"\"}");
        byte[] frame = BitConverter.GetBytes(json.Length).Concat(json).ToArray();
        Assert.Throws<InvalidDataException>(() => LengthPrefixedText.DecodeEntry(frame));
    }

    [Fact]
    public void PathRulesRejectHiddenCharactersAndNonCanonicalText()
    {
        PathValidator.ValidateText("vault/objects", "path");
        // U+200B is a zero-width space.
        Assert.Throws<ArgumentException>(() => PathValidator.ValidateText("vault\u200B/objects", "path"));
        // A lone high surrogate is not valid UTF-16.
        Assert.Throws<ArgumentException>(() => PathValidator.ValidateText("vault\uD800", "path"));
        // An "e" followed by a combining acute is not the composed form, so it is refused.
        Assert.Throws<ArgumentException>(() => PathValidator.ValidateText("cafe\u0301", "path"));
    }

    /// <summary>
    /// Roots must be absolute; valid roots reach the manifest identifier, whose required prefix
    /// and parts are hidden strings (Contracts.cs IdentifierValidator), so the layout stops there
    /// and its entries are checked through its private constructor.
    /// </summary>
    [Fact]
    public void StorageLayoutChecksRootsThenStopsAtTheHiddenManifestPrefix()
    {
        string root = Path.Combine(Path.GetTempPath(), "layout");
        // The vault root is relative. ParamName tells which argument failed.
        var relative = Assert.Throws<ArgumentException>(() => StorageLayout.Create("vault", Path.Combine(root, "app"), Path.Combine(root, "staging"), "m"));
        Assert.Equal(Messages.Get(166), relative.ParamName);

        var manifest = Assert.Throws<ArgumentException>(() => StorageLayout.Create(Path.Combine(root, "vault"), Path.Combine(root, "app"), Path.Combine(root, "staging"), "manifest-1-2-3"));
        Assert.Equal(Messages.Get(165), manifest.ParamName);

        // Past the hidden prefix, through the layout's own constructor: the indicator areas lie
        // below the application root, and a vault entry below the vault root.
        var flags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
        var layout = (StorageLayout)typeof(StorageLayout).GetConstructors(flags).Single(constructor => constructor.GetParameters().Length == 4)
            .Invoke(new object[] { Path.Combine(root, "vault"), Path.Combine(root, "app"), Path.Combine(root, "staging"), "manifest" });
        // The trailing separator keeps a sibling folder such as "app2" from passing the prefix
        // check.
        Assert.All(layout.Entries, entry => Assert.StartsWith(Path.Combine(root, "app") + Path.DirectorySeparatorChar, entry.AbsolutePath));
        var vaultEntry = new FileEntry(ManifestArea.FileIndicators, CategoryKind.UserIndicators, "objects", true, false, AccessExpectation.CurrentUser, AuthorityLevel.User);
        var resolved = (ManifestEntry)typeof(StorageLayout).GetMethod("Record", flags)!.Invoke(layout, new object[] { vaultEntry })!;
        // The file path joins the vault root with "objects". The manifest prefix uses "/" whatever
        // the platform's separator.
        Assert.Equal((Path.Combine(root, "vault", "objects"), Messages.Get(168) + "/objects"), (resolved.AbsolutePath, resolved.ManifestPrefix));
    }
}
