/*
 * Declares a single read-only timestamp that carries its offset from UTC.
 */
namespace App.Validation;

public interface ITimestamped
{
    DateTimeOffset Timestamp { get; }
}
