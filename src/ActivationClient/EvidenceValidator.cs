/*
 * Rejects a threat assessment by throwing InvalidDataException unless the envelope and each
 * observation pass fixed structural rules; the message is the caller's path plus a suffix naming
 * the failing stage.
 */
namespace ActivationClient;

internal static class EvidenceValidator
{
    /// <summary>Requires a structurally valid assessment: no demos, no impossible limit, bounded unique observations.</summary>
    internal static void Validate(ThreatAssessment value, string path)
    {
        // The envelope is rejected if any enum is undefined, ResponseCeiling is not None,
        // automatic response is authorized, the verdict is Successful, or there are not 1 to 256
        // observations.
        var invalid = !Enum.IsDefined(value.OperationStatus) || !Enum.IsDefined(value.Coverage) ||
                      !Enum.IsDefined(value.Verdict) || !Enum.IsDefined(value.ResponseCeiling) || value.ResponseCeiling != AlertMode.None ||
                      value.AutomaticResponseAuthorized || value.Verdict == MatchVerdict.Successful ||
                      value.Evidence.Count is < 1 or > 256;
        if (invalid)
        {
            throw new InvalidDataException(path + ".authoritative_envelope_invalid");
        }

        // Add returning false means a root identifier is repeated under ordinal comparison, so the
        // check fails; Add runs only after that identifier has passed Safe.
        var roots = new HashSet<string>(StringComparer.Ordinal);
        foreach (var observation in value.Evidence)
        {
            if (observation.IsDemonstration || Safe(observation.RootObservationId, 256) is false ||
                roots.Add(observation.RootObservationId) is false || Safe(observation.Provider, 1024) is false ||
                Safe(observation.PolicyId, 1024) is false || observation.ObservedAtUtc.Offset != TimeSpan.Zero ||
                Safe(observation.Summary, 4096) is false)
            {
                throw new InvalidDataException(path + ".authoritative_observation_invalid");
            }
        }
    }

    /// <summary>
    /// False for null, blank or over-long text, and for any control character, so a summary
    /// containing a tab fails.
    /// </summary>
    private static bool Safe(string value, int maximum) => string.IsNullOrWhiteSpace(value) is false && value.Length <= maximum && value.Any(char.IsControl) is false;
}
