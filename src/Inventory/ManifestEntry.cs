/*
 * Describes where one cataloged item lives: its area and category, its absolute path, its
 * slash-separated manifest prefix, whether it is a single file, and its access and authority
 * settings. Instances are created only inside the assembly, for example by StorageLayout.Record.
 * Clone copies every field. Equality, hashing and ToString follow the C# record pattern, covering
 * all seven fields and the type.
 */
namespace Inventory;

using System.Runtime.CompilerServices;
using System.Text;

public sealed class ManifestEntry : IEquatable<ManifestEntry> {
  private readonly ManifestArea area;

  private readonly CategoryKind category;

  private readonly string absolutePath;

  private readonly string manifestPrefix;

  private readonly bool isSingleFile;

  private readonly AccessExpectation aclExpectation;

  private readonly AuthorityLevel authorityCeiling;

  /// <summary>
  /// The class is sealed, so this is always typeof(ManifestEntry), and the contract check in Equals
  /// passes for any two instances.
  /// </summary>
  private Type EqualityContract => typeof(ManifestEntry);

  public ManifestArea Area => area;

  public CategoryKind Category => category;

  public string AbsolutePath => absolutePath;

  public string ManifestPrefix => manifestPrefix;

  public bool IsSingleFile => isSingleFile;

  public AccessExpectation AclExpectation => aclExpectation;

  public AuthorityLevel AuthorityCeiling => authorityCeiling;

  /// <summary>
  /// Stores the values as given: null strings are accepted, and nothing checks that the path and
  /// the prefix agree.
  /// </summary>
  internal ManifestEntry(ManifestArea area, CategoryKind category, string absolutePath, string manifestPrefix, bool isSingleFile, AccessExpectation aclExpectation, AuthorityLevel authorityCeiling) {
    this.area = area;
    this.category = category;
    this.absolutePath = absolutePath;
    this.manifestPrefix = manifestPrefix;
    this.isSingleFile = isSingleFile;
    this.aclExpectation = aclExpectation;
    this.authorityCeiling = authorityCeiling;
  }

  private ManifestEntry(ManifestEntry source) {
    area = source.area;
    category = source.category;
    absolutePath = source.absolutePath;
    manifestPrefix = source.manifestPrefix;
    isSingleFile = source.isSingleFile;
    aclExpectation = source.aclExpectation;
    authorityCeiling = source.authorityCeiling;
  }

  public ManifestEntry Clone() => new ManifestEntry(this);

  public override string ToString() {
    StringBuilder stringBuilder = new StringBuilder();
    stringBuilder.Append(Messages.Get(150));
    stringBuilder.Append(Messages.Get(6));
    // PrintMembers always returns true, so a space always comes before the closing brace.
    if (PrintMembers(stringBuilder))
      stringBuilder.Append(' ');
    stringBuilder.Append('}');
    return stringBuilder.ToString();
  }

  private bool PrintMembers(StringBuilder builder) {
    // Throws InsufficientExecutionStackException when the stack is nearly exhausted, instead of
    // overflowing while formatting.
    RuntimeHelpers.EnsureSufficientExecutionStack();
    builder.Append(Messages.Get(151));
    builder.Append(Area.ToString());
    builder.Append(Messages.Get(152));
    builder.Append(Category.ToString());
    builder.Append(Messages.Get(153));
    builder.Append(AbsolutePath);
    builder.Append(Messages.Get(154));
    builder.Append(ManifestPrefix);
    builder.Append(Messages.Get(155));
    builder.Append(IsSingleFile.ToString());
    builder.Append(Messages.Get(156));
    builder.Append(AclExpectation.ToString());
    builder.Append(Messages.Get(157));
    builder.Append(AuthorityCeiling.ToString());
    return true;
  }

  public static bool operator !=(ManifestEntry? left, ManifestEntry? right) => !(left == right);

  /// <summary>
  /// Identical references, including two nulls, are equal. A null left side with a non-null right
  /// side is unequal. Otherwise Equals decides, and it returns false for a null right side.
  /// </summary>
  public static bool operator ==(ManifestEntry? left, ManifestEntry? right) {
    if (ReferenceEquals(left, right))
      return true;
    if (left is null)
      return false;
    return left.Equals(right);
  }

  /// <summary>
  /// Combines the eight hashed values in declaration order, multiplying the running total by a
  /// fixed constant at each step; integer overflow wraps. Strings hash with the default ordinal
  /// comparer, so paths that differ only in letter case hash differently.
  /// </summary>
  public override int GetHashCode() => ((((((EqualityComparer<Type>.Default.GetHashCode(EqualityContract) * -1521134295 + EqualityComparer<ManifestArea>.Default.GetHashCode(area)) * -1521134295 + EqualityComparer<CategoryKind>.Default.GetHashCode(category)) * -1521134295 + EqualityComparer<string>.Default.GetHashCode(absolutePath)) * -1521134295 + EqualityComparer<string>.Default.GetHashCode(manifestPrefix)) * -1521134295 + EqualityComparer<bool>.Default.GetHashCode(isSingleFile)) * -1521134295 + EqualityComparer<AccessExpectation>.Default.GetHashCode(aclExpectation)) * -1521134295 + EqualityComparer<AuthorityLevel>.Default.GetHashCode(authorityCeiling);

  /// <summary>
  /// The as cast turns an object of any other type into null, which the typed Equals reports as
  /// unequal.
  /// </summary>
  public override bool Equals(object? obj) => Equals(obj as ManifestEntry);

  public bool Equals(ManifestEntry? other) {
    if (ReferenceEquals(this, other))
      return true;
    if (other is null)
      return false;
    if (EqualityContract != other.EqualityContract)
      return false;
    if (!EqualityComparer<ManifestArea>.Default.Equals(area, other.area))
      return false;
    if (!EqualityComparer<CategoryKind>.Default.Equals(category, other.category))
      return false;
    // The path and the prefix compare ordinally and case-sensitively, even though StorageLayout
    // compares roots ignoring case.
    if (!EqualityComparer<string>.Default.Equals(absolutePath, other.absolutePath))
      return false;
    if (!EqualityComparer<string>.Default.Equals(manifestPrefix, other.manifestPrefix))
      return false;
    if (!EqualityComparer<bool>.Default.Equals(isSingleFile, other.isSingleFile))
      return false;
    if (!EqualityComparer<AccessExpectation>.Default.Equals(aclExpectation, other.aclExpectation))
      return false;
    return EqualityComparer<AuthorityLevel>.Default.Equals(authorityCeiling, other.authorityCeiling);
  }
}
