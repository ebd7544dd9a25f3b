/*
 * Describes one request for a page of entries: a schema version, a page size from 1 to 64, and an
 * optional entry id to continue after. The constructor validates before it assigns any field.
 * Equality, hashing and text output cover the same three fields in order, while Clone copies them
 * without re-checking.
 */
namespace Inventory;

public sealed class PageQuery : System.IEquatable<PageQuery> {
    private readonly int _schemaVersion;
    private readonly int _maximumItems;
    private readonly string _afterEntryId;

    private System.Type EqualityContract => typeof(PageQuery);
      public PageQuery(int schemaVersion, int maximumItems, string afterEntryId)
  {
    Guard.RequireOne(schemaVersion);
    // The size range is inclusive: 1 and 64 pass, while 0 or 65 throw ArgumentOutOfRangeException.
    // This happens before afterEntryId is examined, so a bad size is always the error that gets
    // reported.
    if (maximumItems >= 1 && maximumItems <= 64)
    {
      Guard.RequireIfPresent(afterEntryId, Messages.Get(57));
      this._schemaVersion = schemaVersion;
      this._maximumItems = maximumItems;
      this._afterEntryId = afterEntryId;
    }
    else
      throw new System.ArgumentOutOfRangeException(Messages.Get(56));
  }

  public int SchemaVersion => this._schemaVersion;

  public int MaximumItems => this._maximumItems;

  public string AfterEntryId => this._afterEntryId;

  public override string ToString()
  {
    System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
    stringBuilder.Append(Messages.Get(58));
    stringBuilder.Append(Messages.Get(6));
    if (this.PrintMembers(stringBuilder))
      stringBuilder.Append(' ');
    stringBuilder.Append('}');
    return stringBuilder.ToString();
  }

  private bool PrintMembers(System.Text.StringBuilder builder)
  {
    System.Runtime.CompilerServices.RuntimeHelpers.EnsureSufficientExecutionStack();
    builder.Append(Messages.Get(30));
    builder.Append(this.SchemaVersion.ToString());
    builder.Append(Messages.Get(59));
    builder.Append(this.MaximumItems.ToString());
    builder.Append(Messages.Get(60));
    // A null AfterEntryId adds nothing after its label.
    builder.Append(this.AfterEntryId);
    return true;
  }

  public static bool operator !=(PageQuery left, PageQuery right) => !(left == right);

  public static bool operator ==(PageQuery left, PageQuery right)
  {
    // Operands with the same reference, including two nulls, are equal. A null left operand
    // against a non-null right one is unequal. Otherwise Equals decides.
    if ((object) left != (object) right)
    {
      if ((object) left != null)
        return left.Equals(right);
      return false;
    }
    return true;
  }

  public override int GetHashCode()
  {
    // Folds the type hash and the three fields with the multiplier -1521134295, in the order
    // Equals uses, so equal queries always hash alike.
    return ((System.Collections.Generic.EqualityComparer<System.Type>.Default.GetHashCode(this.EqualityContract) * -1521134295 + System.Collections.Generic.EqualityComparer<int>.Default.GetHashCode(this._schemaVersion)) * -1521134295 + System.Collections.Generic.EqualityComparer<int>.Default.GetHashCode(this._maximumItems)) * -1521134295 + System.Collections.Generic.EqualityComparer<string>.Default.GetHashCode(this._afterEntryId);
  }

  public override bool Equals(object obj) => this.Equals(obj as PageQuery);

    public bool Equals(PageQuery other)
    {
        if ((object) this == (object) other)
            return true;
        if ((object) other == null || !(this.EqualityContract == other.EqualityContract))
            return false;
        // The entry id compares ordinally, so ids that differ only in case make different queries.
        return System.Collections.Generic.EqualityComparer<int>.Default.Equals(this._schemaVersion, other._schemaVersion) && System.Collections.Generic.EqualityComparer<int>.Default.Equals(this._maximumItems, other._maximumItems) && System.Collections.Generic.EqualityComparer<string>.Default.Equals(this._afterEntryId, other._afterEntryId);
    }

    public PageQuery Clone() => new PageQuery(this);

  /// <summary>
  /// Copies the already validated fields straight across, bypassing the range check.
  /// </summary>
  private PageQuery(PageQuery original)
  {
    this._schemaVersion = original._schemaVersion;
    this._maximumItems = original._maximumItems;
    this._afterEntryId = original._afterEntryId;
  }
}
