using App.Analysis;
using Microsoft.Web.WebView2.WinForms;
using VulnerabilityFeeds;

namespace ActivationClient;

/// <summary>
/// A help view: the content catalog's section rendered to HTML in the given colour theme.
/// </summary>
internal sealed class CatalogPage : WebView2
{
    private readonly ContentCatalog catalog = new();

    internal NavigationSection Section { get; private set; }

    internal void ApplySourceAndTheme(NavigationSection section, ColorTheme theme)
    {
        Section = section;
        _ = EnsureCoreWebView2Async();
        CoreWebView2!.NavigateToString(catalog.RenderSection(section, theme, LanguagePreference.CurrentCode));
    }
}
