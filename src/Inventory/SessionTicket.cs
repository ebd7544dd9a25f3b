/*
 * Carries one validated request for a vault session: release identity, protocol and capability
 * values, client and server identifiers, the requested VaultRequest and, for restores only, a
 * destination path. The constructor rejects any ticket whose product, version, channel, protocol
 * or capability differ from the expected values, then checks the identifiers, timestamp, session
 * id and request. A Restore must name a fully qualified target path that has no stray colons and
 * no reserved segment names, which ContainsReservedSegment screens. Every other operation must
 * leave the path null. Equality, hashing and text output cover all fifteen fields in one order.
 */
namespace Inventory;

public sealed class SessionTicket : System.IEquatable<SessionTicket> {
    private readonly int _schemaVersion;
    private readonly string _product;
    private readonly string _productVersion;
    private readonly string _releaseChannel;
    private readonly int _protocolVersion;
    private readonly string _capability;
    private readonly string _correlationId;
    private readonly string _clientNonce;
    private readonly System.DateTimeOffset _issuedAtUtc;
    private readonly string _actorSid;
    private readonly int _sessionId;
    private readonly bool _osAuthenticated;
    private readonly string _serverSessionToken;
    private readonly string _targetPath;
    private readonly VaultRequest _request;

    private System.Type EqualityContract => typeof(SessionTicket);
    public SessionTicket(
      int schemaVersion,
      string product,
      string productVersion,
      string releaseChannel,
      int protocolVersion,
      string capability,
      string correlationId,
      string clientNonce,
      System.DateTimeOffset issuedAtUtc,
      string actorSid,
      int sessionId,
      bool osAuthenticated,
      string serverSessionToken,
      string targetPath,
      VaultRequest request)
  {
    Guard.RequireOne(schemaVersion);
    // Product, version and channel must equal ReleaseInfo.Default exactly, by ordinal string
    // comparison. All five identity mismatches share one message, so the error does not name the
    // value that differed.
    if (product != ReleaseInfo.Default.Product)
      throw new System.ArgumentException(Messages.Get(72));
    if (productVersion != ReleaseInfo.Default.Version)
      throw new System.ArgumentException(Messages.Get(72));
    if (releaseChannel != ReleaseInfo.Default.ReleaseChannel)
      throw new System.ArgumentException(Messages.Get(72));
    // Only protocol version 1 is accepted; 0, 2 or any other value is rejected.
    if (protocolVersion != 1)
      throw new System.ArgumentException(Messages.Get(72));
    // The capability must equal one fixed entry from the Messages table.
    if (capability != Messages.Get(71))
      throw new System.ArgumentException(Messages.Get(72));
    Guard.RequireSimpleText(correlationId, Messages.Get(73));
    Guard.RequireSimpleText(clientNonce, Messages.Get(74));
    Guard.RequireUtc(issuedAtUtc, Messages.Get(75));
    Guard.RequireSimpleText(actorSid, Messages.Get(76));
    Guard.RequireSimpleText(serverSessionToken, Messages.Get(77));
    // Zero is a valid session id; only negative values are rejected.
    if (sessionId < 0)
      throw new System.ArgumentOutOfRangeException(Messages.Get(78));
    // The request must be present, because its Operation decides next whether a target path is
    // required or forbidden.
    System.ArgumentNullException.ThrowIfNull(request, Messages.Get(79));
    // A Restore needs a valid target path. Every other operation must pass null, and even an empty
    // string then throws.
    if (request.Operation == VaultOperation.Restore)
    {
      // A restore path must be non-blank, at most 32767 characters, fully qualified, and have no
      // colon from index 3 on. For example, C:\data\file.txt passes because its only colon sits at
      // index 1. C:\data\a:b fails on the colon at index 9.
      if (string.IsNullOrWhiteSpace(targetPath) || targetPath.Length > 32767 || !System.IO.Path.IsPathFullyQualified(targetPath) || targetPath.IndexOf(':', 3) >= 0 || SessionTicket.ContainsReservedSegment(targetPath))
        throw new System.ArgumentException(Messages.Get(80), Messages.Get(81));
    }
    else if (targetPath != null)
      throw new System.ArgumentException(Messages.Get(82), Messages.Get(81));
    this._schemaVersion = schemaVersion;
    this._product = product;
    this._productVersion = productVersion;
    this._releaseChannel = releaseChannel;
    this._protocolVersion = protocolVersion;
    this._capability = capability;
    this._correlationId = correlationId;
    this._clientNonce = clientNonce;
    this._issuedAtUtc = issuedAtUtc;
    this._actorSid = actorSid;
    this._sessionId = sessionId;
    this._osAuthenticated = osAuthenticated;
    this._serverSessionToken = serverSessionToken;
    this._targetPath = targetPath;
    this._request = request;
  }

    /// <summary>
    /// Reports whether any segment after the first names a reserved entry. Forward slashes are
    /// treated as backslashes, and empty segments from doubled separators are dropped. The first
    /// segment, such as the drive part of C:\x, is skipped.
    /// </summary>
    private static bool ContainsReservedSegment(string path)
    {
        foreach (string segment in System.Linq.Enumerable.Skip<string>(path.Replace('/', '\\').Split('\\', System.StringSplitOptions.RemoveEmptyEntries), 1))
        {
            // These two names must match the whole segment exactly and case-sensitively, before
            // any base-name trimming.
            if (segment == Messages.Get(83) || segment == Messages.Get(84))
                return true;
            // The base name is the text before the first dot, with trailing spaces removed. For
            // example, a segment "abc .txt" is judged as "abc", so extensions never hide a
            // reserved name.
            string baseName = segment.Split('.')[0].TrimEnd(' ', '.');
            if (baseName.Equals(Messages.Get(85), System.StringComparison.OrdinalIgnoreCase)
                || baseName.Equals(Messages.Get(86), System.StringComparison.OrdinalIgnoreCase)
                || baseName.Equals(Messages.Get(87), System.StringComparison.OrdinalIgnoreCase)
                || baseName.Equals(Messages.Get(88), System.StringComparison.OrdinalIgnoreCase))
                return true;
            // A base name of exactly four characters that starts with either prefix counts as
            // reserved only when its fourth character is 1 through 9. A '0' or a letter in that
            // position passes.
            if (baseName.Length == 4 && (baseName.StartsWith(Messages.Get(89), System.StringComparison.OrdinalIgnoreCase) || baseName.StartsWith(Messages.Get(90), System.StringComparison.OrdinalIgnoreCase)))
            {
                char digit = baseName[3];
                if (digit >= '1' && digit <= '9')
                    return true;
            }
        }
        // Reached only when no segment matched, including a path that has nothing after its root.
        return false;
    }

  public int SchemaVersion => this._schemaVersion;

  public string Product => this._product;

  public string ProductVersion => this._productVersion;

  public string ReleaseChannel => this._releaseChannel;

  public int ProtocolVersion => this._protocolVersion;

  public string Capability => this._capability;

  public string CorrelationId => this._correlationId;

  public string ClientNonce => this._clientNonce;

  public System.DateTimeOffset IssuedAtUtc => this._issuedAtUtc;

  public string ActorSid => this._actorSid;

  public int SessionId => this._sessionId;

  public bool OsAuthenticated => this._osAuthenticated;

  public string ServerSessionToken => this._serverSessionToken;

  public string TargetPath => this._targetPath;

  public VaultRequest Request => this._request;

  public override string ToString()
  {
    System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
    stringBuilder.Append(Messages.Get(91));
    stringBuilder.Append(Messages.Get(6));
    if (this.PrintMembers(stringBuilder))
      stringBuilder.Append(' ');
    stringBuilder.Append('}');
    return stringBuilder.ToString();
  }

  private bool PrintMembers(System.Text.StringBuilder builder)
  {
    // Throws InsufficientExecutionStackException near stack exhaustion, before the nested Request
    // text is built.
    System.Runtime.CompilerServices.RuntimeHelpers.EnsureSufficientExecutionStack();
    builder.Append(Messages.Get(30));
    builder.Append(this.SchemaVersion.ToString());
    builder.Append(Messages.Get(92));
    builder.Append(this.Product);
    builder.Append(Messages.Get(93));
    builder.Append(this.ProductVersion);
    builder.Append(Messages.Get(10));
    builder.Append(this.ReleaseChannel);
    builder.Append(Messages.Get(94));
    builder.Append(this.ProtocolVersion.ToString());
    builder.Append(Messages.Get(95));
    builder.Append(this.Capability);
    builder.Append(Messages.Get(96));
    builder.Append(this.CorrelationId);
    builder.Append(Messages.Get(97));
    builder.Append(this.ClientNonce);
    builder.Append(Messages.Get(98));
    builder.Append(this.IssuedAtUtc.ToString());
    builder.Append(Messages.Get(99));
    builder.Append(this.ActorSid);
    builder.Append(Messages.Get(100));
    builder.Append(this.SessionId.ToString());
    builder.Append(Messages.Get(101));
    builder.Append(this.OsAuthenticated.ToString());
    builder.Append(Messages.Get(102));
    builder.Append(this.ServerSessionToken);
    builder.Append(Messages.Get(103));
    // TargetPath is null for non-restore tickets, so in that case nothing follows its label.
    builder.Append(this.TargetPath);
    builder.Append(Messages.Get(104));
    // Appended as an object, so VaultRequest's own ToString supplies the text.
    builder.Append(this.Request);
    return true;
  }

  public static bool operator !=(SessionTicket left, SessionTicket right) => !(left == right);

  public static bool operator ==(SessionTicket left, SessionTicket right)
  {
    // Operands with the same reference, including two nulls, are equal. A null left operand with a
    // non-null right one is not. Otherwise Equals decides.
    return (object) left != (object) right ? (object) left != null && left.Equals(right) : true;
  }

  public override int GetHashCode()
  {
    // Combines the type hash and all fifteen fields with the -1521134295 multiplier, in the order
    // Equals checks them, wrapping on overflow under unchecked arithmetic. Equal tickets therefore
    // always hash equally.
    return ((((((((((((((System.Collections.Generic.EqualityComparer<System.Type>.Default.GetHashCode(this.EqualityContract) * -1521134295 + System.Collections.Generic.EqualityComparer<int>.Default.GetHashCode(this._schemaVersion)) * -1521134295 + System.Collections.Generic.EqualityComparer<string>.Default.GetHashCode(this._product)) * -1521134295 + System.Collections.Generic.EqualityComparer<string>.Default.GetHashCode(this._productVersion)) * -1521134295 + System.Collections.Generic.EqualityComparer<string>.Default.GetHashCode(this._releaseChannel)) * -1521134295 + System.Collections.Generic.EqualityComparer<int>.Default.GetHashCode(this._protocolVersion)) * -1521134295 + System.Collections.Generic.EqualityComparer<string>.Default.GetHashCode(this._capability)) * -1521134295 + System.Collections.Generic.EqualityComparer<string>.Default.GetHashCode(this._correlationId)) * -1521134295 + System.Collections.Generic.EqualityComparer<string>.Default.GetHashCode(this._clientNonce)) * -1521134295 + System.Collections.Generic.EqualityComparer<System.DateTimeOffset>.Default.GetHashCode(this._issuedAtUtc)) * -1521134295 + System.Collections.Generic.EqualityComparer<string>.Default.GetHashCode(this._actorSid)) * -1521134295 + System.Collections.Generic.EqualityComparer<int>.Default.GetHashCode(this._sessionId)) * -1521134295 + System.Collections.Generic.EqualityComparer<bool>.Default.GetHashCode(this._osAuthenticated)) * -1521134295 + System.Collections.Generic.EqualityComparer<string>.Default.GetHashCode(this._serverSessionToken)) * -1521134295 + System.Collections.Generic.EqualityComparer<string>.Default.GetHashCode(this._targetPath)) * -1521134295 + System.Collections.Generic.EqualityComparer<VaultRequest>.Default.GetHashCode(this._request);
  }

  public override bool Equals(object obj) => this.Equals(obj as SessionTicket);

    public bool Equals(SessionTicket other)
    {
        if ((object) this == (object) other)
            return true;
        // Strings, including the session token and target path, compare ordinally and
        // case-sensitively. issuedAtUtc matches by instant. The request uses VaultRequest's own
        // equality.
        return (object) other != null && this.EqualityContract == other.EqualityContract && System.Collections.Generic.EqualityComparer<int>.Default.Equals(this._schemaVersion, other._schemaVersion) && System.Collections.Generic.EqualityComparer<string>.Default.Equals(this._product, other._product) && System.Collections.Generic.EqualityComparer<string>.Default.Equals(this._productVersion, other._productVersion) && System.Collections.Generic.EqualityComparer<string>.Default.Equals(this._releaseChannel, other._releaseChannel) && System.Collections.Generic.EqualityComparer<int>.Default.Equals(this._protocolVersion, other._protocolVersion) && System.Collections.Generic.EqualityComparer<string>.Default.Equals(this._capability, other._capability) && System.Collections.Generic.EqualityComparer<string>.Default.Equals(this._correlationId, other._correlationId) && System.Collections.Generic.EqualityComparer<string>.Default.Equals(this._clientNonce, other._clientNonce) && System.Collections.Generic.EqualityComparer<System.DateTimeOffset>.Default.Equals(this._issuedAtUtc, other._issuedAtUtc) && System.Collections.Generic.EqualityComparer<string>.Default.Equals(this._actorSid, other._actorSid) && System.Collections.Generic.EqualityComparer<int>.Default.Equals(this._sessionId, other._sessionId) && System.Collections.Generic.EqualityComparer<bool>.Default.Equals(this._osAuthenticated, other._osAuthenticated) && System.Collections.Generic.EqualityComparer<string>.Default.Equals(this._serverSessionToken, other._serverSessionToken) && System.Collections.Generic.EqualityComparer<string>.Default.Equals(this._targetPath, other._targetPath) && System.Collections.Generic.EqualityComparer<VaultRequest>.Default.Equals(this._request, other._request);
    }

    /// <summary>
    /// Returns a new ticket with the same field values, sharing the same VaultRequest reference.
    /// </summary>
    public SessionTicket Clone() => new SessionTicket(this);

  /// <summary>
  /// Copies fields from a ticket that already passed the public constructor, so the release, path
  /// and identifier checks are not repeated.
  /// </summary>
  private SessionTicket(SessionTicket original)
  {
    this._schemaVersion = original._schemaVersion;
    this._product = original._product;
    this._productVersion = original._productVersion;
    this._releaseChannel = original._releaseChannel;
    this._protocolVersion = original._protocolVersion;
    this._capability = original._capability;
    this._correlationId = original._correlationId;
    this._clientNonce = original._clientNonce;
    this._issuedAtUtc = original._issuedAtUtc;
    this._actorSid = original._actorSid;
    this._sessionId = original._sessionId;
    this._osAuthenticated = original._osAuthenticated;
    this._serverSessionToken = original._serverSessionToken;
    this._targetPath = original._targetPath;
    this._request = original._request;
  }
}
