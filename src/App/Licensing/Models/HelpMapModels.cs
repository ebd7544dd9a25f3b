/*
 * Mutable JSON shapes for the help map, deserialized before conversion into the immutable records;
 * every member is nullable, so missing fields arrive as null rather than failing.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace App.Licensing.Models;

/// <summary>
/// Disallowing unmapped members makes deserialization throw on any unexpected JSON property, here
/// and in ArticleDto.
/// </summary>
[JsonUnmappedMemberHandling(JsonUnmappedMemberHandling.Disallow)]
internal sealed class HelpMapDocument
{
    public string? SchemaVersion { get; init; }

    public List<ArticleDto>? Articles { get; init; }

    public Dictionary<string, string>? Terms { get; init; }
}

[JsonUnmappedMemberHandling(JsonUnmappedMemberHandling.Disallow)]
internal sealed class ArticleDto
{
    public string? Id { get; init; }

    public string? Title { get; init; }

    public string? Summary { get; init; }

    public string? Workflow { get; init; }

    public string? Safety { get; init; }

    public string? Limitations { get; init; }

    /// <summary>
    /// Kept as raw text here; HelpArticle holds it as a Uri.
    /// </summary>
    public string? LearnMoreUrl { get; init; }
}
