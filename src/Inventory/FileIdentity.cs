/*
 * Holds an immutable snapshot of one file's schema version, volume serial number, file id, length
 * and UTC write time, and reports two snapshots as equal only when every one of these matches. The
 * public constructor validates its arguments before it assigns any field, so a failed check leaves
 * no partly built object. Clone copies through a private constructor that skips validation. The
 * equality members all go through the typed Equals, and ToString fills in text from Messages.Get
 * around the values listed by PrintMembers.
 */
namespace Inventory;

using System.Runtime.CompilerServices;
using System.Text;

/// <summary>
/// Identity of a file on disk by volume, file id, size and write time, used to tell whether a file
/// has changed between runs.
/// </summary>
public sealed class FileIdentity : IEquatable<FileIdentity> {
  private readonly int schemaVersion;

  private readonly uint volumeSerialNumber;

  private readonly string fileId;

  private readonly long length;

  private readonly DateTimeOffset lastWriteTimeUtc;

  /// <summary>
  /// The class is sealed, so this is always typeof(FileIdentity); Equals and GetHashCode still
  /// include it in their results.
  /// </summary>
  private Type EqualityContract => typeof(FileIdentity);

  public int SchemaVersion => schemaVersion;

  public uint VolumeSerialNumber => volumeSerialNumber;

  public string FileId => fileId;

  public long Length => length;

  public DateTimeOffset LastWriteTimeUtc => lastWriteTimeUtc;

  public FileIdentity(int schemaVersion, uint volumeSerialNumber, string fileId, long length, DateTimeOffset lastWriteTimeUtc) {
    // The checks run in this order, so when several arguments are bad at once, the caller gets the
    // exception for the first failing check.
    Guard.RequireOne(schemaVersion);
    // A zero volume serial number is rejected.
    if (volumeSerialNumber == 0)
      throw new ArgumentOutOfRangeException(Messages.Get(25));
    // Length is limited to 0 through 2^40 bytes, which is 1,099,511,627,776, about one tebibyte;
    // larger or negative sizes throw.
    if (length < 0 || length > (1L << 40))
      throw new ArgumentOutOfRangeException(Messages.Get(25));
    Guard.RequireSimpleText(fileId, Messages.Get(24));
    // Last write time must pass the UTC check, so identities taken in different offsets still
    // compare reliably.
    Guard.RequireUtc(lastWriteTimeUtc, Messages.Get(26));
    this.schemaVersion = schemaVersion;
    this.volumeSerialNumber = volumeSerialNumber;
    this.fileId = fileId;
    this.length = length;
    this.lastWriteTimeUtc = lastWriteTimeUtc;
  }

  /// <summary>
  /// Skips validation because the source instance already passed it in the public constructor; only
  /// Clone calls this.
  /// </summary>
  private FileIdentity(FileIdentity source) {
    schemaVersion = source.schemaVersion;
    volumeSerialNumber = source.volumeSerialNumber;
    fileId = source.fileId;
    length = source.length;
    lastWriteTimeUtc = source.lastWriteTimeUtc;
  }

  /// <summary>
  /// The result is equal to this instance under Equals and ==, but it is a separate reference.
  /// </summary>
  public FileIdentity Clone() => new FileIdentity(this);

  public override string ToString() {
    StringBuilder stringBuilder = new StringBuilder();
    stringBuilder.Append(Messages.Get(174));
    stringBuilder.Append(Messages.Get(6));
    // PrintMembers always returns true, so a space always comes before the closing brace.
    if (PrintMembers(stringBuilder))
      stringBuilder.Append(' ');
    stringBuilder.Append('}');
    return stringBuilder.ToString();
  }

  private bool PrintMembers(StringBuilder builder) {
    // Throws InsufficientExecutionStackException when the stack is nearly used up, instead of
    // overflowing it.
    RuntimeHelpers.EnsureSufficientExecutionStack();
    builder.Append(Messages.Get(30));
    builder.Append(SchemaVersion.ToString());
    builder.Append(Messages.Get(31));
    builder.Append(VolumeSerialNumber.ToString());
    builder.Append(Messages.Get(32));
    builder.Append(FileId);
    builder.Append(Messages.Get(33));
    builder.Append(Length.ToString());
    builder.Append(Messages.Get(34));
    // DateTimeOffset.ToString without a format uses the current culture, so this text can differ
    // between machines.
    builder.Append(LastWriteTimeUtc.ToString());
    return true;
  }

  public static bool operator !=(FileIdentity? left, FileIdentity? right) => !(left == right);

  /// <summary>
  /// If both sides are null, the result is true. If only left is null, it is false. If only right
  /// is null, Equals returns false.
  /// </summary>
  public static bool operator ==(FileIdentity? left, FileIdentity? right) {
    if (ReferenceEquals(left, right))
      return true;
    if (left is null)
      return false;
    return left.Equals(right);
  }

  /// <summary>
  /// Hash covers every field also compared in Equals, so equal identities always hash alike.
  /// </summary>
  public override int GetHashCode() => ((((EqualityComparer<Type>.Default.GetHashCode(EqualityContract) * -1521134295 + EqualityComparer<int>.Default.GetHashCode(schemaVersion)) * -1521134295 + EqualityComparer<uint>.Default.GetHashCode(volumeSerialNumber)) * -1521134295 + EqualityComparer<string?>.Default.GetHashCode(fileId)) * -1521134295 + EqualityComparer<long>.Default.GetHashCode(length)) * -1521134295 + EqualityComparer<DateTimeOffset>.Default.GetHashCode(lastWriteTimeUtc);

  /// <summary>
  /// An argument of any other type becomes null through the as cast, so the result is false.
  /// </summary>
  public override bool Equals(object? obj) => Equals(obj as FileIdentity);

  public bool Equals(FileIdentity? other) {
    if (ReferenceEquals(this, other))
      return true;
    if (other is null)
      return false;
    if (EqualityContract != other.EqualityContract)
      return false;
    if (!EqualityComparer<int>.Default.Equals(schemaVersion, other.schemaVersion))
      return false;
    if (!EqualityComparer<uint>.Default.Equals(volumeSerialNumber, other.volumeSerialNumber))
      return false;
    // The default string comparer is ordinal and case-sensitive, so ids that differ only in letter
    // case are unequal.
    if (!EqualityComparer<string?>.Default.Equals(fileId, other.fileId))
      return false;
    if (!EqualityComparer<long>.Default.Equals(length, other.length))
      return false;
    // DateTimeOffset equality compares instants, so 10:00 at +02:00 equals 08:00 at +00:00.
    return EqualityComparer<DateTimeOffset>.Default.Equals(lastWriteTimeUtc, other.lastWriteTimeUtc);
  }
}
