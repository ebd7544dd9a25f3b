/*
 * Declares the asynchronous quarantine operations. These cover loading and checking manifests, and
 * staging, committing, quarantining, deleting, protecting and releasing a QuarantinedFile. They
 * also cover verifying a purge, and reading snapshots and restore options before restoring. Every
 * member takes a CancellationToken, and the interface extends IQuarantineCore.
 */
using Microsoft.Win32.SafeHandles;

namespace App.Validation;

public interface IQuarantineService : IQuarantineCore
{
    Task<QuarantineManifest> LoadManifestAsync(string quarantineName, CancellationToken cancellationToken);

    Task StageAsync(QuarantinedFile handle, CancellationToken cancellationToken);

    Task DeleteAsync(QuarantinedFile handle, CancellationToken cancellationToken);

    Task CommitAsync(QuarantineManifest candidate, QuarantinedFile handle, CancellationToken cancellationToken);

    Task QuarantineAsync(QuarantinedFile handle, CancellationToken cancellationToken);

    /// <summary>
    /// Reports one of four PurgeOutcome values rather than a plain success flag.
    /// </summary>
    Task<PurgeOutcome> VerifyAsync(QuarantineManifest candidate, CancellationToken cancellationToken);

    Task<bool> IsProtectedAsync(QuarantinedFile handle, CancellationToken cancellationToken);

    Task ReleaseAsync(QuarantinedFile handle, CancellationToken cancellationToken);

    Task<QuarantineSnapshot> GetSnapshotAsync(string reference, CancellationToken cancellationToken);

    Task<bool> ExistsAsync(string quarantineName, CancellationToken cancellationToken);

    Task<RestoreOptions> ParseOptionsAsync(string reference, CancellationToken cancellationToken);

    Task RestoreAsync(
        QuarantineSnapshot reference,
        RestoreOptions candidate,
        CancellationToken cancellationToken);
}
