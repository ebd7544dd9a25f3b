/*
 * Turns container matches plus file metadata into one ranked result and renders it as text. Build
 * orders matches by a category-based score and picks a primary whose name and source become the
 * signature. Both text properties prefix metadata text when it is present.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.Resources;

namespace App.Controls;

internal readonly record struct ScanResult(
  ImageMatchStatus Kind,
  string SignatureName,
  string Source,
  IReadOnlyList<ContainerMatch> Matches,
  Metadata Metadata
) {
  public static ScanResult Unknown { get; } = new(ImageMatchStatus.Unknown, EncryptedStrings.Lookup(322), "", Array.Empty<ContainerMatch>(), Metadata.Empty);
  public static ScanResult NonPe { get; } = new(ImageMatchStatus.NonPe, EncryptedStrings.Lookup(331), "", Array.Empty<ContainerMatch>(), Metadata.Empty);
  public static ScanResult Unavailable { get; } = new(ImageMatchStatus.Unavailable, EncryptedStrings.Lookup(332), "", Array.Empty<ContainerMatch>(), Metadata.Empty);

  public ScanResult(ImageMatchStatus kind, string signatureName, string source)
    : this(kind, signatureName, source, Array.Empty<ContainerMatch>(), Metadata.Empty) {
  }

  public static ScanResult UnknownWithMetadata(Metadata metadata) => new(ImageMatchStatus.Unknown, EncryptedStrings.Lookup(322), "", Array.Empty<ContainerMatch>(), metadata);

  /// <summary>
  /// An empty list still yields Unknown but keeps the metadata; otherwise every match is kept in
  /// ranked order.
  /// </summary>
  public static ScanResult Build(IReadOnlyList<ContainerMatch> matches, Metadata metadata) {
    if (matches.Count == 0) {
      return UnknownWithMetadata(metadata);
    }
    // Ties on score fall through to higher confidence, then to sources starting with string 222,
    // then to longer names.
    ContainerMatch[] ordered = matches
      .OrderByDescending(Score)
      .ThenByDescending((ContainerMatch m) => m.Confidence)
      .ThenByDescending((ContainerMatch m) => m.Source.StartsWith(EncryptedStrings.Lookup(222), StringComparison.OrdinalIgnoreCase))
      .ThenByDescending((ContainerMatch m) => m.Name.Length)
      .ToArray();
    // When the file is signed the primary can differ from ordered[0], but Matches keeps the full
    // order.
    ContainerMatch primary = PickPrimary(ordered, metadata);
    return new ScanResult(ImageMatchStatus.Signature, primary.Name, primary.Source, ordered, metadata);
  }

  public string DisplayText {
    get {
      if (Kind != ImageMatchStatus.Signature || Matches.Count == 0) {
        return WithMetadata(SignatureName);
      }
      return WithMetadata(EncryptedStrings.Lookup(72) + SignatureName + EncryptedStrings.Lookup(73));
    }
  }

  public string FullDisplayText {
    get {
      if (Kind != ImageMatchStatus.Signature || Matches.Count <= 0) {
        return WithMetadata(SignatureName);
      }
      // Each match is rendered with its name, category, confidence and source, and the pieces are
      // joined with string 310.
      return WithMetadata(string.Join(EncryptedStrings.Lookup(310), Matches.Select((ContainerMatch x) => $"{EncryptedStrings.Lookup(72)}{x.Name}{EncryptedStrings.Lookup(9930)}{x.Category}{EncryptedStrings.Lookup(7765)}{x.Confidence}{EncryptedStrings.Lookup(7765)}{x.Source}{EncryptedStrings.Lookup(82)}")));
    }
  }

  private string WithMetadata(string text) {
    // Blank metadata text leaves the input unchanged; otherwise the metadata text is prefixed,
    // with string 279 as separator.
    if (string.IsNullOrWhiteSpace(Metadata.DisplayText)) {
      return text;
    }
    return Metadata.DisplayText + EncryptedStrings.Lookup(279) + text;
  }

  private static ContainerMatch PickPrimary(IReadOnlyList<ContainerMatch> matches, Metadata metadata) {
    // For signed files, Unknown, Runtime and Overlay matches below confidence 60 are skipped;
    // unsigned files keep every match.
    List<ContainerMatch> list = matches.Where((ContainerMatch x) => !metadata.IsSigned
      || (x.Category != ContainerKind.Unknown && x.Category != ContainerKind.Runtime && x.Category != ContainerKind.Overlay)
      || x.Confidence >= 60).ToList();
    // If every match was skipped, the top-ranked match is used anyway, so a nonempty list always
    // yields a primary.
    if (list.Count <= 0) {
      return matches[0];
    }
    return list[0];
  }

  /// <summary>
  /// Categories not listed, including Unknown, fall to 120.
  /// </summary>
  private static int BaseScore(ContainerKind category) => category switch {
    ContainerKind.Protector => 900,
    ContainerKind.Packer => 850,
    ContainerKind.AlternativeRuntime => 760,
    ContainerKind.DotNet => 740,
    ContainerKind.Framework => 730,
    ContainerKind.Compiler => 680,
    ContainerKind.Installer => 520,
    ContainerKind.Runtime => 280,
    ContainerKind.Overlay => 170,
    _ => 120,
  };

  private static int Score(ContainerMatch x) {
    int score = BaseScore(x.Category);
    if (x.Category == ContainerKind.Installer && x.Source.Equals(EncryptedStrings.Lookup(152), StringComparison.OrdinalIgnoreCase)) {
      score += 120;
    }

    ContainerKind category = x.Category;
    // This replaces the score instead of adding to it, so a Packer at confidence 65 ends at 500 +
    // 65 = 565, below an Installer at confidence 80 with 520 + 50 + 80 = 650.
    if ((category == ContainerKind.Packer || category == ContainerKind.Protector) && x.Confidence < 70) {
      score = 500;
    }

    if ((category == ContainerKind.Installer || category == ContainerKind.Compiler || category == ContainerKind.DotNet) && x.Confidence >= 75) {
      score += 50;
    }

    return score + x.Confidence;
  }
}
