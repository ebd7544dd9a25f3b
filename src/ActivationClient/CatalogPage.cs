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

    /// <summary>
    /// Navigates once the browser has been initialised.
    /// </summary>
    internal async void ApplySourceAndTheme(NavigationSection section, ColorTheme theme)
    {
        Section = section;
        await EnsureCoreWebView2Async();
        CoreWebView2!.NavigateToString(catalog.RenderSection(section, theme, LanguagePreference.CurrentCode));
    }
}
