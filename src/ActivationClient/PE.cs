/*
 * Builds a FileSummary off the calling thread from the file's signature-scan text, its certificate
 * overlay size (empty when none is found) and whether the signature database file exists.
 */
using App.Controls;
using App.Resources;

namespace ActivationClient;

internal readonly record struct FileSummary(
    string PeSignature,
    string Overlay,
    bool DatabaseAvailable);

internal static class FileInspector
{
    internal static Task<FileSummary> InspectAsync(string path, CancellationToken cancellationToken)
    {
        // Resolved before Task.Run, so an invalid path throws to the caller instead of faulting
        // the task.
        string fullPath = Path.GetFullPath(path);
        return Task.Run(() =>
        {
            cancellationToken.ThrowIfCancellationRequested();
            bool databaseAvailable = File.Exists(Path.Combine(AppPaths.DataRoot, "signature_database.bin"));
            ScanResult scanResult = SignatureScanner.Scan(fullPath);
            string overlay = CertificateLocator.TryGetCertificateRange(fullPath, out FileSegment segment) ? $"Overlay: {segment.Size.ToString(EncryptedStrings.Lookup(802))} bytes" : "";
            // Cancellation is checked only between steps; a running scan is not interrupted.
            cancellationToken.ThrowIfCancellationRequested();
            return new FileSummary(scanResult.DisplayText, overlay, databaseAvailable);
        }, cancellationToken);
    }
}
