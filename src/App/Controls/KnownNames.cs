/*
 * Answers case-insensitive membership against a fixed set of names, built once on first use of the
 * class from string table entries 341 through 369.
 */
using System;
using System.Collections.Generic;
using App.Resources;

namespace App.Controls;

internal static class KnownNames {
  public static bool IsKnown(string name) {
    // Null, empty or whitespace-only input is rejected before the set is consulted, so it never
    // counts as known.
    if (string.IsNullOrWhiteSpace(name)) {
      return false;
    }
    return Names.Contains(name);
  }

  /// <summary>
  /// The ordinal ignore-case comparer makes lookups match regardless of letter case, and any
  /// duplicate entries collapse into one.
  /// </summary>
  private static readonly HashSet<string> Names = new HashSet<string>(StringComparer.OrdinalIgnoreCase) {
    EncryptedStrings.Lookup(341),
    EncryptedStrings.Lookup(342),
    EncryptedStrings.Lookup(343),
    EncryptedStrings.Lookup(344),
    EncryptedStrings.Lookup(345),
    EncryptedStrings.Lookup(346),
    EncryptedStrings.Lookup(347),
    EncryptedStrings.Lookup(348),
    EncryptedStrings.Lookup(349),
    EncryptedStrings.Lookup(350),
    EncryptedStrings.Lookup(351),
    EncryptedStrings.Lookup(352),
    EncryptedStrings.Lookup(353),
    EncryptedStrings.Lookup(354),
    EncryptedStrings.Lookup(355),
    EncryptedStrings.Lookup(356),
    EncryptedStrings.Lookup(357),
    EncryptedStrings.Lookup(358),
    EncryptedStrings.Lookup(359),
    EncryptedStrings.Lookup(360),
    EncryptedStrings.Lookup(361),
    EncryptedStrings.Lookup(362),
    EncryptedStrings.Lookup(363),
    EncryptedStrings.Lookup(364),
    EncryptedStrings.Lookup(365),
    EncryptedStrings.Lookup(366),
    EncryptedStrings.Lookup(367),
    EncryptedStrings.Lookup(368),
    EncryptedStrings.Lookup(369)
  };
}
