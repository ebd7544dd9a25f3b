/*
 * Holds the immutable result of one completed command: identifiers, an outcome, a UTC completion
 * time, a message and, for successful commands only, a page of vault inventory. The constructor
 * runs every check before it assigns any field, so rejected input never yields a partly built
 * receipt. Equality, hashing and the text form walk the same seven fields in the same order. Clone
 * copies those fields through a private constructor without repeating the checks.
 */
namespace Inventory;

public sealed class CommandReceipt : System.IEquatable<CommandReceipt> {
    private readonly int _schemaVersion;
    private readonly string _requestId;
    private readonly string _idempotencyKey;
    private readonly OperationOutcome _outcome;
    private readonly System.DateTimeOffset _completedAtUtc;
    private readonly string _message;
    private readonly VaultPage _vaultInventory;

    /// <summary>
    /// Leads both Equals and GetHashCode, so a receipt's type is part of its identity as well as
    /// its field values.
    /// </summary>
    private System.Type EqualityContract => typeof(CommandReceipt);
    public CommandReceipt(int schemaVersion, string requestId, string idempotencyKey, OperationOutcome outcome, System.DateTimeOffset completedAtUtc, string message, VaultPage vaultInventory = null)
  {
    Guard.RequireOne(schemaVersion);
    Guard.RequireSimpleText(requestId, Messages.Get(37));
    Guard.RequireSimpleText(idempotencyKey, Messages.Get(38));
    Guard.RequireDefined<OperationOutcome>(outcome, Messages.Get(61));
    Guard.RequireUtc(completedAtUtc, Messages.Get(62));
    Guard.RequireNonBlank(message, Messages.Get(63));
    // An inventory page may only accompany a Succeeded outcome. A null page is accepted with any
    // outcome. A non-null page with any other outcome throws before any field is set.
    if ((object) vaultInventory != null && outcome != OperationOutcome.Succeeded)
      throw new System.ArgumentException(Messages.Get(64), Messages.Get(65));
    this._schemaVersion = schemaVersion;
    this._requestId = requestId;
    this._idempotencyKey = idempotencyKey;
    this._outcome = outcome;
    this._completedAtUtc = completedAtUtc;
    this._message = message;
    this._vaultInventory = vaultInventory;
  }

  public int SchemaVersion => this._schemaVersion;

  public string RequestId => this._requestId;

  public string IdempotencyKey => this._idempotencyKey;

  public OperationOutcome Outcome => this._outcome;

  public System.DateTimeOffset CompletedAtUtc => this._completedAtUtc;

  public string Message => this._message;

  public VaultPage VaultInventory => this._vaultInventory;

  public override string ToString()
  {
    System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
    stringBuilder.Append(Messages.Get(66));
    stringBuilder.Append(Messages.Get(6));
    // PrintMembers returns true unconditionally, so a space always separates the last member from
    // the closing brace.
    if (this.PrintMembers(stringBuilder))
      stringBuilder.Append(' ');
    stringBuilder.Append('}');
    return stringBuilder.ToString();
  }

  private bool PrintMembers(System.Text.StringBuilder builder)
  {
    // Throws InsufficientExecutionStackException when the stack is nearly exhausted, before the
    // nested inventory page text is built.
    System.Runtime.CompilerServices.RuntimeHelpers.EnsureSufficientExecutionStack();
    builder.Append(Messages.Get(30));
    builder.Append(this.SchemaVersion.ToString());
    builder.Append(Messages.Get(48));
    builder.Append(this.RequestId);
    builder.Append(Messages.Get(49));
    builder.Append(this.IdempotencyKey);
    builder.Append(Messages.Get(67));
    builder.Append(this.Outcome.ToString());
    builder.Append(Messages.Get(68));
    builder.Append(this.CompletedAtUtc.ToString());
    builder.Append(Messages.Get(69));
    builder.Append(this.Message);
    builder.Append(Messages.Get(70));
    // Appended as an object, so the page's own ToString supplies the text, and a null page adds
    // nothing after its label.
    builder.Append(this.VaultInventory);
    return true;
  }

  public static bool operator !=(CommandReceipt left, CommandReceipt right) => !(left == right);

  public static bool operator ==(CommandReceipt left, CommandReceipt right)
  {
    // Operands with the same reference, including two nulls, are equal. A null left operand with a
    // non-null right one is unequal. Otherwise Equals decides.
    return (object) left != (object) right ? (object) left != null && left.Equals(right) : true;
  }

  public override int GetHashCode()
  {
    // Starts from the type's hash and folds in each field as hash * -1521134295 + fieldHash, in
    // the same order Equals compares them. Intermediate products overflow and wrap under C#'s
    // default unchecked arithmetic.
    return ((((((System.Collections.Generic.EqualityComparer<System.Type>.Default.GetHashCode(this.EqualityContract) * -1521134295 + System.Collections.Generic.EqualityComparer<int>.Default.GetHashCode(this._schemaVersion)) * -1521134295 + System.Collections.Generic.EqualityComparer<string>.Default.GetHashCode(this._requestId)) * -1521134295 + System.Collections.Generic.EqualityComparer<string>.Default.GetHashCode(this._idempotencyKey)) * -1521134295 + System.Collections.Generic.EqualityComparer<OperationOutcome>.Default.GetHashCode(this._outcome)) * -1521134295 + System.Collections.Generic.EqualityComparer<System.DateTimeOffset>.Default.GetHashCode(this._completedAtUtc)) * -1521134295 + System.Collections.Generic.EqualityComparer<string>.Default.GetHashCode(this._message)) * -1521134295 + System.Collections.Generic.EqualityComparer<VaultPage>.Default.GetHashCode(this._vaultInventory);
  }

  public override bool Equals(object obj) => this.Equals(obj as CommandReceipt);

    public bool Equals(CommandReceipt other)
    {
        if ((object) this == (object) other)
            return true;
        // Strings match ordinally and case-sensitively. Timestamps match when they denote the same
        // instant. The inventory page uses whatever equality VaultPage defines.
        return (object) other != null && this.EqualityContract == other.EqualityContract && System.Collections.Generic.EqualityComparer<int>.Default.Equals(this._schemaVersion, other._schemaVersion) && System.Collections.Generic.EqualityComparer<string>.Default.Equals(this._requestId, other._requestId) && System.Collections.Generic.EqualityComparer<string>.Default.Equals(this._idempotencyKey, other._idempotencyKey) && System.Collections.Generic.EqualityComparer<OperationOutcome>.Default.Equals(this._outcome, other._outcome) && System.Collections.Generic.EqualityComparer<System.DateTimeOffset>.Default.Equals(this._completedAtUtc, other._completedAtUtc) && System.Collections.Generic.EqualityComparer<string>.Default.Equals(this._message, other._message) && System.Collections.Generic.EqualityComparer<VaultPage>.Default.Equals(this._vaultInventory, other._vaultInventory);
    }

    /// <summary>
    /// The new receipt holds the same field values and shares the same inventory page reference.
    /// </summary>
    public CommandReceipt Clone() => new CommandReceipt(this);

  /// <summary>
  /// Skips the public constructor's checks, because the source receipt already passed them.
  /// </summary>
  private CommandReceipt(CommandReceipt original)
  {
    this._schemaVersion = original._schemaVersion;
    this._requestId = original._requestId;
    this._idempotencyKey = original._idempotencyKey;
    this._outcome = original._outcome;
    this._completedAtUtc = original._completedAtUtc;
    this._message = original._message;
    this._vaultInventory = original._vaultInventory;
  }
}
