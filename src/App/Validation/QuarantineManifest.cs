namespace App.Validation;

/// <summary>
/// A source file held open for quarantine; the quarantine service hands out its own kind.
/// </summary>
public abstract class QuarantineManifest
{
}
