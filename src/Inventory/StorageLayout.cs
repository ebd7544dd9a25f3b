/*
 * Resolves and checks the vault, application and staging roots plus a manifest file name, then
 * maps every FileCatalog entry to a ManifestEntry under the matching root. CreateDefault places
 * the vault and application roots under the local and common application-data folders and requires
 * each to stay inside its folder; Create takes all three roots from the caller. Both normalize
 * each root with NormalizeOnePass. Validated then rejects any pair of roots that are equal or
 * nested before the private constructor runs.
 */
namespace Inventory;

using System.Collections.ObjectModel;

public sealed class StorageLayout {
  private readonly string vaultRoot;

  private readonly string applicationRoot;

  private readonly string stagingRoot;

  private readonly string manifestFile;

  private readonly string vaultDataPath;

  private readonly string applicationDataPath;

  private readonly IReadOnlyList<ManifestEntry> entries;

  public string VaultRoot => vaultRoot;

  public string ApplicationRoot => applicationRoot;

  public string StagingRoot => stagingRoot;

  public string ManifestFile => manifestFile;

  public string VaultDataPath => vaultDataPath;

  public string ApplicationDataPath => applicationDataPath;

  public IReadOnlyList<ManifestEntry> Entries => entries;

  private StorageLayout(string vaultRoot, string applicationRoot, string stagingRoot, string manifestFile) {
    this.vaultRoot = vaultRoot;
    this.applicationRoot = applicationRoot;
    this.stagingRoot = stagingRoot;
    this.manifestFile = manifestFile;
    vaultDataPath = Path.Combine(vaultRoot, Messages.Get(158));
    applicationDataPath = Path.Combine(applicationRoot, Messages.Get(159));
    // Record reads VaultRoot and ApplicationRoot, so this line must run after those fields are
    // set. The entries keep FileCatalog's order.
    entries = new ReadOnlyCollection<ManifestEntry>([.. FileCatalog.Entries.Select<FileEntry, ManifestEntry>(Record)]);
  }

  public static StorageLayout CreateDefault(string stagingRoot, string manifestFile) {
    string localData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
    string commonData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
    // The staging root has no parent folder, so its whole path is text-checked. The manifest name
    // goes through ValidateIdentifier rather than path normalization.
    return Validated(NormalizeOnePass(Path.Combine(localData, Messages.Get(160), Messages.Get(3)), Messages.Get(161), localData), NormalizeOnePass(Path.Combine(commonData, Messages.Get(160), Messages.Get(3), Messages.Get(162)), Messages.Get(163), commonData), NormalizeOnePass(stagingRoot, Messages.Get(164), null), IdentifierValidator.ValidateIdentifier(manifestFile, Messages.Get(165)));
  }

  public static StorageLayout Create(string vaultRoot, string applicationRoot, string stagingRoot, string manifestFile) {
    string normalizedVault = NormalizeOnePass(vaultRoot, Messages.Get(166), null);
    string normalizedApplication = NormalizeOnePass(applicationRoot, Messages.Get(167), null);
    string normalizedStaging = NormalizeOnePass(stagingRoot, Messages.Get(164), null);
    return Validated(normalizedVault, normalizedApplication, normalizedStaging, IdentifierValidator.ValidateIdentifier(manifestFile, Messages.Get(165)));
  }

  private static StorageLayout Validated(string vaultRoot, string applicationRoot, string stagingRoot, string manifestFile) {
    EnsureCrossRootInvariants(vaultRoot, stagingRoot, Messages.Get(168));
    EnsureCrossRootInvariants(applicationRoot, stagingRoot, Messages.Get(169));
    // All three pairs are checked, each in both directions; the manifest file name is not compared
    // with the roots.
    EnsureCrossRootInvariants(vaultRoot, applicationRoot, Messages.Get(169));
    return new StorageLayout(vaultRoot, applicationRoot, stagingRoot, manifestFile);
  }

  private static string NormalizeOnePass(string path, string parameterName, string? parentRoot) {
    // Rejects null, empty or whitespace input, and anything longer than 32767 characters, before
    // any path API runs.
    if (string.IsNullOrWhiteSpace(path) || path.Length > 32767)
      throw new ArgumentException(Messages.Get(170), parameterName);
    PathValidator.ValidatePathSegments(path, parameterName);
    // A colon is allowed only before index 2, as in a drive letter, so a path such as C:\data:x is
    // rejected.
    if (!Path.IsPathFullyQualified(path) || path.IndexOf(':', 2) >= 0)
      throw new ArgumentException(Messages.Get(170), parameterName);
    string fullPath = Path.TrimEndingDirectorySeparator(Path.GetFullPath(path));
    if (parentRoot is null)
      PathValidator.ValidateText(fullPath, parameterName);
    else {
      string fullParent = Path.TrimEndingDirectorySeparator(Path.GetFullPath(parentRoot));
      // Requires the path to lie strictly below the parent. With parent C:\Data, C:\Data\App
      // passes, while C:\Data itself and C:\DataX fail because of the appended separator.
      if (!fullPath.StartsWith(fullParent + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
        throw new ArgumentException(Messages.Get(171), parameterName);
      // Only the part beyond the parent is text-checked; in that example this is App.
      PathValidator.ValidateText(fullPath.Substring(fullParent.Length + 1), parameterName);
    }
    // Forward slashes are turned into backslashes before splitting, and the first segment, such as
    // a drive, is skipped.
    foreach (string segment in fullPath.Replace('/', '\\').Split('\\', StringSplitOptions.RemoveEmptyEntries).Skip(1)) {
      // The stem is the text before the first dot, with trailing spaces and dots removed, so a
      // segment foo .txt yields foo.
      string stem = segment.Split('.', StringSplitOptions.None)[0].TrimEnd(' ', '.');
      if (segment == Messages.Get(83) || segment == Messages.Get(84) || SegmentReserved(stem))
        throw new ArgumentException(Messages.Get(172), parameterName);
    }
    return fullPath;
  }

  private static bool SegmentReserved(string name) {
    if (name.Equals(Messages.Get(85), StringComparison.OrdinalIgnoreCase) || name.Equals(Messages.Get(86), StringComparison.OrdinalIgnoreCase) || name.Equals(Messages.Get(87), StringComparison.OrdinalIgnoreCase) || name.Equals(Messages.Get(88), StringComparison.OrdinalIgnoreCase))
      return true;
    // Apart from the four whole names, a name is reserved only if it has exactly four characters,
    // starts with either of two prefixes and ends in a digit from 1 to 9. A trailing 0 does not
    // count.
    if (name.Length != 4)
      return false;
    if (!name.StartsWith(Messages.Get(89), StringComparison.OrdinalIgnoreCase) && !name.StartsWith(Messages.Get(90), StringComparison.OrdinalIgnoreCase))
      return false;
    return name[3] is >= '1' and <= '9';
  }

  private static void EnsureCrossRootInvariants(string first, string second, string parameterName) {
    if (OverlapsOrNested(first, second) || OverlapsOrNested(second, first))
      throw new ArgumentException(Messages.Get(173), parameterName);
  }

  private static bool OverlapsOrNested(string path, string root) {
    if (path.Equals(root, StringComparison.OrdinalIgnoreCase))
      return true;
    // Appending the separator keeps siblings apart: C:\App and C:\Apps are neither equal nor
    // nested.
    return path.StartsWith(root + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase);
  }

  private ManifestEntry Record(FileEntry entry) {
    // A vault entry resolves under VaultRoot and any other entry under ApplicationRoot, with a
    // matching prefix. The manifest prefix keeps forward slashes while the absolute path uses the
    // platform separator.
    return new ManifestEntry(entry.Area, entry.Category, Path.Combine(entry.IsVault ? VaultRoot : ApplicationRoot, entry.RelativePath.Replace('/', Path.DirectorySeparatorChar)), (entry.IsVault ? Messages.Get(168) : Messages.Get(169)) + "/" + entry.RelativePath, entry.IsSingleFile, entry.AclExpectation, entry.AuthorityCeiling);
  }
}
