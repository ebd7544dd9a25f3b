/*
 * Lists quarantine stages through source deletion and completion, then restore stages, plus
 * Committed.
 */
namespace App.Validation;

public enum QuarantineStage
{
    QuarantinePrepared,
    PayloadStaged,
    PayloadCommitted,
    SourceDeleted,
    Completed,
    RestorePrepared,
    RestoreDestinationCreated,
    RestoreDecrypted,
    RestoreCompleted,
    Committed
}
