/*
 * Checks quarantine journal entries and reduces them to one ValidationResult. Validate runs three
 * checks in a fixed order: entry count, schema version, then stage. It returns the first failure
 * as an already completed task. ValidateTextAsync parses one JSON record into a one-entry list for
 * Validate. ValidateEntriesAsync sends each text from an EntrySource through that path and merges
 * the results by precedence.
 */
namespace App.Validation;

public sealed partial class BatchValidator
{
    private const int MaxEntryCount = 4096;
    private const int SupportedSchemaVersion = 1;

    private readonly IQuarantineService _quarantineService;

    public BatchValidator(IQuarantineService quarantineService)
    {
        _quarantineService = quarantineService ?? throw new ArgumentNullException(nameof(quarantineService));
    }

    public Task<ValidationResult> Validate(IReadOnlyList<QuarantinedFile> events, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(events);

        cancellationToken.ThrowIfCancellationRequested();
        // Exactly 4096 entries still pass, while 4097 entries return TooManyEvents before any
        // entry is inspected. An oversized batch therefore reports this result even if it also
        // holds bad versions or stages.
        if (events.Count > MaxEntryCount)
        {
            return Task.FromResult(ValidationResult.TooManyEvents);
        }

        if (events.Any(static value => value.SchemaVersion != SupportedSchemaVersion))
        {
            return Task.FromResult(ValidationResult.UnsupportedSchemaVersion);
        }

        // The stages from PayloadStaged to SourceDeleted and from RestorePrepared to
        // RestoreDecrypted are rejected; every other value passes.
        if (events.Any(static value => value.Stage is (>= QuarantineStage.PayloadStaged and <= QuarantineStage.SourceDeleted) or (>= QuarantineStage.RestorePrepared and <= QuarantineStage.RestoreDecrypted)))
        {
            return Task.FromResult(ValidationResult.UnsupportedStage);
        }

        return Task.FromResult(ValidationResult.Valid);
    }

    /// <summary>
    /// Validates one journal record. Text that is not a record has no schema version this code
    /// supports.
    /// </summary>
    public Task<ValidationResult> ValidateTextAsync(string text, CancellationToken cancellationToken)
    {
        QuarantinedFile? entry;
        try
        {
            // Deserialize can return null, for example for the JSON literal null. Both that case
            // and malformed JSON give UnsupportedSchemaVersion.
            entry = System.Text.Json.JsonSerializer.Deserialize<QuarantinedFile>(text);
        }
        catch (System.Text.Json.JsonException)
        {
            entry = null;
        }

        return entry is null
            ? Task.FromResult(ValidationResult.UnsupportedSchemaVersion)
            : Validate(new[] { entry }, cancellationToken);
    }

    public async Task<ValidationResult> ValidateEntriesAsync(EntrySource source, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(source);

        var entries = await source.GetEntriesAsync(cancellationToken).ConfigureAwait(false);
        var result = ValidationResult.Valid;
        foreach (var entry in entries)
        {
            var validation = await ValidateTextAsync(entry, cancellationToken).ConfigureAwait(false);
            // A schema failure ends the loop at once, so the remaining texts are not validated.
            if (validation == ValidationResult.UnsupportedSchemaVersion)
            {
                return validation;
            }

            // UnsupportedStage replaces any earlier result, and TooManyEvents is kept only while
            // the result is still Valid. For example, TooManyEvents, then UnsupportedStage, then
            // Valid ends as UnsupportedStage.
            if (validation == ValidationResult.UnsupportedStage)
            {
                result = validation;
            }
            else if (validation == ValidationResult.TooManyEvents && result == ValidationResult.Valid)
            {
                result = validation;
            }
        }

        return result;
    }
}
