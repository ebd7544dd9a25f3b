/*
 * Builds a user identity from a Windows access token or from a SID string, and classifies whether
 * it is a standard account. The token path validates the handle and holds a reference on it while
 * a WindowsIdentity reads the user SID. An optional privilege scope is entered first. An account
 * counts as standard only when it is authenticated and its SID is not among five resource-provided
 * values.
 */
using System.Security.Principal;
using Microsoft.Win32.SafeHandles;
using Resources;

namespace App.Validation;

public sealed class SecurityIdentity
{
    private static readonly HashSet<string> _privilegedAuthorities = new(StringComparer.Ordinal)
    {
        ResourceStrings.GetString(205),
        ResourceStrings.GetString(206),
        ResourceStrings.GetString(207),
        ResourceStrings.GetString(208),
        ResourceStrings.GetString(209)
    };

    private SecurityIdentity(string userSid, bool isAuthenticated)
    {
        Sid = userSid;
        IsStandardAccount =
            isAuthenticated &&
            !_privilegedAuthorities.Contains(userSid);
    }

    internal string Sid
    {
        get;
    }

    internal bool IsStandardAccount
    {
        get;
    }

    public static SecurityIdentity FromToken(
        SafeAccessTokenHandle tokenHandle)
    {
        return FromTokenImpersonated(tokenHandle, null);
    }

    internal static SecurityIdentity FromTokenImpersonated(
        SafeAccessTokenHandle tokenHandle,
        IPrivilegeScope? privilegeScope)
    {
        // Rejects null, invalid or closed handles before any reference is taken.
        ArgumentNullException.ThrowIfNull(
            tokenHandle,
            ResourceStrings.GetString(202));

        if (tokenHandle.IsInvalid ||
            tokenHandle.IsClosed)
        {
            throw new ArgumentException(
                ResourceStrings.GetString(203),
                ResourceStrings.GetString(202));
        }

        var callerReferenceAdded = false;

        try
        {
            // Keeps the handle from being released while its raw value is used below; the finally
            // releases the reference only if it was added.
            tokenHandle.DangerousAddRef(
                ref callerReferenceAdded);

            privilegeScope?
                .Enter();

            using var identity =
                new WindowsIdentity(
                    tokenHandle.DangerousGetHandle());

            var userSid = identity.User?.Value;

            // Rejects a token with no user SID rather than producing an identity with a null Sid.
            if (userSid is null)
            {
                throw new UnauthorizedAccessException(
                    ResourceStrings.GetString(204));
            }

            return new SecurityIdentity(
                userSid,
                identity.IsAuthenticated);
        }
        finally
        {
            if (callerReferenceAdded)
            {
                tokenHandle.DangerousRelease();
            }
        }
    }

    internal static SecurityIdentity FromSid(
        string userSid,
        bool isAuthenticated = true)
    {
        return new SecurityIdentity(
            userSid,
            isAuthenticated);
    }
}
