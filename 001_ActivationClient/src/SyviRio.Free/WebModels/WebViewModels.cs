using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using App.Analysis;
using App.Resources;

namespace VulnerabilityFeeds;

public sealed class ReportBuilder
{
    /// <summary>
    /// Camel-case property names are what the page script reads. The default JavaScript encoder
    /// escapes HTML-sensitive characters inside string values.
    /// </summary>
    private static readonly System.Text.Json.JsonSerializerOptions JsonOptions = new System.Text.Json.JsonSerializerOptions
    {
        PropertyNamingPolicy = System.Text.Json.JsonNamingPolicy.CamelCase,
        Encoder = System.Text.Encodings.Web.JavaScriptEncoder.Default
    };

    /// <summary>
    /// Builds one complete HTML page. Groups are listed in ascending Count order, and each group
    /// shows only the entries whose Title equals its Label, ignoring case. The page also embeds the
    /// entries as JSON for the script.
    /// </summary>
    public string BuildReport(string title, string subtitle, string heading, string statusText, NavigationSection section, IReadOnlyList<ProgressInfo> groups, IReadOnlyList<SearchEntry> entries, string selectedGroup, string searchText, ColorTheme theme, string language = "en", bool alternateMode = false, IReadOnlyDictionary<string, int>? entryNumbers = null, int? numberedCount = null)
    {
        // Ascending by Count. Groups with equal counts keep their input order, because OrderBy is
        // stable.
        var ordered = groups.OrderBy(group => group.Count).ToArray();
        // Keyed by Title ignoring case, so "Foo" and "foo" entries fall into the same group.
        var entriesByTitle = entries.GroupBy(entry => entry.Title, StringComparer.OrdinalIgnoreCase).ToDictionary(grouping => grouping.Key, grouping => grouping.ToArray(), StringComparer.OrdinalIgnoreCase);
        // Lowercased theme name, used as a page attribute value, e.g. EmeraldGold becomes
        // "emeraldgold".
        var themeName = theme.ToString().ToLowerInvariant();
        var groupName = ResolveGroupName(ordered, selectedGroup);
        var entryCount = entries.Count;
        // A null query is treated as empty. Surrounding spaces are trimmed before it is shown or
        // used for highlighting.
        var terms = searchText?.Trim() ?? "";
        var builtIn = entries.Where(entry => entry.Title.Equals(EncryptedStrings.Lookup(797), StringComparison.OrdinalIgnoreCase)).ToArray();
        // When the caller gives no numbering, entries in builtIn are numbered from 1 in list
        // order. ToDictionary throws if two of them share a slug, ignoring case.
        entryNumbers ??= builtIn.Select((entry, index) => new KeyValueCount<string, int>(entry.Slug, index + 1)).ToDictionary(pair => pair.Key, pair => pair.Value, StringComparer.OrdinalIgnoreCase);
        // With the default numbering, the count is the number of builtIn entries. When it is 0,
        // AppendEntry shows no badges.
        numberedCount ??= builtIn.Length;
        var html = new StringBuilder();
        html.AppendLine(EncryptedStrings.Lookup(7622));
        // The language value is attribute-encoded. alternateMode only picks which of two fixed
        // fragments goes into the same tag.
        html.AppendLine(EncryptedStrings.Lookup(7623) + EncodeAttribute(language) + EncryptedStrings.Lookup(7624) + (alternateMode ? EncryptedStrings.Lookup(7626) : EncryptedStrings.Lookup(7625)) + EncryptedStrings.Lookup(7627));
        html.AppendLine(EncryptedStrings.Lookup(7628));
        html.AppendLine(EncryptedStrings.Lookup(7629));
        html.AppendLine(EncryptedStrings.Lookup(7630));
        html.AppendLine(EncryptedStrings.Lookup(7631));
        html.AppendLine(EncryptedStrings.Lookup(7632) + Encode(title) + EncryptedStrings.Lookup(7633));
        html.AppendLine(EncryptedStrings.Lookup(7634));
        html.AppendLine(BuildThemeStyle(theme));
        html.AppendLine(EncryptedStrings.Lookup(7635));
        html.AppendLine(EncryptedStrings.Lookup(7636));
        html.AppendLine(EncryptedStrings.Lookup(7637) + themeName + EncryptedStrings.Lookup(7627));
        html.AppendLine(EncryptedStrings.Lookup(7638));
        html.AppendLine(EncryptedStrings.Lookup(7639));
        html.AppendLine(EncryptedStrings.Lookup(7640));
        html.AppendLine(EncryptedStrings.Lookup(7641) + Encode(heading) + EncryptedStrings.Lookup(7642));
        html.AppendLine(EncryptedStrings.Lookup(7643) + Encode(title) + EncryptedStrings.Lookup(7644));
        html.AppendLine(EncryptedStrings.Lookup(7645) + Encode(subtitle) + EncryptedStrings.Lookup(7642));
        html.AppendLine(EncryptedStrings.Lookup(7646));
        html.AppendLine(EncryptedStrings.Lookup(7647));
        html.AppendLine(EncryptedStrings.Lookup(7648) + entryCount.ToString(EncryptedStrings.Lookup(802)) + EncryptedStrings.Lookup(7649));
        html.AppendLine(EncryptedStrings.Lookup(7650) + Encode(statusText) + EncryptedStrings.Lookup(7651));
        html.AppendLine(EncryptedStrings.Lookup(7646));
        html.AppendLine(EncryptedStrings.Lookup(7652));
        html.AppendLine(EncryptedStrings.Lookup(7653));
        html.AppendLine(EncryptedStrings.Lookup(7654) + Encode(groupName) + EncryptedStrings.Lookup(7655));
        // The query itself is highlighted with its own words, so every word of two or more
        // characters shows up marked in the summary line.
        html.AppendLine(EncryptedStrings.Lookup(7656) + (string.IsNullOrWhiteSpace(terms) ? EncryptedStrings.Lookup(7657) : Highlight(terms, terms)) + EncryptedStrings.Lookup(7655));
        html.AppendLine(EncryptedStrings.Lookup(7652));
        AppendSectionNotes(html, section);
        // An empty entry list renders the fixed empty-state block and skips the group loop
        // entirely.
        if (entries.Count == 0)
        {
            html.AppendLine(EncryptedStrings.Lookup(7658));
            html.AppendLine(EncryptedStrings.Lookup(7659));
            html.AppendLine(EncryptedStrings.Lookup(7660));
            html.AppendLine(EncryptedStrings.Lookup(7652));
        }
        else
        {
            foreach (var group in ordered)
            {
                // Groups with no matching entries are left out, so an empty heading never appears.
                if (!entriesByTitle.TryGetValue(group.Label, out var matches) || matches.Length == 0) continue;
                html.AppendLine(EncryptedStrings.Lookup(7661) + EncodeAttribute(group.Label) + EncryptedStrings.Lookup(7627));
                html.AppendLine(EncryptedStrings.Lookup(7662) + Highlight(group.Summary, terms) + EncryptedStrings.Lookup(7663));
                html.AppendLine(EncryptedStrings.Lookup(7664) + Highlight(group.Details, terms) + EncryptedStrings.Lookup(7642));
                foreach (var entry in matches)
                {
                    // An entry whose slug is not in entryNumbers gets null, and AppendEntry shows
                    // no badge for it.
                    int? number = entryNumbers.TryGetValue(entry.Slug, out var found) ? found : null;
                    AppendEntry(html, entry, terms, number, numberedCount.Value);
                }
                html.AppendLine(EncryptedStrings.Lookup(7652));
            }
        }
        html.AppendLine(EncryptedStrings.Lookup(7665));
        html.AppendLine(EncryptedStrings.Lookup(7666));
        // Only slug, summary and title are embedded for the page script, in that order, for every
        // entry, including entries that no group shows.
        html.AppendLine(ToJson(entries.Select(entry => new Triple<string, string, string>(entry.Slug, entry.Summary, entry.Title)).ToArray()));
        html.AppendLine(EncryptedStrings.Lookup(7667));
        html.AppendLine(EncryptedStrings.Lookup(7668));
        html.AppendLine(GetScript());
        html.AppendLine(EncryptedStrings.Lookup(7667));
        html.AppendLine(EncryptedStrings.Lookup(7669));
        html.AppendLine(EncryptedStrings.Lookup(7670));
        return html.ToString();
    }

    /// <summary>
    /// Renders one entry card. A few entries, chosen by slug and compared ignoring case, also get
    /// an extra block: the function guide, the reference tables or the capability matrix.
    /// </summary>
    private static void AppendEntry(StringBuilder html, SearchEntry entry, string terms, int? number, int numberedCount)
    {
        var cssClass = entry.Slug.Equals(EncryptedStrings.Lookup(4800), StringComparison.OrdinalIgnoreCase) ? EncryptedStrings.Lookup(7672) : EncryptedStrings.Lookup(7671);
        html.AppendLine(EncryptedStrings.Lookup(7673) + cssClass + EncryptedStrings.Lookup(7674) + EncodeAttribute(entry.Slug) + EncryptedStrings.Lookup(7627));
        html.AppendLine(EncryptedStrings.Lookup(7675));
        // The badge needs both a number and a positive numbered count. Otherwise it is an empty
        // string and the summary starts the line.
        var badge = !number.HasValue || numberedCount <= 0 ? "" : EncryptedStrings.Lookup(7676) + number.Value.ToString(EncryptedStrings.Lookup(802)) + EncryptedStrings.Lookup(7677);
        html.AppendLine(EncryptedStrings.Lookup(7678) + badge + Highlight(entry.Summary, terms) + EncryptedStrings.Lookup(7679));
        if (!string.IsNullOrWhiteSpace(entry.Keywords))
        {
            html.AppendLine(EncryptedStrings.Lookup(7680) + Highlight(entry.Keywords, terms) + EncryptedStrings.Lookup(7649));
        }

        html.AppendLine(EncryptedStrings.Lookup(7646));
        if (!string.IsNullOrWhiteSpace(entry.Url))
        {
            html.AppendLine(EncryptedStrings.Lookup(7681));
            html.AppendLine(EncryptedStrings.Lookup(7682) + Highlight(entry.Url, terms) + EncryptedStrings.Lookup(7683));
            html.AppendLine(EncryptedStrings.Lookup(7684) + EncodeAttribute(entry.Slug) + EncryptedStrings.Lookup(7685));
            html.AppendLine(EncryptedStrings.Lookup(7646));
        }
        // Category goes through FormatText, so embedded lists and labelled lines are laid out. The
        // other fields are only highlighted.
        html.AppendLine(EncryptedStrings.Lookup(7686) + FormatText(entry.Category, terms) + EncryptedStrings.Lookup(7646));
        if (entry.Slug.Equals(EncryptedStrings.Lookup(6853), StringComparison.OrdinalIgnoreCase))
        {
            AppendFunctionGuide(html, terms);
        }

        if (entry.Slug.Equals(EncryptedStrings.Lookup(6454), StringComparison.OrdinalIgnoreCase))
        {
            AppendReferenceTables(html, terms);
        }

        if (!string.IsNullOrWhiteSpace(entry.Section))
        {
            html.AppendLine(EncryptedStrings.Lookup(7687) + Highlight(entry.Section, terms) + EncryptedStrings.Lookup(7655));
        }

        if (!string.IsNullOrWhiteSpace(entry.Heading))
        {
            html.AppendLine(EncryptedStrings.Lookup(7688) + Highlight(entry.Heading, terms) + EncryptedStrings.Lookup(7655));
        }

        // Aliases is read without a null check, so it must be non-null, even if empty.
        if (entry.Aliases.Count > 0)
        {
            html.AppendLine(EncryptedStrings.Lookup(7689));
            foreach (var alias in entry.Aliases)
            {
                html.AppendLine(EncryptedStrings.Lookup(7648) + Highlight(alias, terms) + EncryptedStrings.Lookup(7649));
            }
            html.AppendLine(EncryptedStrings.Lookup(7646));
        }

        if (entry.Slug.Equals(EncryptedStrings.Lookup(4509), StringComparison.OrdinalIgnoreCase))
        {
            AppendCapabilityMatrix(html);
        }

        html.AppendLine(EncryptedStrings.Lookup(7690));
    }

    /// <summary>
    /// Static reference rows. Each cell is highlighted against the search terms, so matches inside
    /// these tables are marked too.
    /// </summary>
    private static void AppendReferenceTables(StringBuilder html, string terms)
    {
        var rows = new (string score, string title, string urls, string preview)[]
        {
            (score: EncryptedStrings.Lookup(7691), title: EncryptedStrings.Lookup(7692), urls: EncryptedStrings.Lookup(7693), preview: EncryptedStrings.Lookup(7694)),
            (EncryptedStrings.Lookup(7695), EncryptedStrings.Lookup(7696), EncryptedStrings.Lookup(7697), EncryptedStrings.Lookup(7698)),
            (EncryptedStrings.Lookup(7699), EncryptedStrings.Lookup(7700), EncryptedStrings.Lookup(7701), EncryptedStrings.Lookup(7702)),
            (EncryptedStrings.Lookup(7703), EncryptedStrings.Lookup(7704), EncryptedStrings.Lookup(7705), EncryptedStrings.Lookup(7706)),
            (EncryptedStrings.Lookup(7707), EncryptedStrings.Lookup(7708), EncryptedStrings.Lookup(7709), EncryptedStrings.Lookup(7710)),
            (EncryptedStrings.Lookup(7711), EncryptedStrings.Lookup(7712), EncryptedStrings.Lookup(7713), EncryptedStrings.Lookup(7714))
        };

        html.AppendLine(EncryptedStrings.Lookup(7715));
        html.AppendLine(EncryptedStrings.Lookup(7716));
        html.AppendLine(EncryptedStrings.Lookup(7717));
        html.AppendLine(EncryptedStrings.Lookup(7718));
        foreach (var row in rows)
        {
            html.Append(EncryptedStrings.Lookup(7719)).Append(Highlight(row.score, terms)).Append(EncryptedStrings.Lookup(7720)).Append(Highlight(row.title, terms)).Append(EncryptedStrings.Lookup(7721)).Append(Highlight(row.urls, terms)).Append(EncryptedStrings.Lookup(7722)).Append(Highlight(row.preview, terms)).AppendLine(EncryptedStrings.Lookup(7723));
        }

        html.AppendLine(EncryptedStrings.Lookup(7724));
        var techniques = new (string technique, string api, string why)[]
        {
            (technique: EncryptedStrings.Lookup(77), api: EncryptedStrings.Lookup(7725), why: EncryptedStrings.Lookup(7726)),
            (EncryptedStrings.Lookup(7727), EncryptedStrings.Lookup(7728), EncryptedStrings.Lookup(7729)),
            (EncryptedStrings.Lookup(7730), EncryptedStrings.Lookup(7731), EncryptedStrings.Lookup(7732)),
            (EncryptedStrings.Lookup(7733), EncryptedStrings.Lookup(7734), EncryptedStrings.Lookup(7735)),
            (EncryptedStrings.Lookup(7736), EncryptedStrings.Lookup(7737), EncryptedStrings.Lookup(7738)),
            (EncryptedStrings.Lookup(7739), EncryptedStrings.Lookup(7740), EncryptedStrings.Lookup(7741)),
            (EncryptedStrings.Lookup(7742), EncryptedStrings.Lookup(7743), EncryptedStrings.Lookup(7744))
        };
        html.AppendLine(EncryptedStrings.Lookup(7745));
        html.AppendLine(EncryptedStrings.Lookup(7746));
        html.AppendLine(EncryptedStrings.Lookup(7747));
        foreach (var technique in techniques)
        {
            html.Append(EncryptedStrings.Lookup(7748)).Append(Highlight(technique.technique, terms)).Append(EncryptedStrings.Lookup(7749)).Append(Highlight(technique.api, terms)).Append(EncryptedStrings.Lookup(7721)).Append(Highlight(technique.why, terms)).AppendLine(EncryptedStrings.Lookup(7723));
        }

        html.AppendLine(EncryptedStrings.Lookup(7724));
        html.AppendLine(EncryptedStrings.Lookup(7750));
    }

    /// <summary>
    /// Renders the Windows API guide. Summary counts come from FunctionRegistry, followed by a
    /// per-module table, a credits table and one card for each resolved signature.
    /// </summary>
    private static void AppendFunctionGuide(StringBuilder html, string terms)
    {
        var functions = SignatureCatalog.ResolveSignatures();
        var matched = SignatureCatalog.MatchedFunctionNames();
        var unique = SignatureCatalog.SortedDistinctFunctionNames();
        var exportCount = FunctionRegistry.Functions.Count;
        // Modules are counted ignoring case, while families are counted by exact ordinal match.
        // Two families that differ only in case count twice.
        var moduleCount = FunctionRegistry.Functions.Select(export => export.Module).Distinct(StringComparer.OrdinalIgnoreCase).Count();
        var familyCount = FunctionRegistry.Functions.Select(export => export.Family).Distinct(StringComparer.Ordinal).Count();
        var numberFormat = EncryptedStrings.Lookup(802);
        html.AppendLine(EncryptedStrings.Lookup(7751));
        html.AppendLine(EncryptedStrings.Lookup(7752));
        html.AppendLine(EncryptedStrings.Lookup(7753));
        html.AppendLine(EncryptedStrings.Lookup(7754) + exportCount.ToString(numberFormat) + EncryptedStrings.Lookup(7755));
        html.AppendLine(EncryptedStrings.Lookup(7756) + functions.Count.ToString(numberFormat) + EncryptedStrings.Lookup(7757) + exportCount.ToString(numberFormat) + EncryptedStrings.Lookup(7758));
        html.AppendLine(EncryptedStrings.Lookup(7759) + moduleCount.ToString(numberFormat) + EncryptedStrings.Lookup(7760));
        html.AppendLine(EncryptedStrings.Lookup(7761) + familyCount.ToString(numberFormat) + EncryptedStrings.Lookup(7762));
        html.AppendLine(EncryptedStrings.Lookup(7646));
        // The matched and unique name lists are each shown only when they hold at least one name.
        if (matched.Count > 0)
        {
            html.AppendLine(EncryptedStrings.Lookup(7763) + matched.Count.ToString(numberFormat) + EncryptedStrings.Lookup(7764) + Highlight(string.Join(EncryptedStrings.Lookup(7765), matched), terms) + EncryptedStrings.Lookup(7766));
        }

        if (unique.Count > 0)
        {
            html.AppendLine(EncryptedStrings.Lookup(7767) + Highlight(string.Join(EncryptedStrings.Lookup(7765), unique), terms) + EncryptedStrings.Lookup(7766));
        }

        html.AppendLine(EncryptedStrings.Lookup(7768));
        html.AppendLine(EncryptedStrings.Lookup(7769));
        html.AppendLine(EncryptedStrings.Lookup(7770));
        html.AppendLine(EncryptedStrings.Lookup(7771));
        html.AppendLine(EncryptedStrings.Lookup(7772));
        html.AppendLine(EncryptedStrings.Lookup(7773));
        html.AppendLine(EncryptedStrings.Lookup(7774));
        html.AppendLine(EncryptedStrings.Lookup(7775));
        html.AppendLine(EncryptedStrings.Lookup(7776));
        html.AppendLine(EncryptedStrings.Lookup(7777));
        html.AppendLine(EncryptedStrings.Lookup(7724));
        html.AppendLine(EncryptedStrings.Lookup(7778));
        html.AppendLine(EncryptedStrings.Lookup(7779));
        html.AppendLine(EncryptedStrings.Lookup(7780));
        // One row per module, grouped and sorted ignoring case. The key shown is the first
        // spelling met in the registry.
        foreach (var module in FunctionRegistry.Functions.GroupBy(export => export.Module, StringComparer.OrdinalIgnoreCase).OrderBy(grouping => grouping.Key, StringComparer.OrdinalIgnoreCase))
        {
            // Each module's families are listed once each, in ordinal order.
            var families = string.Join(EncryptedStrings.Lookup(7765), module.Select(export => export.Family).Distinct(StringComparer.Ordinal).Order(StringComparer.Ordinal));
            var note = module.Key.Equals(EncryptedStrings.Lookup(3513), StringComparison.OrdinalIgnoreCase) ? EncryptedStrings.Lookup(7782) : EncryptedStrings.Lookup(7781);
            html.AppendLine(EncryptedStrings.Lookup(7719) + Highlight(module.Key, terms) + EncryptedStrings.Lookup(7783) + module.Count().ToString(numberFormat) + EncryptedStrings.Lookup(7722) + Highlight(families, terms) + EncryptedStrings.Lookup(7722) + Highlight(note, terms) + EncryptedStrings.Lookup(7723));
        }

        html.AppendLine(EncryptedStrings.Lookup(7724));
        html.AppendLine(EncryptedStrings.Lookup(7784));
        html.AppendLine(EncryptedStrings.Lookup(7785));
        html.AppendLine(EncryptedStrings.Lookup(7786));
        html.AppendLine(EncryptedStrings.Lookup(7787));
        html.AppendLine(EncryptedStrings.Lookup(7788));
        html.AppendLine(EncryptedStrings.Lookup(7789));
        var credits = new (string module, string title, string credit, string detail)[]
        {
            (module: EncryptedStrings.Lookup(7790), title: EncryptedStrings.Lookup(7791), credit: EncryptedStrings.Lookup(7792), detail: EncryptedStrings.Lookup(7793)),
            (EncryptedStrings.Lookup(7794), EncryptedStrings.Lookup(7795), EncryptedStrings.Lookup(7796), EncryptedStrings.Lookup(7797)),
            (EncryptedStrings.Lookup(7798), EncryptedStrings.Lookup(7799), EncryptedStrings.Lookup(7800), EncryptedStrings.Lookup(7801)),
            (EncryptedStrings.Lookup(1530), EncryptedStrings.Lookup(7802), EncryptedStrings.Lookup(7803), EncryptedStrings.Lookup(7804)),
            (EncryptedStrings.Lookup(7805), EncryptedStrings.Lookup(7806), EncryptedStrings.Lookup(7807), EncryptedStrings.Lookup(7808)),
            (EncryptedStrings.Lookup(7809), EncryptedStrings.Lookup(7810), EncryptedStrings.Lookup(7811), EncryptedStrings.Lookup(7812)),
            (EncryptedStrings.Lookup(7813), EncryptedStrings.Lookup(7814), EncryptedStrings.Lookup(7815), EncryptedStrings.Lookup(7816)),
            (EncryptedStrings.Lookup(1646), EncryptedStrings.Lookup(7817), EncryptedStrings.Lookup(7818), EncryptedStrings.Lookup(7819)),
            (EncryptedStrings.Lookup(1660), EncryptedStrings.Lookup(7820), EncryptedStrings.Lookup(7821), EncryptedStrings.Lookup(7822)),
            (EncryptedStrings.Lookup(7823), EncryptedStrings.Lookup(7824), EncryptedStrings.Lookup(7825), EncryptedStrings.Lookup(7826)),
            (EncryptedStrings.Lookup(1706), EncryptedStrings.Lookup(7827), EncryptedStrings.Lookup(7828), EncryptedStrings.Lookup(7829)),
            (EncryptedStrings.Lookup(1728), EncryptedStrings.Lookup(7830), EncryptedStrings.Lookup(7831), EncryptedStrings.Lookup(7832)),
            (EncryptedStrings.Lookup(2059), EncryptedStrings.Lookup(7833), EncryptedStrings.Lookup(7834), EncryptedStrings.Lookup(7835)),
            (EncryptedStrings.Lookup(7836), EncryptedStrings.Lookup(7837), EncryptedStrings.Lookup(7838), EncryptedStrings.Lookup(7839)),
            (EncryptedStrings.Lookup(7840), EncryptedStrings.Lookup(7841), EncryptedStrings.Lookup(7842), EncryptedStrings.Lookup(7843)),
            (EncryptedStrings.Lookup(7844), EncryptedStrings.Lookup(7845), EncryptedStrings.Lookup(7846), EncryptedStrings.Lookup(7847))
        };
        foreach (var credit in credits)
        {
            html.AppendLine(EncryptedStrings.Lookup(7719) + Highlight(credit.module, terms) + EncryptedStrings.Lookup(7783) + Highlight(credit.title, terms) + EncryptedStrings.Lookup(7722) + Highlight(credit.credit, terms) + EncryptedStrings.Lookup(7722) + Highlight(credit.detail, terms) + EncryptedStrings.Lookup(7723));
        }

        html.AppendLine(EncryptedStrings.Lookup(7724));
        html.AppendLine(EncryptedStrings.Lookup(7848));
        html.AppendLine(EncryptedStrings.Lookup(7849) + functions.Count.ToString(numberFormat) + EncryptedStrings.Lookup(7850));
        foreach (var function in functions)
        {
            // FindByName must return a registry entry for every resolved function. Its Family and
            // Module are read without a null check.
            var export = FunctionRegistry.FindByName(function.Function);
            html.AppendLine(EncryptedStrings.Lookup(7851) + EncodeAttribute(function.Function) + EncryptedStrings.Lookup(7852) + EncodeAttribute(export.Family) + EncryptedStrings.Lookup(7853) + EncodeAttribute(export.Module) + EncryptedStrings.Lookup(7627));
            html.AppendLine(EncryptedStrings.Lookup(7854) + Highlight(function.Function, terms) + EncryptedStrings.Lookup(7855));
            html.AppendLine(EncryptedStrings.Lookup(7856) + Highlight(export.RuntimeModuleNote, terms) + EncryptedStrings.Lookup(7857) + Highlight(function.Function, terms) + EncryptedStrings.Lookup(7858) + Highlight(export.Family, terms) + EncryptedStrings.Lookup(7859));
            // Signature and sample go through HighlightCode, which also marks registry function
            // names and code tokens, not only the search terms.
            html.AppendLine(EncryptedStrings.Lookup(7860) + HighlightCode(function.Signature, terms) + EncryptedStrings.Lookup(7683));
            html.AppendLine(EncryptedStrings.Lookup(7861) + Highlight(function.Purpose, terms) + EncryptedStrings.Lookup(7642));
            html.AppendLine(EncryptedStrings.Lookup(7862) + EncodeAttribute(function.Function) + EncryptedStrings.Lookup(7863));
            html.AppendLine(EncryptedStrings.Lookup(7864));
            foreach (var parameter in function.Parameters)
            {
                html.AppendLine(EncryptedStrings.Lookup(7719) + Highlight(parameter.Name, terms) + EncryptedStrings.Lookup(7783) + Highlight(parameter.Meaning, terms) + EncryptedStrings.Lookup(7722) + Highlight(parameter.AnalystReading, terms) + EncryptedStrings.Lookup(7723));
            }

            html.AppendLine(EncryptedStrings.Lookup(7724));
            html.AppendLine(EncryptedStrings.Lookup(7865) + Highlight(function.ReturnValue, terms) + EncryptedStrings.Lookup(7655));
            html.AppendLine(EncryptedStrings.Lookup(7866) + Highlight(function.ThreatUse, terms) + EncryptedStrings.Lookup(7655));
            html.AppendLine(EncryptedStrings.Lookup(7867) + Highlight(function.BenignUse, terms) + EncryptedStrings.Lookup(7655));
            html.AppendLine(EncryptedStrings.Lookup(7868) + Highlight(function.AnalystGuidance, terms) + EncryptedStrings.Lookup(7655));
            html.AppendLine(EncryptedStrings.Lookup(7869) + HighlightCode(function.CppSample, terms) + EncryptedStrings.Lookup(7870));
            html.AppendLine(EncryptedStrings.Lookup(7652));
        }

        html.AppendLine(EncryptedStrings.Lookup(7871));
        html.AppendLine(EncryptedStrings.Lookup(7872));
        html.AppendLine(EncryptedStrings.Lookup(7873));
        html.AppendLine(EncryptedStrings.Lookup(7874));
        html.AppendLine(EncryptedStrings.Lookup(7875));
        html.AppendLine(EncryptedStrings.Lookup(7876));
        html.AppendLine(EncryptedStrings.Lookup(7877));
        html.AppendLine(EncryptedStrings.Lookup(7878));
        html.AppendLine(EncryptedStrings.Lookup(7879));
        html.AppendLine(EncryptedStrings.Lookup(7880));
        html.AppendLine(EncryptedStrings.Lookup(7881));
        html.AppendLine(EncryptedStrings.Lookup(7882));
        html.AppendLine(EncryptedStrings.Lookup(7724));
        html.AppendLine(EncryptedStrings.Lookup(7646));
    }

    /// <summary>
    /// Turns free text into paragraphs, ordered lists and bullet lists. Consecutive numbered lines
    /// share one list and consecutive bulleted lines share another. Any plain line, or a switch
    /// between list kinds, closes the open list first.
    /// </summary>
    private static string FormatText(string text, string terms)
    {
        var normalized = NormalizeText(text);
        // Empty and whitespace-only lines are dropped, so a blank line between two numbered items
        // does not split them into two lists.
        var lines = normalized.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries).Select(line => line.Trim()).Where(line => !string.IsNullOrWhiteSpace(line)).ToArray();
        var html = new StringBuilder();
        string? openList = null;
        foreach (var line in lines)
        {
            var numbered = Regex.Match(line, EncryptedStrings.Lookup(7883));
            var bulleted = Regex.Match(line, EncryptedStrings.Lookup(7884));
            if (numbered.Success)
            {
                if (!string.Equals(openList, EncryptedStrings.Lookup(7885), StringComparison.Ordinal))
                {
                    CloseList(html, openList);
                    string start;
                    // Only the first item of a new numbered list sets its start. A list beginning
                    // at 3 starts at 3. Numbers of 1, 0, or anything that fails to parse give the
                    // default start. Later items are numbered by the browser, whatever digits they
                    // carry.
                    if (int.TryParse(numbered.Groups[EncryptedStrings.Lookup(7886)].Value, out var number) && number > 1)
                    {
                        start = EncryptedStrings.Lookup(7887) + number + EncryptedStrings.Lookup(7888);
                    }
                    else
                    {
                        start = "";
                    }

                    html.AppendLine(EncryptedStrings.Lookup(7889) + start + EncryptedStrings.Lookup(7890));
                    openList = EncryptedStrings.Lookup(7885);
                }

                html.AppendLine(EncryptedStrings.Lookup(7891) + Highlight(numbered.Groups[EncryptedStrings.Lookup(7892)].Value, terms) + EncryptedStrings.Lookup(7893));
            }
            else if (bulleted.Success)
            {
                if (!string.Equals(openList, EncryptedStrings.Lookup(7894), StringComparison.Ordinal))
                {
                    CloseList(html, openList);
                    html.AppendLine(EncryptedStrings.Lookup(7895));
                    openList = EncryptedStrings.Lookup(7894);
                }

                html.AppendLine(EncryptedStrings.Lookup(7891) + Highlight(bulleted.Groups[EncryptedStrings.Lookup(7892)].Value, terms) + EncryptedStrings.Lookup(7893));
            }
            else
            {
                CloseList(html, openList);
                openList = null;
                html.AppendLine(EncryptedStrings.Lookup(7861) + Highlight(line, terms) + EncryptedStrings.Lookup(7642));
            }
        }
        // Closes a list still open after the last line. CloseList ignores a null tag, so text that
        // never opened a list adds nothing here.
        CloseList(html, openList);
        return html.ToString();
    }

    /// <summary>
    /// Writes the closing tag for the given list tag. Null or whitespace means no list is open and
    /// nothing is written.
    /// </summary>
    private static void CloseList(StringBuilder html, string? listTag)
    {
        if (string.IsNullOrWhiteSpace(listTag))
        {
            return;
        }

        html.AppendLine(EncryptedStrings.Lookup(7896) + listTag + EncryptedStrings.Lookup(7890));
    }

    /// <summary>
    /// Null becomes empty. CRLF and lone CR both become LF, so the line split in FormatText sees
    /// one separator only.
    /// </summary>
    private static string NormalizeText(string text)
    {
        var normalized = (text ?? "").Replace("\r\n", "\n").Replace('\r', '\n').Trim();
        if (normalized.Length == 0)
        {
            return "";
        }

        // Breaks a run-on paragraph before each "N. " item so the list parser sees one item per
        // line, e.g. "Steps: 1. Open 2. Close" becomes "Steps:\n1. Open\n2. Close". The lookbehind
        // keeps a number at the very start from gaining a blank leading line.
        normalized = Regex.Replace(normalized, "(?<!^)\\s+(?=\\d+\\.\\s)", "\n");
        // After a sentence ending in ".", "!" or "?", starts a new line before a capitalised label
        // of 3 to 49 characters followed by a colon and whitespace, e.g. "Done. Next Step: go"
        // becomes "Done.\nNext Step: go". Shorter, longer or lower-case labels stay inline.
        normalized = Regex.Replace(normalized, "(?<=[.!?])\\s+(?=[A-Z][A-Za-z0-9 /&()\\-]{2,48}:\\s)", "\n");
        return normalized;
    }

    private static string HighlightCode(string code, string terms)
    {
        // Encodes before adding markup. The span tags inserted below are never escaped themselves,
        // and the code text cannot inject tags of its own.
        var encoded = Encode(code);
        // Joins every distinct registry function name into one alternation, longest first. The
        // regex tries alternatives in order, so when one name is a prefix of another, the longer
        // name wins.
        var names = string.Join(EncryptedStrings.Lookup(7897), FunctionRegistry.Functions.Select(export => export.Function).Distinct(StringComparer.Ordinal).OrderByDescending(name => name.Length).Select(Regex.Escape));
        encoded = Regex.Replace(encoded, EncryptedStrings.Lookup(7898) + names + EncryptedStrings.Lookup(7899), match => EncryptedStrings.Lookup(9948) + match.Value + EncryptedStrings.Lookup(7649), RegexOptions.CultureInvariant);
        // Keyword and token passes run after the function-name pass, on text that already holds
        // its markup. Each pass is a plain ordinal replace of every occurrence, so the list order
        // decides what gets wrapped first.
        foreach (var keyword in new[] { EncryptedStrings.Lookup(7900), EncryptedStrings.Lookup(7901), EncryptedStrings.Lookup(7902), EncryptedStrings.Lookup(7903), EncryptedStrings.Lookup(7904), EncryptedStrings.Lookup(7905), EncryptedStrings.Lookup(7906), EncryptedStrings.Lookup(7907), EncryptedStrings.Lookup(7908), EncryptedStrings.Lookup(7909), EncryptedStrings.Lookup(7910), EncryptedStrings.Lookup(7911), EncryptedStrings.Lookup(7912), EncryptedStrings.Lookup(7913), EncryptedStrings.Lookup(7914) })
        {
            encoded = encoded.Replace(keyword, EncryptedStrings.Lookup(7915) + keyword + EncryptedStrings.Lookup(7649));
        }

        foreach (var token in new[] { EncryptedStrings.Lookup(7916), EncryptedStrings.Lookup(7917), EncryptedStrings.Lookup(7918), EncryptedStrings.Lookup(7919), EncryptedStrings.Lookup(7920), EncryptedStrings.Lookup(7921), EncryptedStrings.Lookup(7922), EncryptedStrings.Lookup(7923), EncryptedStrings.Lookup(7924), EncryptedStrings.Lookup(7925), EncryptedStrings.Lookup(7926), EncryptedStrings.Lookup(7927), EncryptedStrings.Lookup(7928), EncryptedStrings.Lookup(7929), EncryptedStrings.Lookup(7930), EncryptedStrings.Lookup(7931), EncryptedStrings.Lookup(7932) })
        {
            encoded = encoded.Replace(token, EncryptedStrings.Lookup(7933) + token + EncryptedStrings.Lookup(7649));
        }

        return encoded;
    }

    /// <summary>
    /// Each row has a name and three flags. Each flag is rendered through ToYesNo into its own
    /// cell. Names are encoded but not highlighted.
    /// </summary>
    private static void AppendCapabilityMatrix(StringBuilder html)
    {
        var rows = new (string name, bool first, bool second, bool third)[]
        {
            (name: EncryptedStrings.Lookup(7934), first: true, second: true, third: true),
            (EncryptedStrings.Lookup(7935), true, true, true),
            (EncryptedStrings.Lookup(7936), true, true, true),
            (EncryptedStrings.Lookup(7937), true, true, true),
            (EncryptedStrings.Lookup(7938), true, true, true),
            (EncryptedStrings.Lookup(7939), true, true, true),
            (EncryptedStrings.Lookup(7202), true, true, true),
            (EncryptedStrings.Lookup(7940), true, true, true),
            (EncryptedStrings.Lookup(7941), true, true, true),
            (EncryptedStrings.Lookup(7942), false, true, true),
            (EncryptedStrings.Lookup(3821), false, true, true),
            (EncryptedStrings.Lookup(41), false, true, true),
            (EncryptedStrings.Lookup(7943), false, true, true),
            (EncryptedStrings.Lookup(7944), false, false, true),
            (EncryptedStrings.Lookup(7945), false, true, true),
            (EncryptedStrings.Lookup(7946), false, true, true),
            (EncryptedStrings.Lookup(7947), false, true, true),
            (EncryptedStrings.Lookup(7948), true, true, true),
            (EncryptedStrings.Lookup(7949), true, true, true),
            (EncryptedStrings.Lookup(7950), false, false, true),
            (EncryptedStrings.Lookup(7951), false, true, true),
            (EncryptedStrings.Lookup(7952), false, true, true),
            (EncryptedStrings.Lookup(7953), false, true, true),
            (EncryptedStrings.Lookup(7204), false, true, true),
            (EncryptedStrings.Lookup(7954), false, true, true),
            (EncryptedStrings.Lookup(7955), false, false, true),
            (EncryptedStrings.Lookup(7956), false, false, true),
            (EncryptedStrings.Lookup(7957), false, false, true),
            (EncryptedStrings.Lookup(7958), false, false, true),
            (EncryptedStrings.Lookup(7959), false, false, true),
            (EncryptedStrings.Lookup(7960), false, false, true),
            (EncryptedStrings.Lookup(7961), false, false, true),
            (EncryptedStrings.Lookup(7962), false, false, true),
            (EncryptedStrings.Lookup(7963), false, false, true),
            (EncryptedStrings.Lookup(7964), false, false, true),
            (EncryptedStrings.Lookup(7965), false, false, true),
            (EncryptedStrings.Lookup(7966), false, false, true),
            (EncryptedStrings.Lookup(7967), false, false, true),
            (EncryptedStrings.Lookup(7968), false, false, true),
            (EncryptedStrings.Lookup(7969), false, false, true),
            (EncryptedStrings.Lookup(7970), false, false, true),
            (EncryptedStrings.Lookup(7971), false, false, true),
            (EncryptedStrings.Lookup(7972), false, false, true)
        };
        html.AppendLine(EncryptedStrings.Lookup(7973));
        html.AppendLine(EncryptedStrings.Lookup(7974));
        html.AppendLine(EncryptedStrings.Lookup(7975));
        html.AppendLine(EncryptedStrings.Lookup(7976));
        foreach (var row in rows)
        {
            html.AppendLine(EncryptedStrings.Lookup(7977));
            html.AppendLine(EncryptedStrings.Lookup(7978) + Encode(row.name) + EncryptedStrings.Lookup(7979));
            html.AppendLine(EncryptedStrings.Lookup(7978) + ToYesNo(row.first) + EncryptedStrings.Lookup(7979));
            html.AppendLine(EncryptedStrings.Lookup(7978) + ToYesNo(row.second) + EncryptedStrings.Lookup(7979));
            html.AppendLine(EncryptedStrings.Lookup(7978) + ToYesNo(row.third) + EncryptedStrings.Lookup(7979));
            html.AppendLine(EncryptedStrings.Lookup(7980));
        }
        html.AppendLine(EncryptedStrings.Lookup(7724));
    }

    /// <summary>
    /// Writes the fixed notes block for the current section. Sections with no case of their own get
    /// the default note.
    /// </summary>
    private static void AppendSectionNotes(StringBuilder html, NavigationSection section)
    {
        switch (section)
        {
            case NavigationSection.AutomatedUnpacker:
                html.AppendLine(EncryptedStrings.Lookup(7981));
                html.AppendLine(EncryptedStrings.Lookup(7982));
                break;
            case NavigationSection.MemoryForensics:
                html.AppendLine(EncryptedStrings.Lookup(7983));
                html.AppendLine(EncryptedStrings.Lookup(7984));
                html.AppendLine(EncryptedStrings.Lookup(7652));
                html.AppendLine(EncryptedStrings.Lookup(7985));
                html.AppendLine(EncryptedStrings.Lookup(7986));
                html.AppendLine(EncryptedStrings.Lookup(7652));
                html.AppendLine(EncryptedStrings.Lookup(7983));
                html.AppendLine(EncryptedStrings.Lookup(7987));
                html.AppendLine(EncryptedStrings.Lookup(7652));
                break;
            case NavigationSection.Intelligence:
                html.AppendLine(EncryptedStrings.Lookup(7985));
                html.AppendLine(EncryptedStrings.Lookup(7988));
                html.AppendLine(EncryptedStrings.Lookup(7652));
                html.AppendLine(EncryptedStrings.Lookup(7983));
                html.AppendLine(EncryptedStrings.Lookup(7989));
                html.AppendLine(EncryptedStrings.Lookup(7652));
                html.AppendLine(EncryptedStrings.Lookup(7985));
                html.AppendLine(EncryptedStrings.Lookup(7990));
                html.AppendLine(EncryptedStrings.Lookup(7652));
                break;
            case NavigationSection.Lookup:
                html.AppendLine(EncryptedStrings.Lookup(7985));
                html.AppendLine(EncryptedStrings.Lookup(7991));
                html.AppendLine(EncryptedStrings.Lookup(7652));
                break;
            case NavigationSection.Scans:
                html.AppendLine(EncryptedStrings.Lookup(7983));
                html.AppendLine(EncryptedStrings.Lookup(7992));
                html.AppendLine(EncryptedStrings.Lookup(7652));
                break;
            case NavigationSection.DatabaseManager:
                html.AppendLine(EncryptedStrings.Lookup(7983));
                html.AppendLine(EncryptedStrings.Lookup(7993));
                html.AppendLine(EncryptedStrings.Lookup(7652));
                break;
            case NavigationSection.Management:
                html.AppendLine(EncryptedStrings.Lookup(7985));
                html.AppendLine(EncryptedStrings.Lookup(7994));
                html.AppendLine(EncryptedStrings.Lookup(7652));
                html.AppendLine(EncryptedStrings.Lookup(7983));
                html.AppendLine(EncryptedStrings.Lookup(7995));
                html.AppendLine(EncryptedStrings.Lookup(7652));
                break;
            case NavigationSection.Reports:
                html.AppendLine(EncryptedStrings.Lookup(7985));
                html.AppendLine(EncryptedStrings.Lookup(7996));
                html.AppendLine(EncryptedStrings.Lookup(7652));
                html.AppendLine(EncryptedStrings.Lookup(7983));
                html.AppendLine(EncryptedStrings.Lookup(7997));
                html.AppendLine(EncryptedStrings.Lookup(7652));
                break;
            case NavigationSection.Guard:
                html.AppendLine(EncryptedStrings.Lookup(7985));
                html.AppendLine(EncryptedStrings.Lookup(7998));
                html.AppendLine(EncryptedStrings.Lookup(7652));
                html.AppendLine(EncryptedStrings.Lookup(7983));
                html.AppendLine(EncryptedStrings.Lookup(7999));
                html.AppendLine(EncryptedStrings.Lookup(7652));
                break;
            case NavigationSection.RansomwareGuard:
                html.AppendLine(EncryptedStrings.Lookup(7983));
                html.AppendLine(EncryptedStrings.Lookup(8000));
                html.AppendLine(EncryptedStrings.Lookup(7652));
                html.AppendLine(EncryptedStrings.Lookup(7985));
                html.AppendLine(EncryptedStrings.Lookup(8001));
                html.AppendLine(EncryptedStrings.Lookup(7652));
                break;
            case NavigationSection.Quarantine:
                html.AppendLine(EncryptedStrings.Lookup(7985));
                html.AppendLine(EncryptedStrings.Lookup(8002));
                html.AppendLine(EncryptedStrings.Lookup(7652));
                html.AppendLine(EncryptedStrings.Lookup(7983));
                html.AppendLine(EncryptedStrings.Lookup(8003));
                html.AppendLine(EncryptedStrings.Lookup(7652));
                break;
            case NavigationSection.DarkWebIntel:
                html.AppendLine(EncryptedStrings.Lookup(7983));
                html.AppendLine(EncryptedStrings.Lookup(8004));
                html.AppendLine(EncryptedStrings.Lookup(7652));
                html.AppendLine(EncryptedStrings.Lookup(7985));
                html.AppendLine(EncryptedStrings.Lookup(8005));
                html.AppendLine(EncryptedStrings.Lookup(7652));
                break;
            case NavigationSection.EnterpriseTools:
                html.AppendLine(EncryptedStrings.Lookup(7983));
                html.AppendLine(EncryptedStrings.Lookup(8006));
                html.AppendLine(EncryptedStrings.Lookup(8007));
                html.AppendLine(EncryptedStrings.Lookup(8008));
                html.AppendLine(EncryptedStrings.Lookup(8009));
                html.AppendLine(EncryptedStrings.Lookup(8010));
                html.AppendLine(EncryptedStrings.Lookup(7652));
                html.AppendLine(EncryptedStrings.Lookup(7985));
                html.AppendLine(EncryptedStrings.Lookup(8011));
                html.AppendLine(EncryptedStrings.Lookup(7652));
                html.AppendLine(EncryptedStrings.Lookup(7985));
                html.AppendLine(EncryptedStrings.Lookup(8012));
                html.AppendLine(EncryptedStrings.Lookup(8013));
                html.AppendLine(EncryptedStrings.Lookup(8014));
                html.AppendLine(EncryptedStrings.Lookup(8015));
                html.AppendLine(EncryptedStrings.Lookup(8016));
                html.AppendLine(EncryptedStrings.Lookup(8017));
                html.AppendLine(EncryptedStrings.Lookup(8018));
                html.AppendLine(EncryptedStrings.Lookup(8019));
                html.AppendLine(EncryptedStrings.Lookup(7652));
                break;
            default:
                html.AppendLine(EncryptedStrings.Lookup(7985));
                html.AppendLine(EncryptedStrings.Lookup(8020));
                html.AppendLine(EncryptedStrings.Lookup(7652));
                break;
        }
    }

    /// <summary>
    /// A blank label, or the label matched by lookup 794 ignoring case, gives the lookup 795 name.
    /// So does a label matching no group. Otherwise the result is the first matching group's
    /// Summary, or the lookup 795 name if that Summary is null.
    /// </summary>
    private static string ResolveGroupName(IReadOnlyList<ProgressInfo> groups, string label)
    {
        if (string.IsNullOrWhiteSpace(label) || string.Equals(label, EncryptedStrings.Lookup(794), StringComparison.OrdinalIgnoreCase))
        {
            return EncryptedStrings.Lookup(795);
        }

        return groups.FirstOrDefault(group => string.Equals(group.Label, label, StringComparison.OrdinalIgnoreCase))?.Summary ?? EncryptedStrings.Lookup(795);
    }

    /// <summary>
    /// Returns HTML-encoded text with each search word wrapped in highlight markup. The search runs
    /// over the encoded text, so each word is encoded too before matching. For example, the term
    /// "a&amp;b" must be looked for as "a&amp;amp;b".
    /// </summary>
    private static string Highlight(string text, string terms)
    {
        var encoded = Encode(text);
        // Empty text or an empty query returns the plain encoded text, with no highlight pass at
        // all.
        if (string.IsNullOrWhiteSpace(text) || string.IsNullOrWhiteSpace(terms))
        {
            return encoded;
        }

        // Splits the query on spaces and drops one-character words, which would mark nearly every
        // line. Duplicates are removed ignoring case. Words are ordered longest first, so a longer
        // term is wrapped before a shorter term it contains.
        var words = terms.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(word => word.Trim()).Where(word => word.Length > 1).Distinct(StringComparer.OrdinalIgnoreCase).OrderByDescending(word => word.Length).ToArray();
        if (words.Length == 0)
        {
            return encoded;
        }

        var result = encoded;
        foreach (var word in words)
        {
            var encodedWord = Encode(word);
            result = ReplaceIgnoreCase(result, encodedWord, EncryptedStrings.Lookup(8021), EncryptedStrings.Lookup(8022));
        }

        return result;
    }

    /// <summary>
    /// Wraps every non-overlapping match from left to right, ignoring case, between prefix and
    /// suffix, so the matched text keeps its original case. Search must be non-empty: with an
    /// empty search, IndexOf keeps returning the current position and the loop never ends.
    /// Highlight ensures this by dropping words shorter than two characters.
    /// </summary>
    private static string ReplaceIgnoreCase(string text, string search, string prefix, string suffix)
    {
        var index = text.IndexOf(search, StringComparison.OrdinalIgnoreCase);
        if (index < 0)
        {
            return text;
        }

        // Sized for the text plus one wrapping. Further matches let the builder grow on its own.
        var result = new StringBuilder(text.Length + prefix.Length + suffix.Length);
        var position = 0;
        while (index >= 0)
        {
            result.Append(text, position, index - position);
            result.Append(prefix).Append(text, index, search.Length).Append(suffix);
            // Resumes after the whole match, so matches never overlap. With "aa" in "aaa", only
            // the first two characters are wrapped.
            position = index + search.Length;
            index = text.IndexOf(search, position, StringComparison.OrdinalIgnoreCase);
        }

        result.Append(text, position, text.Length - position);
        return result.ToString();
    }

    private static string Encode(string text)
    {
        // Null is encoded as an empty string rather than throwing.
        return System.Net.WebUtility.HtmlEncode(text ?? "");
    }

    /// <summary>
    /// Uses the same encoding as Encode. HtmlEncode also escapes quotes, so the result can sit
    /// inside a quoted attribute.
    /// </summary>
    private static string EncodeAttribute(string text)
    {
        return System.Net.WebUtility.HtmlEncode(text ?? "");
    }

    private static string ToJson<T>(T value)
    {
        // After serialising, one ordinal replace is made on the JSON so it can sit inside the
        // page's script block. The replacement puts a backslash before the slash, which JSON
        // readers read back as the same character, so the data keeps its value.
        return System.Text.Json.JsonSerializer.Serialize(value, JsonOptions).Replace(EncryptedStrings.Lookup(7896), "<\\/");
    }

    /// <summary>
    /// Base style first, then the palette values spliced into the fixed style text. Window,
    /// TextPrimary, SurfaceRaised, Warning and Danger are each used twice.
    /// </summary>
    private static string BuildThemeStyle(ColorTheme theme)
    {
        var palette = GetPalette(theme);
        var baseStyle = GetBaseStyle();
        return baseStyle + EncryptedStrings.Lookup(8023) + palette.ColorScheme + EncryptedStrings.Lookup(8024) + palette.Window + EncryptedStrings.Lookup(8025) + palette.Window + EncryptedStrings.Lookup(8026) + palette.Surface + EncryptedStrings.Lookup(8027) + palette.SurfaceRaised + EncryptedStrings.Lookup(8028) + palette.TextPrimary + EncryptedStrings.Lookup(8029) + palette.TextSecondary + EncryptedStrings.Lookup(8030) + palette.Border + EncryptedStrings.Lookup(8031) + palette.Input + EncryptedStrings.Lookup(8032) + palette.TextPrimary + EncryptedStrings.Lookup(8033) + palette.Accent + EncryptedStrings.Lookup(8034) + palette.Selection + EncryptedStrings.Lookup(8035) + palette.Success + EncryptedStrings.Lookup(8036) + palette.Warning + EncryptedStrings.Lookup(8037) + palette.SurfaceRaised + EncryptedStrings.Lookup(8038) + palette.Warning + EncryptedStrings.Lookup(8039) + palette.Danger + EncryptedStrings.Lookup(8040) + palette.Danger + EncryptedStrings.Lookup(8041);
    }

    private sealed record ThemePalette(string ColorScheme, string Window, string Surface, string SurfaceRaised, string Input, string TextPrimary, string TextSecondary, string Border, string Accent, string Selection, string Success, string Warning, string Danger);

    private static ThemePalette GetPalette(ColorTheme theme)
    {
        // Every ColorTheme value needs a palette here. Any other value throws
        // ArgumentOutOfRangeException, which aborts building the page.
        return theme switch
        {
            ColorTheme.EmeraldGold => new ThemePalette(EncryptedStrings.Lookup(8042), EncryptedStrings.Lookup(457), EncryptedStrings.Lookup(8043), EncryptedStrings.Lookup(8044), EncryptedStrings.Lookup(8045), EncryptedStrings.Lookup(8046), EncryptedStrings.Lookup(8047), EncryptedStrings.Lookup(8048), EncryptedStrings.Lookup(8049), EncryptedStrings.Lookup(8050), EncryptedStrings.Lookup(8051), EncryptedStrings.Lookup(8052), EncryptedStrings.Lookup(8053)),
            ColorTheme.CoralLight => new ThemePalette(EncryptedStrings.Lookup(8054), EncryptedStrings.Lookup(8055), EncryptedStrings.Lookup(8056), EncryptedStrings.Lookup(8057), EncryptedStrings.Lookup(8058), EncryptedStrings.Lookup(8059), EncryptedStrings.Lookup(8060), EncryptedStrings.Lookup(8061), EncryptedStrings.Lookup(8062), EncryptedStrings.Lookup(8063), EncryptedStrings.Lookup(8064), EncryptedStrings.Lookup(8065), EncryptedStrings.Lookup(8066)),
            ColorTheme.CoralDusk => new ThemePalette(EncryptedStrings.Lookup(8042), EncryptedStrings.Lookup(8067), EncryptedStrings.Lookup(512), EncryptedStrings.Lookup(513), EncryptedStrings.Lookup(8068), EncryptedStrings.Lookup(8069), EncryptedStrings.Lookup(8070), EncryptedStrings.Lookup(8071), EncryptedStrings.Lookup(8072), EncryptedStrings.Lookup(521), EncryptedStrings.Lookup(8073), EncryptedStrings.Lookup(8074), EncryptedStrings.Lookup(8075)),
            ColorTheme.RoyalViolet => new ThemePalette(EncryptedStrings.Lookup(8042), EncryptedStrings.Lookup(8076), EncryptedStrings.Lookup(8077), EncryptedStrings.Lookup(540), EncryptedStrings.Lookup(541), EncryptedStrings.Lookup(8078), EncryptedStrings.Lookup(8079), EncryptedStrings.Lookup(8080), EncryptedStrings.Lookup(8081), EncryptedStrings.Lookup(8082), EncryptedStrings.Lookup(8083), EncryptedStrings.Lookup(8084), EncryptedStrings.Lookup(8085)),
            ColorTheme.FrostedSlateFluent => new ThemePalette(EncryptedStrings.Lookup(8042), EncryptedStrings.Lookup(8086), EncryptedStrings.Lookup(8087), EncryptedStrings.Lookup(8088), EncryptedStrings.Lookup(8089), EncryptedStrings.Lookup(8090), EncryptedStrings.Lookup(8091), EncryptedStrings.Lookup(8092), EncryptedStrings.Lookup(8093), EncryptedStrings.Lookup(8094), EncryptedStrings.Lookup(8073), EncryptedStrings.Lookup(8074), EncryptedStrings.Lookup(8095)),
            ColorTheme.CarbonEmberIndustrial => new ThemePalette(EncryptedStrings.Lookup(8042), EncryptedStrings.Lookup(8096), EncryptedStrings.Lookup(590), EncryptedStrings.Lookup(591), EncryptedStrings.Lookup(8097), EncryptedStrings.Lookup(8098), EncryptedStrings.Lookup(8099), EncryptedStrings.Lookup(8100), EncryptedStrings.Lookup(8101), EncryptedStrings.Lookup(8102), EncryptedStrings.Lookup(8103), EncryptedStrings.Lookup(8052), EncryptedStrings.Lookup(8104)),
            ColorTheme.MidnightVioletLuxe => new ThemePalette(EncryptedStrings.Lookup(8042), EncryptedStrings.Lookup(8105), EncryptedStrings.Lookup(617), EncryptedStrings.Lookup(8106), EncryptedStrings.Lookup(8107), EncryptedStrings.Lookup(8108), EncryptedStrings.Lookup(8109), EncryptedStrings.Lookup(8110), EncryptedStrings.Lookup(8111), EncryptedStrings.Lookup(8112), EncryptedStrings.Lookup(8113), EncryptedStrings.Lookup(8074), EncryptedStrings.Lookup(8114)),
            ColorTheme.ArcticSilverCommand => new ThemePalette(EncryptedStrings.Lookup(8054), EncryptedStrings.Lookup(8115), EncryptedStrings.Lookup(8116), EncryptedStrings.Lookup(8117), EncryptedStrings.Lookup(8118), EncryptedStrings.Lookup(8119), EncryptedStrings.Lookup(8120), EncryptedStrings.Lookup(8121), EncryptedStrings.Lookup(8122), EncryptedStrings.Lookup(8123), EncryptedStrings.Lookup(8124), EncryptedStrings.Lookup(659), EncryptedStrings.Lookup(8066)),
            ColorTheme.MetroSecurityGrid => new ThemePalette(EncryptedStrings.Lookup(8042), EncryptedStrings.Lookup(663), EncryptedStrings.Lookup(8125), EncryptedStrings.Lookup(667), EncryptedStrings.Lookup(8126), EncryptedStrings.Lookup(8127), EncryptedStrings.Lookup(8128), EncryptedStrings.Lookup(669), EncryptedStrings.Lookup(8129), EncryptedStrings.Lookup(8130), EncryptedStrings.Lookup(8131), EncryptedStrings.Lookup(8074), EncryptedStrings.Lookup(8132)),
            _ => throw new ArgumentOutOfRangeException(EncryptedStrings.Lookup(374), theme, EncryptedStrings.Lookup(812))
        };
    }

    private static string GetBaseStyle()
    {
        return EncryptedStrings.Lookup(8133);
    }

    private static string GetScript()
    {
        return EncryptedStrings.Lookup(8134);
    }

    internal static string ToYesNo(bool value)
    {
        return value ? EncryptedStrings.Lookup(8136) : EncryptedStrings.Lookup(8135);
    }
}
