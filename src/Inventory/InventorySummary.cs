/*
 * Holds an immutable summary of one inventory: a schema version, an identifier, a UTC creation
 * time and one snapshot descriptor per category. The constructor validates each value and stores
 * the categories sorted by category. Clone copies the fields and shares the same read-only list.
 * Equality, hashing and ToString follow the C# record pattern over the four fields and the type.
 */
namespace Inventory;

using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using System.Text;

public sealed class InventorySummary : IEquatable<InventorySummary> {
  private readonly int schemaVersion;

  private readonly string inventoryId;

  private readonly DateTimeOffset createdAtUtc;

  private readonly IReadOnlyList<SnapshotDescriptor> categories;

  /// <summary>
  /// The class is sealed, so this is always typeof(InventorySummary), and the contract check in
  /// Equals passes for any two instances.
  /// </summary>
  private Type EqualityContract => typeof(InventorySummary);

  public int SchemaVersion => schemaVersion;

  public string InventoryId => inventoryId;

  public DateTimeOffset CreatedAtUtc => createdAtUtc;

  /// <summary>Exactly one entry per defined category, ordered by category.</summary>
  public IReadOnlyList<SnapshotDescriptor> Categories => categories;

  public InventorySummary(int schemaVersion, string inventoryId, DateTimeOffset createdAtUtc, IReadOnlyList<SnapshotDescriptor> categories) {
    Guard.RequireOne(schemaVersion);
    Guard.RequireSimpleText(inventoryId, Messages.Get(142));
    Guard.RequireUtc(createdAtUtc, Messages.Get(143));
    ArgumentNullException.ThrowIfNull(categories, Messages.Get(144));
    // Copies the caller's list first, so later changes to that list cannot alter the checks or the
    // stored order.
    SnapshotDescriptor[] entries = [.. categories];
    CategoryKind[] kinds = Enum.GetValues<CategoryKind>();
    // The three tests together require each CategoryKind value exactly once. With three category
    // values, entries [A, A, B] pass the length test but have only two distinct categories, so
    // they throw. Any missing value is caught by the Except test.
    if (entries.Length != kinds.Length || entries.Select((SnapshotDescriptor entry) => entry.Category).Distinct().Count() != kinds.Length || kinds.Except(entries.Select((SnapshotDescriptor entry) => entry.Category)).Any())
      throw new ArgumentException(Messages.Get(145), Messages.Get(144));
    this.schemaVersion = schemaVersion;
    this.inventoryId = inventoryId;
    this.createdAtUtc = createdAtUtc;
    // Sorts by the enum's underlying value and wraps a fresh array, so Categories cannot be cast
    // back and edited.
    this.categories = new ReadOnlyCollection<SnapshotDescriptor>([.. entries.OrderBy((SnapshotDescriptor entry) => entry.Category)]);
  }

  private InventorySummary(InventorySummary source) {
    schemaVersion = source.schemaVersion;
    inventoryId = source.inventoryId;
    createdAtUtc = source.createdAtUtc;
    categories = source.categories;
  }

  public InventorySummary Clone() => new InventorySummary(this);

  public override string ToString() {
    StringBuilder stringBuilder = new StringBuilder();
    stringBuilder.Append(Messages.Get(146));
    stringBuilder.Append(Messages.Get(6));
    // PrintMembers always returns true, so a space always comes before the closing brace.
    if (PrintMembers(stringBuilder))
      stringBuilder.Append(' ');
    stringBuilder.Append('}');
    return stringBuilder.ToString();
  }

  private bool PrintMembers(StringBuilder builder) {
    RuntimeHelpers.EnsureSufficientExecutionStack();
    builder.Append(Messages.Get(30));
    builder.Append(SchemaVersion.ToString());
    builder.Append(Messages.Get(147));
    builder.Append(InventoryId);
    builder.Append(Messages.Get(148));
    builder.Append(CreatedAtUtc.ToString());
    builder.Append(Messages.Get(149));
    // Appends the list's own ToString result, not its individual descriptors.
    builder.Append(Categories);
    return true;
  }

  public static bool operator !=(InventorySummary? left, InventorySummary? right) => !(left == right);

  public static bool operator ==(InventorySummary? left, InventorySummary? right) {
    if (ReferenceEquals(left, right))
      return true;
    if (left is null)
      return false;
    return left.Equals(right);
  }

  /// <summary>
  /// Folds each field into the running hash by multiplying by a fixed constant and adding. Overflow
  /// wraps in the default unchecked context.
  /// </summary>
  public override int GetHashCode() => (((EqualityComparer<Type>.Default.GetHashCode(EqualityContract) * -1521134295 + EqualityComparer<int>.Default.GetHashCode(schemaVersion)) * -1521134295 + EqualityComparer<string?>.Default.GetHashCode(inventoryId)) * -1521134295 + EqualityComparer<DateTimeOffset>.Default.GetHashCode(createdAtUtc)) * -1521134295 + EqualityComparer<IReadOnlyList<SnapshotDescriptor>>.Default.GetHashCode(categories);

  public override bool Equals(object? obj) => Equals(obj as InventorySummary);

  public bool Equals(InventorySummary? other) {
    if (ReferenceEquals(this, other))
      return true;
    if (other is null)
      return false;
    if (EqualityContract != other.EqualityContract)
      return false;
    if (!EqualityComparer<int>.Default.Equals(schemaVersion, other.schemaVersion))
      return false;
    if (!EqualityComparer<string?>.Default.Equals(inventoryId, other.inventoryId))
      return false;
    if (!EqualityComparer<DateTimeOffset>.Default.Equals(createdAtUtc, other.createdAtUtc))
      return false;
    // The list is compared with its default equality, which for ReadOnlyCollection is reference
    // equality. So a Clone, which shares the list, equals its source, while two summaries built
    // from equal entries do not.
    return EqualityComparer<IReadOnlyList<SnapshotDescriptor>>.Default.Equals(categories, other.categories);
  }
}
