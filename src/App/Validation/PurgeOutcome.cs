/*
 * Lists four results of verifying a purge, one of them a retryable failure.
 */
namespace App.Validation;

public enum PurgeOutcome
{
    Deleted,
    NotProven,
    Unsupported,
    FailedRetryable
}
