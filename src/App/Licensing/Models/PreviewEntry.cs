namespace App.Licensing.Models;

/// <summary>
/// A feature preview: which descriptor it shows and the texts that explain it.
/// </summary>
public sealed partial class PreviewEntry
{
    public PreviewEntry(string descriptor)
    {
        Descriptor = descriptor;
    }

    public string Descriptor { get; init; }

    /// <summary>
    /// The hash covers the same ten members as Equals, so equal entries hash equally. A member
    /// added to one must be added to both.
    /// </summary>
    public override int GetHashCode()
    {
        // The products overflow and wrap in the default unchecked context. A null string
        // contributes 0.
        return ((((((((EqualityComparer<Type>.Default.GetHashCode(EqualityContract) * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Descriptor)) * -1521134295
            + EqualityComparer<string>.Default.GetHashCode(AnalystValue)) * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Workflow)) * -1521134295
            + EqualityComparer<string>.Default.GetHashCode(Safety)) * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Limitations)) * -1521134295
            + IsDemonstration.GetHashCode()) * -1521134295 + EqualityComparer<string>.Default.GetHashCode(DemonstrationLabel)) * -1521134295
            + EqualityComparer<string>.Default.GetHashCode(DemonstrationResult)) * -1521134295 + EqualityComparer<Uri>.Default.GetHashCode(UpgradeUrl);
    }

    /// <summary>
    /// Strings are compared ordinally through ==, and UpgradeUrl through Uri's own Equals. A
    /// differing EqualityContract makes entries unequal.
    /// </summary>
    public bool Equals(PreviewEntry other)
    {
        if ((object)this == other) { return true; }
        return (object)other != null
            && EqualityContract == other.EqualityContract
            && Descriptor == other.Descriptor
            && AnalystValue == other.AnalystValue
            && Workflow == other.Workflow
            && Safety == other.Safety
            && Limitations == other.Limitations
            && IsDemonstration == other.IsDemonstration
            && DemonstrationLabel == other.DemonstrationLabel
            && DemonstrationResult == other.DemonstrationResult
            && EqualityComparer<Uri>.Default.Equals(UpgradeUrl, other.UpgradeUrl);
    }
}
