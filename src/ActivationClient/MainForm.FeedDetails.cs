/*
 * Fills the form's preview panes from whatever row is selected in a grid. A bound QueryOptions or
 * Draft becomes plain text plus rendered HTML. A bound Advisory gets plain text and null HTML.
 * With no usable selection, the web view is hidden and a caption is shown. SavePdfAsync prints the
 * active web view to a file the user picks, and SendReportAsync builds prompt text and a document
 * and passes both to NavigateWebViewAsync.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using App.Analysis;
using App.Resources;
using Microsoft.Web.WebView2.WinForms;
using VulnerabilityFeeds;
namespace ActivationClient;

public partial class MainForm : Form
{
	/// <summary>
	/// Async void, so exceptions from RenderPreviewAsync are not returned to any caller.
	/// </summary>
	private async void ShowCveDetails()
	{
		if (PreviewView == null || PreviewCaption == null)
		{
			return;
		}
		DataGridView detailGrid = DetailGrid;
		// Takes the first selected row with a non-null bound item; if that item is not a
		// QueryOptions, q is null and the Advisory branch runs.
		QueryOptions q = ((detailGrid != null) ? detailGrid.SelectedRows.Cast<DataGridViewRow>().Select(x => x.DataBoundItem).FirstOrDefault(p => p != null) : null) as QueryOptions;
		if (q != null)
		{
			// Joins only the non-blank Label and Region, so a blank Region leaves just the Label
			// with no stray separator.
			string labels = string.Join(EncryptedStrings.Lookup(7757), new string[] { q.Label, q.Region }.Where((string s) => !string.IsNullOrWhiteSpace(s)));
			double? num = q.MinScore;
			// MinScore is formatted with the invariant culture when present, otherwise a lookup
			// text replaces it; Severity follows after a space either way.
			string cvss = "CVSS: " + ((num.HasValue ? num.GetValueOrDefault().ToString(EncryptedStrings.Lookup(8439), CultureInfo.InvariantCulture) : null) ?? EncryptedStrings.Lookup(8452)) + " " + q.Severity;
			num = q.MaxScore;
			// MaxScore is formatted with the current culture, and its absence gives the fixed
			// unavailable text.
			string epss = num.HasValue ? ("EPSS: " + num.GetValueOrDefault().ToString(EncryptedStrings.Lookup(8457))) : "EPSS: unavailable";
			// string.Join turns a null entry such as Scope into an empty string, so its blank-line
			// gap still appears.
			string content = string.Join(Environment.NewLine + Environment.NewLine, q.Keyword, labels, cvss, epss, q.IsEnabled ? EncryptedStrings.Lookup(10159) : EncryptedStrings.Lookup(10158), q.Scope, EncryptedStrings.Lookup(10160));
			string html = FeedItemView.RenderSummary(q, pinnedPaths.Contains(q.Keyword), default(ColorTheme));
			await RenderPreviewAsync(PreviewView, PreviewCaption, content, html);
		}
		else
		{
			DataGridView dataGridView = DetailGrid;
			// Selection is scanned again for an Advisory, because the first non-null item may not
			// have been one.
			Advisory advisory = ((dataGridView != null) ? dataGridView.SelectedRows.Cast<DataGridViewRow>().Select(x => x.DataBoundItem as Advisory).FirstOrDefault(p => p != null) : null);
			if (advisory == null)
			{
				// The web view is hidden and the caption takes its place.
				PreviewView.Visible = false;
				PreviewCaption.Text = EncryptedStrings.Lookup(9058);
				PreviewCaption.Visible = true;
			}
			else
			{
				await RenderPreviewAsync(PreviewView, PreviewCaption, string.Join(Environment.NewLine + Environment.NewLine, advisory.Id, advisory.Summary, "Published: " + FormatDate(advisory.PublishedAtUtc, EncryptedStrings.Lookup(10161)), EncryptedStrings.Lookup(10162)), null);
			}
		}
	}

	private async void ShowAdvisoryDetails()
	{
		if (mainView == null || mainCaption == null)
		{
			return;
		}
		DataGridView grid = mainGrid;
		Draft entry = ((grid != null) ? grid.SelectedRows.Cast<DataGridViewRow>().Select(x => x.DataBoundItem).FirstOrDefault(p => p != null) : null) as Draft;
		if (entry != null)
		{
			// An empty Tags list is replaced by a lookup text; whether Title is in knownPaths is
			// passed to RenderPage.
			await RenderPreviewAsync(mainView, mainCaption, string.Join(Environment.NewLine + Environment.NewLine, entry.Summary, entry.Message, "Published: " + FormatDate(entry.CreatedAt, EncryptedStrings.Lookup(10161)), "Source: " + entry.Author, (entry.Tags.Count == 0) ? EncryptedStrings.Lookup(8420) : string.Join(EncryptedStrings.Lookup(7765), (IEnumerable<string>)entry.Tags), entry.Owner), FeedItemView.RenderPage(entry, knownPaths.Contains(entry.Title), default(ColorTheme)));
		}
		else
		{
			DataGridView dataGridView = mainGrid;
			Advisory advisory = ((dataGridView != null) ? dataGridView.SelectedRows.Cast<DataGridViewRow>().Select(x => x.DataBoundItem as Advisory).FirstOrDefault(p => p != null) : null);
			if (advisory == null)
			{
				mainView.Visible = false;
				mainCaption.Text = EncryptedStrings.Lookup(9032);
				mainCaption.Visible = true;
			}
			else
			{
				await RenderPreviewAsync(mainView, mainCaption, string.Join(Environment.NewLine + Environment.NewLine, advisory.Summary, "Published: " + FormatDate(advisory.PublishedAtUtc, EncryptedStrings.Lookup(10161)), EncryptedStrings.Lookup(10163) + advisory.Id, EncryptedStrings.Lookup(10164)), null);
			}
		}
	}

	private async Task SavePdfAsync()
	{
		// A selectedItem value of 2 picks the home view and caption; any other value picks by the
		// active tab.
		bool isAlternate = (int)selectedItem == 2;
		WebView2 webView = (isAlternate ? homeWebView : ((mainTabs.SelectedTab == DetailsTab) ? detailsWebView : detailView));
		// Without an initialized CoreWebView2 nothing can be printed, so only a message is set and
		// no dialog opens.
		if (webView?.CoreWebView2 == null)
		{
			(isAlternate ? homeCaption : detailLabel).Text = (isAlternate ? EncryptedStrings.Lookup(10152) : EncryptedStrings.Lookup(10151));
			return;
		}
		using SaveFileDialog saveFileDialog = new SaveFileDialog
		{
			Title = (isAlternate ? EncryptedStrings.Lookup(10154) : EncryptedStrings.Lookup(10153)),
			Filter = (EncryptedStrings.Lookup(10148)),
			FileName = (isAlternate ? EncryptedStrings.Lookup(10156) : EncryptedStrings.Lookup(10155)) + DateTime.Now.ToString(EncryptedStrings.Lookup(10006)) + EncryptedStrings.Lookup(10007)
		};
		// Cancelling writes nothing and leaves the label unchanged.
		if (saveFileDialog.ShowDialog(this) != DialogResult.OK)
		{
			return;
		}
		// The bool result decides whether the label shows the saved path or a failure text.
		bool flag = await webView.CoreWebView2.PrintToPdfAsync(saveFileDialog.FileName);
		(isAlternate ? homeCaption : detailLabel).Text = (flag ? (EncryptedStrings.Lookup(10150) + saveFileDialog.FileName) : EncryptedStrings.Lookup(10157));
	}

	private async Task SendReportAsync(string productName, string version, IReadOnlyList<Badge> filters, IReadOnlyList<string> keywords, string sourceName, SearchOptions options)
	{
		// Both texts come from the same arguments; options is used only by BuildDocument.
		string content = BuildPromptText(productName, version, filters, keywords, sourceName);
		string text = this.BuildDocument(productName, version, filters, keywords, sourceName, options);
		await NavigateWebViewAsync(homeWebView, homeWebViewNotice, text, content);
	}
}
