/*
 * Root of a catalog JSON document: a title and an entry list; unknown properties fail
 * deserialization.
 */
using System.Text.Json.Serialization;

namespace App.Licensing.Models;
[JsonUnmappedMemberHandling(JsonUnmappedMemberHandling.Disallow)]
internal sealed class CatalogDocument
{
    public string Title { get; init; }
    public List<DisplayOptions> Entries { get; init; }
}
