using System.Collections.Immutable;

namespace App.Licensing.Models;

public static partial class CatalogLoader
{
    /// <summary>
    /// Parses the help map: the schema must be this build's, ids unique and well formed, every
    /// text plain and local, and every link an approved https address.
    /// </summary>
    internal static HelpCatalog ParseCatalog(byte[] utf8Json)
    {
        HelpMapDocument document = BoundedCatalogReader.DeserializeJson<HelpMapDocument>(utf8Json);
        // The comparison is ordinal, so a schema that differs only in case is refused.
        if (!string.Equals(document.SchemaVersion, Schema, StringComparison.Ordinal))
            throw new InvalidDataException(nameof(document.SchemaVersion));
        // A null list, too many articles or any null entry fails before the loop, so the loop can
        // read every entry.
        if (document.Articles is null || document.Articles.Count > BoundedCatalogReader.MaximumEntries || document.Articles.Any(article => article is null))
            throw new InvalidDataException(nameof(document.Articles));
        if (document.Terms is null || document.Terms.Count > BoundedCatalogReader.MaximumTerms)
            throw new InvalidDataException(nameof(document.Terms));

        // The capacity equals the count, and each pass either adds one article or throws.
        // MoveToImmutable, which requires Count to equal Capacity, therefore succeeds.
        var articles = ImmutableArray.CreateBuilder<HelpArticle>(document.Articles.Count);
        var ids = new HashSet<string>(StringComparer.Ordinal);
        foreach (ArticleDto article in document.Articles)
        {
            BoundedCatalogReader.ValidateAlphanumericName(article.Id!, nameof(article.Id));
            // Ids are compared ordinally, so "Help" and "help" are distinct and both allowed.
            if (!ids.Add(article.Id!))
                throw new InvalidDataException(nameof(article.Id));
            BoundedCatalogReader.ValidateLocalName(article.Title!, nameof(article.Title));
            BoundedCatalogReader.ValidateLocalName(article.Summary!, nameof(article.Summary));
            BoundedCatalogReader.ValidateLocalName(article.Workflow!, nameof(article.Workflow));
            BoundedCatalogReader.ValidateLocalName(article.Safety!, nameof(article.Safety));
            BoundedCatalogReader.ValidateLocalName(article.Limitations!, nameof(article.Limitations));
            Uri learnMore = BoundedCatalogReader.ParseHttpsUri(article.LearnMoreUrl!, nameof(article.LearnMoreUrl));
            articles.Add(new HelpArticle(article.Id!, article.Title!, article.Summary!, article.Workflow!, article.Safety!, article.Limitations!, learnMore));
        }

        foreach (KeyValuePair<string, string> term in document.Terms)
        {
            BoundedCatalogReader.ValidateAlphanumericName(term.Key, nameof(document.Terms));
            // Each value is checked under its own key, so an error names the offending term.
            BoundedCatalogReader.ValidateLocalName(term.Value, term.Key);
        }

        // Terms are copied into an ordinal immutable dictionary, so later changes to the document
        // do not reach the catalog.
        return new HelpCatalog(Schema, articles.MoveToImmutable(), document.Terms.ToImmutableDictionary(StringComparer.Ordinal));
    }
}

public static partial class CatalogDefinitions
{
    /// <summary>
    /// Parses the preview resource: the title must name this schema, and every entry a known
    /// descriptor, once, with plain local texts and an approved https upgrade link.
    /// </summary>
    internal static PreviewCatalog Parse(byte[] utf8Json)
    {
        CatalogDocument document = BoundedCatalogReader.DeserializeJson<CatalogDocument>(utf8Json);
        // The title is compared ordinally with the schema and must match it exactly.
        if (!string.Equals(document.Title, Schema, StringComparison.Ordinal))
            throw new InvalidDataException(nameof(document.Title));
        if (document.Entries is null || document.Entries.Count > BoundedCatalogReader.MaximumEntries || document.Entries.Any(entry => entry is null))
            throw new InvalidDataException(nameof(document.Entries));

        // The capacity is the entry count, and each pass adds one entry or throws, so
        // MoveToImmutable finds the builder full.
        var entries = ImmutableArray.CreateBuilder<PreviewEntry>(document.Entries.Count);
        var seen = new HashSet<string>(StringComparer.Ordinal);
        foreach (DisplayOptions entry in document.Entries)
        {
            BoundedCatalogReader.ValidateKnownId(entry.Descriptor!, nameof(entry.Descriptor));
            // Each descriptor may appear only once, compared ordinally.
            if (!seen.Add(entry.Descriptor!))
                throw new InvalidDataException(nameof(entry.Descriptor));
            BoundedCatalogReader.ValidateLocalName(entry.AnalystValue!, nameof(entry.AnalystValue));
            BoundedCatalogReader.ValidateLocalName(entry.Workflow!, nameof(entry.Workflow));
            BoundedCatalogReader.ValidateLocalName(entry.Safety!, nameof(entry.Safety));
            BoundedCatalogReader.ValidateLocalName(entry.Limitations!, nameof(entry.Limitations));
            BoundedCatalogReader.ValidateLocalName(entry.DemonstrationLabel!, nameof(entry.DemonstrationLabel));
            BoundedCatalogReader.ValidateLocalName(entry.DemonstrationResult!, nameof(entry.DemonstrationResult));
            entries.Add(new PreviewEntry(entry.Descriptor!)
            {
                AnalystValue = entry.AnalystValue!,
                Workflow = entry.Workflow!,
                Safety = entry.Safety!,
                Limitations = entry.Limitations!,
                IsDemonstration = entry.IsDemonstration,
                DemonstrationLabel = entry.DemonstrationLabel!,
                DemonstrationResult = entry.DemonstrationResult!,
                UpgradeUrl = BoundedCatalogReader.ParseHttpsUri(entry.UpgradeUrl!, nameof(entry.UpgradeUrl)),
            });
        }

        return new PreviewCatalog(Schema, entries.MoveToImmutable());
    }
}
