namespace App.Validation;

public sealed partial class BatchValidator
{
    /// <summary>
    /// Batches larger than this are rejected as TooManyEvents before any record is inspected.
    /// </summary>
    private const int MaxEntryCount = 4096;
    private const int SupportedSchemaVersion = 1;

    private readonly IQuarantineService _quarantineService;

    public BatchValidator(IQuarantineService quarantineService)
    {
        _quarantineService = quarantineService ?? throw new ArgumentNullException(nameof(quarantineService));
    }

    public Task<ServiceState> Validate(IReadOnlyList<QuarantinedFile> events, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(events);

        cancellationToken.ThrowIfCancellationRequested();
        // Checks run in this order, so the first failing rule decides the result.
        if (events.Count > MaxEntryCount)
        {
            return Task.FromResult(ServiceState.TooManyEvents);
        }

        if (events.Any(static value => value.SchemaVersion != SupportedSchemaVersion))
        {
            return Task.FromResult(ServiceState.UnsupportedSchemaVersion);
        }

        // Stage values 1 to 3 and 5 to 7 are rejected; 0, 4 and anything above 7 pass.
        if (events.Any(static value => (int)value.Stage is (>= 1 and <= 3) or (>= 5 and <= 7)))
        {
            return Task.FromResult(ServiceState.UnsupportedStage);
        }

        return Task.FromResult(ServiceState.Valid);
    }

    public async Task<ServiceState> ValidateEntriesAsync(EntrySource source, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(source);

        var entries = await source.GetEntriesAsync(cancellationToken).ConfigureAwait(false);
        var result = ServiceState.Valid;
        foreach (var entry in entries)
        {
            var validation = await ValidateTextAsync(entry, cancellationToken).ConfigureAwait(false);
            // An unsupported schema version stops the scan at once, since nothing ranks above it.
            if (validation == ServiceState.UnsupportedSchemaVersion)
            {
                return validation;
            }

            // UnsupportedStage outranks TooManyEvents, so it overwrites whatever was found
            // earlier.
            if (validation == ServiceState.UnsupportedStage)
            {
                result = validation;
            }
            else if (validation == ServiceState.TooManyEvents && result == ServiceState.Valid)
            {
                result = validation;
            }
        }

        return result;
    }
}
