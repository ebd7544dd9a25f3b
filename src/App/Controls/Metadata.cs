/*
 * Display text with signed and overlay flags; Empty sets none.
 */
namespace App.Controls;

internal readonly record struct Metadata(string DisplayText, bool IsSigned, bool HasOverlay) {
  public static Metadata Empty { get; } = new Metadata("", false, false);
}
