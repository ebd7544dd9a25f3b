/*
 * Lists eight commit phases, from manifest creation to final revalidation, passed to
 * IWriteJournal.Record.
 */
namespace App.Validation;

internal enum CommitPhase
{
    ManifestCreated,
    ManifestWriteStarted,
    ManifestFlushed,
    BeforeMarkerCreate,
    MarkerCreated,
    MarkerFlushed,
    DirectoryFlushed,
    FinalRevalidation
}
