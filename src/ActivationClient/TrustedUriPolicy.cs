/*
 * Opens the product's home page only when a given URI passes a strict check. The launcher can be
 * replaced and defaults to the shell. TryValidate runs the check first and calls the launcher only
 * if it passes, reporting why nothing was opened otherwise.
 */
using System;
using System.Diagnostics;
using App.Resources;

namespace ActivationClient;

public sealed class TrustedUriPolicy
{
    internal static readonly Uri TrustedHomeUri = new Uri("https://www.product.example/", UriKind.Absolute);

    private readonly Func<Uri, bool> launcher;

    public TrustedUriPolicy()
        : this(LaunchWithShell)
    {
    }

    public TrustedUriPolicy(Func<Uri, bool> launcher)
    {
        this.launcher = launcher ?? throw new ArgumentNullException(EncryptedStrings.Lookup(9647));
    }

    private static bool IsTrusted(Uri uri)
    {
        if (uri == null || !uri.IsAbsoluteUri)
        {
            return false;
        }

        if (!string.Equals(uri.Scheme, Uri.UriSchemeHttps, StringComparison.Ordinal))
        {
            return false;
        }

        // Both the IDN form and the Unicode form of the host must equal the expected host exactly.
        // Lookalike or differently encoded host names therefore fail.
        if (!string.Equals(uri.IdnHost, EncryptedStrings.Lookup(9651), StringComparison.Ordinal) ||
            !string.Equals(uri.Host, EncryptedStrings.Lookup(9651), StringComparison.Ordinal))
        {
            return false;
        }

        if (!uri.IsDefaultPort ||
            !string.IsNullOrEmpty(uri.UserInfo) ||
            !string.IsNullOrEmpty(uri.Fragment) ||
            !string.IsNullOrEmpty(uri.Query))
        {
            return false;
        }

        // The original text must also match the home URI character for character. A spelling
        // without the trailing slash, or with different case, is refused even though it parses to
        // the same parts.
        return string.Equals(uri.AbsolutePath, "/", StringComparison.Ordinal) &&
            uri.OriginalString.Equals(TrustedHomeUri.OriginalString, StringComparison.Ordinal);
    }

    /// <summary>
    /// Opens the URI with the launcher when it is trusted. The message says why it was not opened.
    /// </summary>
    internal bool TryValidate(Uri uri, out string message)
    {
        if (!IsTrusted(uri))
        {
            message = "The address is not the product's website.";
            return false;
        }

        if (!launcher(uri))
        {
            message = "The website could not be opened.";
            return false;
        }

        message = string.Empty;
        return true;
    }

    private static bool LaunchWithShell(Uri uri)
    {
        // Shell execution hands the absolute URI to the system's default handler. A null process
        // counts as a failure to open.
        Process process = Process.Start(new ProcessStartInfo { FileName = uri.AbsoluteUri, UseShellExecute = true });
        process?.Dispose();
        return process != null;
    }
}
