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
        CatalogDocument2 document = CatalogLoader2.DeserializeJson<CatalogDocument2>(utf8Json);
        if (!string.Equals(document.SchemaVersion, Schema, StringComparison.Ordinal))
            throw new InvalidDataException(nameof(document.SchemaVersion));
        if (document.Articles is null || document.Articles.Count > CatalogLoader2.MaximumEntries || document.Articles.Any(article => article is null))
            throw new InvalidDataException(nameof(document.Articles));
        if (document.Terms is null || document.Terms.Count > CatalogLoader2.MaximumTerms)
            throw new InvalidDataException(nameof(document.Terms));

        var articles = ImmutableArray.CreateBuilder<HelpArticle>(document.Articles.Count);
        var ids = new HashSet<string>(StringComparer.Ordinal);
        foreach (ArticleDto article in document.Articles)
        {
            CatalogLoader2.ValidateAlphanumericName(article.Id!, nameof(article.Id));
            if (!ids.Add(article.Id!))
                throw new InvalidDataException(nameof(article.Id));
            CatalogLoader2.ValidateLocalName(article.Title!, nameof(article.Title));
            CatalogLoader2.ValidateLocalName(article.Summary!, nameof(article.Summary));
            CatalogLoader2.ValidateLocalName(article.Workflow!, nameof(article.Workflow));
            CatalogLoader2.ValidateLocalName(article.Safety!, nameof(article.Safety));
            CatalogLoader2.ValidateLocalName(article.Limitations!, nameof(article.Limitations));
            Uri learnMore = CatalogLoader2.ParseHttpsUri(article.LearnMoreUrl!, nameof(article.LearnMoreUrl));
            articles.Add(new HelpArticle(article.Id!, article.Title!, article.Summary!, article.Workflow!, article.Safety!, article.Limitations!, learnMore));
        }

        foreach (KeyValuePair<string, string> term in document.Terms)
        {
            CatalogLoader2.ValidateAlphanumericName(term.Key, nameof(document.Terms));
            CatalogLoader2.ValidateLocalName(term.Value, term.Key);
        }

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
        CatalogDocument document = CatalogLoader2.DeserializeJson<CatalogDocument>(utf8Json);
        if (!string.Equals(document.Title, Schema, StringComparison.Ordinal))
            throw new InvalidDataException(nameof(document.Title));
        if (document.Entries is null || document.Entries.Count > CatalogLoader2.MaximumEntries || document.Entries.Any(entry => entry is null))
            throw new InvalidDataException(nameof(document.Entries));

        var entries = ImmutableArray.CreateBuilder<PreviewEntry>(document.Entries.Count);
        var seen = new HashSet<string>(StringComparer.Ordinal);
        foreach (DisplayOptions entry in document.Entries)
        {
            CatalogLoader2.ValidateKnownId(entry.Descriptor!, nameof(entry.Descriptor));
            if (!seen.Add(entry.Descriptor!))
                throw new InvalidDataException(nameof(entry.Descriptor));
            CatalogLoader2.ValidateLocalName(entry.AnalystValue!, nameof(entry.AnalystValue));
            CatalogLoader2.ValidateLocalName(entry.Workflow!, nameof(entry.Workflow));
            CatalogLoader2.ValidateLocalName(entry.Safety!, nameof(entry.Safety));
            CatalogLoader2.ValidateLocalName(entry.Limitations!, nameof(entry.Limitations));
            CatalogLoader2.ValidateLocalName(entry.DemonstrationLabel!, nameof(entry.DemonstrationLabel));
            CatalogLoader2.ValidateLocalName(entry.DemonstrationResult!, nameof(entry.DemonstrationResult));
            entries.Add(new PreviewEntry(entry.Descriptor!)
            {
                AnalystValue = entry.AnalystValue!,
                Workflow = entry.Workflow!,
                Safety = entry.Safety!,
                Limitations = entry.Limitations!,
                IsDemonstration = entry.IsDemonstration,
                DemonstrationLabel = entry.DemonstrationLabel!,
                DemonstrationResult = entry.DemonstrationResult!,
                UpgradeUrl = CatalogLoader2.ParseHttpsUri(entry.UpgradeUrl!, nameof(entry.UpgradeUrl)),
            });
        }

        return new PreviewCatalog(Schema, entries.MoveToImmutable());
    }
}
