/*
 * Holds the in-memory model of the preview catalog and the table of known descriptors.
 * PreviewEntry and PreviewCatalog carry init-only values with value equality, a text form and
 * copying, and PreviewCatalog can also be deconstructed. CatalogDefinitions.LoadCatalog gets the
 * preview resource through BoundedCatalogReader's size-limited read and passes the bytes to Parse.
 * KnownIds comes from the descriptor table, and BoundedCatalogReader.ValidateKnownId checks ids
 * against it.
 */
using System.Collections.Immutable;
using System.Runtime.CompilerServices;
using System.Text;
using App.SecureResources;

namespace App.Licensing.Models;
public sealed partial class PreviewEntry : IEquatable<PreviewEntry>
{
    /// <summary>
    /// EqualityContract is kept in equality and the hash so that only instances of this exact type
    /// compare equal.
    /// </summary>
    private Type EqualityContract { get { return typeof(PreviewEntry); } }
    /// <summary>
    /// Unlike DisplayOptions, these properties are non-nullable and UpgradeUrl is a Uri, not a
    /// string. They are init-only, so their values can only be set in a constructor or an object
    /// initializer.
    /// </summary>
    public string AnalystValue { get; init; }
    public string Workflow { get; init; }
    public string Safety { get; init; }
    public string Limitations { get; init; }
    public bool IsDemonstration { get; init; }
    public string DemonstrationLabel { get; init; }
    public string DemonstrationResult { get; init; }
    public Uri UpgradeUrl { get; init; }

    /// <summary>
    /// The text is the header from the resource strings, the member list, a space and a closing
    /// brace. PrintMembers always returns true, so the space before the brace is always added.
    /// </summary>
    public override string ToString()
    {
        StringBuilder builder = new StringBuilder();
        builder.Append(ResourceStrings.GetString(73));
        builder.Append(ResourceStrings.GetString(1));
        if (PrintMembers(builder)) { builder.Append(' '); }
        builder.Append('}');
        return builder.ToString();
    }

    private bool PrintMembers(StringBuilder builder)
    {
        // Throws InsufficientExecutionStackException when little stack is left, rather than
        // letting a deep chain of nested ToString calls overflow the stack.
        RuntimeHelpers.EnsureSufficientExecutionStack();
        builder.Append(ResourceStrings.GetString(74));
        // StringBuilder.Append adds nothing for a null string, so a missing value leaves only its
        // label.
        builder.Append(Descriptor);
        builder.Append(ResourceStrings.GetString(75));
        builder.Append(AnalystValue);
        builder.Append(ResourceStrings.GetString(5));
        builder.Append(Workflow);
        builder.Append(ResourceStrings.GetString(6));
        builder.Append(Safety);
        builder.Append(ResourceStrings.GetString(7));
        builder.Append(Limitations);
        builder.Append(ResourceStrings.GetString(76));
        // Appends "True" or "False".
        builder.Append(IsDemonstration.ToString());
        builder.Append(ResourceStrings.GetString(77));
        builder.Append(DemonstrationLabel);
        builder.Append(ResourceStrings.GetString(78));
        builder.Append(DemonstrationResult);
        builder.Append(ResourceStrings.GetString(79));
        // Append(object) calls the Uri's ToString, and a null UpgradeUrl adds nothing.
        builder.Append(UpgradeUrl);
        return true;
    }

    /// <summary>
    /// Both operators go through Equals, so two null references compare equal and a null left
    /// operand returns false when the right one is not null.
    /// </summary>
    public static bool operator !=(PreviewEntry left, PreviewEntry right) { return !(left == right); }
    /// <summary>
    /// The reference check comes first, so the same instance, or two nulls, are equal without
    /// calling Equals. After it, a null left operand can only be unequal.
    /// </summary>
    public static bool operator ==(PreviewEntry left, PreviewEntry right)
    {
        if ((object)left == right) { return true; }
        return (object)left != null && left.Equals(right);
    }

    /// <summary>
    /// The as cast turns any object that is not a PreviewEntry into null, which the typed overload
    /// then handles.
    /// </summary>
    public override bool Equals(object obj) { return Equals(obj as PreviewEntry); }
    /// <summary>
    /// Clone copies each field into a new instance; UpgradeUrl and the strings are shared
    /// references.
    /// </summary>
    public PreviewEntry Clone() { return new PreviewEntry(this); }
    /// <summary>
    /// Private, so outside code can copy an entry only through Clone.
    /// </summary>
    private PreviewEntry(PreviewEntry original)
    {
        Descriptor = original.Descriptor;
        AnalystValue = original.AnalystValue;
        Workflow = original.Workflow;
        Safety = original.Safety;
        Limitations = original.Limitations;
        IsDemonstration = original.IsDemonstration;
        DemonstrationLabel = original.DemonstrationLabel;
        DemonstrationResult = original.DemonstrationResult;
        UpgradeUrl = original.UpgradeUrl;
    }
}

public sealed class PreviewCatalog : IEquatable<PreviewCatalog>
{
    /// <summary>
    /// Arguments are stored as given, without validation.
    /// </summary>
    public PreviewCatalog(string schema, ImmutableArray<PreviewEntry> entries)
    {
        Schema = schema;
        Entries = entries;
    }

    /// <summary>
    /// Returns a fixed type and the class is sealed, so the type check in Equals passes whenever
    /// both sides are PreviewCatalog.
    /// </summary>
    private Type EqualityContract { get { return typeof(PreviewCatalog); } }
    public string Schema { get; init; }
    public ImmutableArray<PreviewEntry> Entries { get; init; }

    public override string ToString()
    {
        StringBuilder builder = new StringBuilder();
        builder.Append(ResourceStrings.GetString(80));
        builder.Append(ResourceStrings.GetString(1));
        if (PrintMembers(builder)) { builder.Append(' '); }
        builder.Append('}');
        return builder.ToString();
    }

    private bool PrintMembers(StringBuilder builder)
    {
        RuntimeHelpers.EnsureSufficientExecutionStack();
        builder.Append(ResourceStrings.GetString(10));
        builder.Append(Schema);
        // The schema is followed by the entries label and the array's own text.
        builder.Append(ResourceStrings.GetString(11));
        // ImmutableArray.ToString does not list the elements, so the entries are not part of this
        // text.
        builder.Append(Entries.ToString());
        return true;
    }

    /// <summary>
    /// Same pattern as PreviewEntry's operators: a reference check first, then Equals on a non-null
    /// left operand.
    /// </summary>
    public static bool operator !=(PreviewCatalog left, PreviewCatalog right) { return !(left == right); }
    public static bool operator ==(PreviewCatalog left, PreviewCatalog right)
    {
        if ((object)left == right) { return true; }
        return (object)left != null && left.Equals(right);
    }

    /// <summary>
    /// The default comparer for ImmutableArray hashes the underlying array reference, so catalogs
    /// with equal contents in different arrays usually hash differently.
    /// </summary>
    public override int GetHashCode()
    {
        // The hash folds the type, the schema and the array with the multiplier -1521134295; it
        // stays consistent with Equals below.
        return (EqualityComparer<Type>.Default.GetHashCode(EqualityContract) * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Schema)) * -1521134295 + EqualityComparer<ImmutableArray<PreviewEntry>>.Default.GetHashCode(Entries);
    }

    public override bool Equals(object obj) { return Equals(obj as PreviewCatalog); }
    public bool Equals(PreviewCatalog other)
    {
        if ((object)this == other) { return true; }
        // ImmutableArray equality compares the underlying array reference, not the elements. Two
        // catalogs are equal only when they share the same array, even if their entries match one
        // by one. Schema is compared ordinally and case-sensitively.
        return (object)other != null
            && EqualityContract == other.EqualityContract
            && EqualityComparer<string>.Default.Equals(Schema, other.Schema)
            && EqualityComparer<ImmutableArray<PreviewEntry>>.Default.Equals(Entries, other.Entries);
    }

    public PreviewCatalog Clone() { return new PreviewCatalog(this); }
    private PreviewCatalog(PreviewCatalog original)
    {
        // The schema string is shared, not copied.
        Schema = original.Schema;
        // Entries is immutable, so the clone shares the same array.
        Entries = original.Entries;
    }

    /// <summary>
    /// Lets a caller write var (schema, entries) = catalog to take both values at once.
    /// </summary>
    public void Deconstruct(out string schema, out ImmutableArray<PreviewEntry> entries)
    {
        schema = Schema;
        entries = Entries;
    }
}

public static partial class CatalogDefinitions
{
    /// <summary>
    /// Names the preview resource's format, separate from CatalogLoader.Schema, which names the
    /// help catalog's format.
    /// </summary>
    public const string Schema = "syvirio.free-previews.en.v1";
    /// <summary>
    /// Parsing reads the preview resource, not the catalog resource.
    /// </summary>
    public static PreviewCatalog LoadCatalog() { return Parse(BoundedCatalogReader.ReadPreviewResource()); }
    /// <summary>
    /// Each descriptor key maps to a license label and availability; the keys also serve as the
    /// allowed ids.
    /// </summary>
    private static readonly ImmutableDictionary<string, LicenseInfo> KnownDescriptors = ImmutableDictionary.ToImmutableDictionary(new Dictionary<string, LicenseInfo>(StringComparer.Ordinal)
    {
        [ResourceStrings.GetString(104)] = new LicenseInfo(ResourceStrings.GetString(105), HelpAvailability.Native), [ResourceStrings.GetString(106)] = new LicenseInfo(ResourceStrings.GetString(105), HelpAvailability.Native),
        [ResourceStrings.GetString(107)] = new LicenseInfo(ResourceStrings.GetString(105), HelpAvailability.Native), [ResourceStrings.GetString(108)] = new LicenseInfo(ResourceStrings.GetString(105), HelpAvailability.Native),
        [ResourceStrings.GetString(109)] = new LicenseInfo(ResourceStrings.GetString(105), HelpAvailability.Native), [ResourceStrings.GetString(110)] = new LicenseInfo(ResourceStrings.GetString(111), HelpAvailability.InPreview),
        [ResourceStrings.GetString(112)] = new LicenseInfo(ResourceStrings.GetString(111), HelpAvailability.InPreview), [ResourceStrings.GetString(113)] = new LicenseInfo(ResourceStrings.GetString(111), HelpAvailability.InPreview),
        [ResourceStrings.GetString(114)] = new LicenseInfo(ResourceStrings.GetString(105), HelpAvailability.Unsupported), [ResourceStrings.GetString(115)] = new LicenseInfo(ResourceStrings.GetString(111), HelpAvailability.Preview),
        [ResourceStrings.GetString(116)] = new LicenseInfo(ResourceStrings.GetString(111), HelpAvailability.InPreview), [ResourceStrings.GetString(117)] = new LicenseInfo(ResourceStrings.GetString(111), HelpAvailability.InPreview),
        [ResourceStrings.GetString(118)] = new LicenseInfo(ResourceStrings.GetString(111), HelpAvailability.InPreview), [ResourceStrings.GetString(119)] = new LicenseInfo(ResourceStrings.GetString(111), HelpAvailability.InPreview),
        [ResourceStrings.GetString(120)] = new LicenseInfo(ResourceStrings.GetString(111), HelpAvailability.InPreview), [ResourceStrings.GetString(121)] = new LicenseInfo(ResourceStrings.GetString(111), HelpAvailability.InPreview)
    }, StringComparer.Ordinal);
    /// <summary>
    /// Built from the descriptor keys, so adding an id means adding a descriptor entry.
    /// </summary>
    internal static readonly ImmutableHashSet<string> KnownIds = ImmutableHashSet.ToImmutableHashSet(KnownDescriptors.Keys, StringComparer.Ordinal);
}
