namespace App.Validation;

/// <summary>
/// Outcome of validating a batch of quarantine journal records, ranked from Valid upwards.
/// </summary>
public enum ValidationResult
{
    Valid,
    TooManyEvents,
    UnsupportedStage,
    UnsupportedSchemaVersion
}
