using System.Text;
using System.Text.Json;
using App.Licensing.Models;

namespace Tests;

public class LicensingCatalogTests
{
    private const string Article = "{\"id\":\"scan-basics\",\"title\":\"Scan basics\",\"summary\":\"Checks a file.\",\"workflow\":\"Pick a file.\",\"safety\":\"Read only.\",\"limitations\":\"Local rules only.\",\"learnMoreUrl\":\"https://help.example.org/scan\"}";

    /// <summary>
    /// The article text is spliced in raw, so tests can corrupt one property.
    /// </summary>
    private static byte[] Document(string schema, string article) =>
        Encoding.UTF8.GetBytes("{\"schemaVersion\":\"" + schema + "\",\"articles\":[" + article + "],\"terms\":{\"hash\":\"A digest of the bytes.\"}}");

    /// <summary>
    /// A well-formed help map passes every check up to its learn-more link, whose approved host is
    /// a hidden string (BoundedCatalogReader.ParseHttpsUri), so the parse stops there.
    /// </summary>
    [Fact]
    public void WellFormedCatalogReachesTheHiddenHostCheck()
    {
        var error = Assert.Throws<InvalidDataException>(() => CatalogLoader.ParseCatalog(Document(CatalogLoader.Schema, Article)));
        // The error message starts with the name of the failing property.
        Assert.StartsWith("LearnMoreUrl", error.Message);
    }

    [Fact]
    public void MalformedCatalogsAreRejected()
    {
        var schema = Assert.Throws<InvalidDataException>(() => CatalogLoader.ParseCatalog(Document("other.v1", Article)));
        Assert.Equal("SchemaVersion", schema.Message);
        // Upper case and underscores make an id invalid.
        var badId = Assert.Throws<InvalidDataException>(() => CatalogLoader.ParseCatalog(Document(CatalogLoader.Schema, Article.Replace("scan-basics", "Scan_Basics"))));
        Assert.StartsWith("Id", badId.Message);
        // A repeated property fails inside the JSON reader (JsonException), before the catalog's
        // own checks.
        Assert.ThrowsAny<JsonException>(() => CatalogLoader.ParseCatalog(Document(CatalogLoader.Schema, Article.Replace("\"title\"", "\"id\":\"x\",\"title\""))));
        // An unknown property is refused by the reader too.
        Assert.ThrowsAny<JsonException>(() => CatalogLoader.ParseCatalog(Document(CatalogLoader.Schema, Article.Replace("\"title\"", "\"author\":\"x\",\"title\""))));
    }
}
