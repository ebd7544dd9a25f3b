/*
 * Declares a callback that receives a revalidated carrier file handle.
 */
using Microsoft.Win32.SafeHandles;

namespace App.Validation;

internal interface IFileHandleReceiver
{
    void Receive(SafeFileHandle revalidatedCarrierHandle);
}
