/*
 * Holds one mutable record of descriptive text, timestamps, status and string lists; every string
 * starts empty except Message, which comes from the encrypted-string lookup.
 */
namespace App.Analysis;

using App.Resources;

public sealed class Draft
{
    public string Title { get; set; } = string.Empty;

    public string Category { get; set; } = string.Empty;

    public string Author { get; set; } = string.Empty;

    public string Summary { get; set; } = string.Empty;

    public string Owner { get; set; } = string.Empty;

    public string Source { get; set; } = string.Empty;

    public System.DateTimeOffset CreatedAt { get; set; }

    public System.DateTimeOffset UpdatedAt { get; set; }

    /// <summary>
    /// New drafts start at High until a caller sets Status.
    /// </summary>
    public Severity Status { get; set; } = Severity.High;

    /// <summary>
    /// Message is filled from the string table at construction instead of starting empty.
    /// </summary>
    public string Message { get; set; } = EncryptedStrings.Lookup(8531);

    public System.Collections.Generic.List<string> Tags { get; set; } = new System.Collections.Generic.List<string>();

    public System.Collections.Generic.List<string> Aliases { get; set; } = new System.Collections.Generic.List<string>();
}
