/*
 * Declares a journal with a Begin call and a Record call that takes a CommitPhase, an operation
 * id, a phase name and two file handles.
 */
using Microsoft.Win32.SafeHandles;

namespace App.Validation;

internal interface IWriteJournal
{
    void Begin();

    void Record(
        CommitPhase phase,
        string operationId,
        string phaseName,
        SafeFileHandle openObjectHandle,
        SafeFileHandle destinationCarrierHandle);
}
