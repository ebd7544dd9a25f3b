/*
 * Declares a callback that reports a seed, metadata text and a destination carrier handle.
 */
using Microsoft.Win32.SafeHandles;

namespace App.Validation;

internal interface IProgressReporter
{
    void Report(
        int operationSeed,
        string metadataText,
        SafeFileHandle destinationCarrierHandle);
}
