using ActivationClient;
using App.Analysis;
using App.Resources;
using VulnerabilityFeeds;

namespace Tests;

/// <summary>
/// Tests in this collection never run in parallel with each other. They write files under the base
/// directory and change the saved language.
/// </summary>
[Collection("environment")]
public class HelpAndLanguageTests
{
    [Fact]
    public void HelpSectionRendersItsTopicsAndSearchFindsThemByWord()
    {
        var catalog = new ContentCatalog();
        // An empty query returns the section's whole topic list.
        IReadOnlyList<SearchEntry> topics = catalog.Search(NavigationSection.DatabaseManager, "");
        Assert.NotEmpty(topics);

        string html = catalog.RenderSection(NavigationSection.DatabaseManager, ColorTheme.EmeraldGold, "en");
        Assert.Contains(topics[0].Slug, html);

        IReadOnlyList<SearchEntry> custom = catalog.Search(NavigationSection.DatabaseManager, "Custom_Hashes");
        Assert.Contains(custom, topic => topic.Category.Contains("Custom_Hashes"));
        Assert.Empty(catalog.Search(NavigationSection.DatabaseManager, "zebra-quasar-absent"));
    }

    /// <summary>
    /// The reader's folder and language codes are hidden strings, so the shipped explanation file
    /// is placed where the tokens point.
    /// </summary>
    [Fact]
    public void ExplanationFileIsReadAndAMalformedOneIsRejected()
    {
        string language = EncryptedStrings.Lookup(773);
        string folder = Path.Combine(AppContext.BaseDirectory, EncryptedStrings.Lookup(7305), language);
        Directory.CreateDirectory(folder);
        // The shipped file is reached by walking four levels up from the test output directory.
        string shipped = Path.Combine(AppContext.BaseDirectory, "..", "..", "..", "..", "src", "ActivationClient", "Explanations", "result-prevention.json");
        File.Copy(shipped, Path.Combine(folder, "result-prevention.json"), overwrite: true);

        ExplanationGroup overview = Assert.Single(CatalogReader.ParseGroups(language));
        Assert.Equal("Reading a scan result", overview.Title);
        Assert.Equal(3, CatalogReader.ParseItems(language).Count);
        // A language with no file is refused with InvalidDataException.
        Assert.Throws<InvalidDataException>(() => CatalogReader.ParseItems("xx"));

        string other = EncryptedStrings.Lookup(774);
        string otherFolder = Path.Combine(AppContext.BaseDirectory, EncryptedStrings.Lookup(7305), other);
        Directory.CreateDirectory(otherFolder);
        // An empty title in the second language's file makes both parsers refuse it.
        File.WriteAllText(Path.Combine(otherFolder, "result-prevention.json"), "{\"overview\": {\"scan\": {\"title\": \"\"}}, \"results\": {}}");
        Assert.Throws<InvalidDataException>(() => CatalogReader.ParseGroups(other));
        Assert.Throws<InvalidDataException>(() => CatalogReader.ParseItems(other));
    }

    [Fact]
    public void LanguageChoiceIsSavedAndUnknownCodesFallBack()
    {
        string chosen = LanguageCatalog.GetLanguages()[1].Code;
        // The code is passed in upper case, and CurrentCode must still equal the catalog's own
        // form.
        LanguagePreference.SetLanguage(chosen.ToUpperInvariant());
        Assert.Equal(chosen, LanguagePreference.CurrentCode);

        string stored = File.ReadAllText(Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, EncryptedStrings.Lookup(755)), EncryptedStrings.Lookup(7307)).Single());
        Assert.Contains(chosen, stored);

        // An unknown code falls back to the first language. A null code returns that same
        // instance.
        Assert.Equal(LanguageCatalog.GetLanguages()[0].Code, LanguageCatalog.CodeOf("no-such-language"));
        Assert.Same(LanguageCatalog.GetLanguages()[0], LanguageCatalog.Find(null!));
    }
}
