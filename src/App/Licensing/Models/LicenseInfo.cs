namespace App.Licensing.Models;

/// <summary>
/// The licence label a preview descriptor belongs to and how available it is.
/// </summary>
public sealed record LicenseInfo(string Label, HelpAvailability Availability);

/// <summary>
/// How far a described feature is available in this edition.
/// </summary>
public enum HelpAvailability
{
    Native,
    InPreview,
    Preview,
    Unsupported
}
