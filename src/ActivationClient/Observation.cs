/*
 * An immutable record of one observation, including whether it came from demonstration data.
 */
using System;

namespace ActivationClient;

public sealed record Observation(
    string RootObservationId,
    string Provider,
    string PolicyId,
    DateTimeOffset ObservedAtUtc,
    string Summary,
    bool IsDemonstration);
