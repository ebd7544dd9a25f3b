/*
 * Immutable catalog bundling a schema string, ordered help entries, and term lookups.
 */
using System.Collections.Immutable;

namespace App.Licensing.Models;

public sealed record class HelpCatalog(
    string Schema,
    ImmutableArray<HelpArticle> Entries,
    ImmutableDictionary<string, string> Terms);
