/*
 * Fixed edition switches and notice texts. This build is permanently free and its paid pages can
 * be reached, but paid controls, their handlers and license activation are off. Because the
 * switches are const, their values are built into any code that reads them. The notices are loaded
 * from the resource table when the class is first used.
 */
using App.Resources;

namespace ActivationClient;

internal static class ProductEdition
{
    internal const bool IsPermanentFree = true;
    internal const bool PaidPagesAreNavigable = true;
    internal const bool PaidOperationalControlsEnabled = false;
    internal const bool PaidOperationalHandlersBound = false;
    internal const bool LicenseActivationAvailable = false;

    internal static readonly string[] Notices =
    {
        EncryptedStrings.Lookup(9638),
        EncryptedStrings.Lookup(9639),
        EncryptedStrings.Lookup(9640),
        EncryptedStrings.Lookup(9641),
        EncryptedStrings.Lookup(8604),
        EncryptedStrings.Lookup(9642),
        EncryptedStrings.Lookup(9643),
        EncryptedStrings.Lookup(9644),
        EncryptedStrings.Lookup(9645),
        EncryptedStrings.Lookup(9646),
        EncryptedStrings.Lookup(8896),
    };
}
