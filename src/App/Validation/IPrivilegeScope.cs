/*
 * Declares a scope that SecurityIdentity enters before reading a token.
 */
namespace App.Validation;

internal interface IPrivilegeScope
{
    void Enter();
}
