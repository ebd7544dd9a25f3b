/*
 * Public enumeration with the same eight members, in the same order, as CommitPhase.
 */
namespace App.Validation;

public enum CommitStep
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
