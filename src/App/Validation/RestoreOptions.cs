namespace App.Validation;

/// <summary>
/// A restore destination opened for writing; the quarantine service hands out its own kind.
/// </summary>
public abstract class RestoreOptions
{
}
