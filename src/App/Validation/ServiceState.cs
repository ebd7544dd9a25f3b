/*
 * Lists service states, from Ready through recovery and degraded states to Unsupported.
 */
namespace App.Validation;

public enum ServiceState
{
    Ready,
    Recovering,
    Degraded,
    RecoveryRequired,
    Unsupported
}
