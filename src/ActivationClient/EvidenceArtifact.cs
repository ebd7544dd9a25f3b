/*
 * Immutable record that pairs a display name and raw evidence bytes with the root observation
 * identifier they belong to; the constructor stores its arguments without checking them.
 */
namespace ActivationClient;

public sealed record EvidenceArtifact
{
    public EvidenceArtifact(string displayName, ReadOnlyMemory<byte> content, string rootObservationId)
    {
        DisplayName = displayName;
        Content = content;
        RootObservationId = rootObservationId;
    }

    public string DisplayName { get; }

    public ReadOnlyMemory<byte> Content { get; }

    public string RootObservationId { get; }
}
