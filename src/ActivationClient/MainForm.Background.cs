/*
 * Fills the form's report views after a scan and after a provider response. ReportScanResultsAsync
 * fetches rule statistics through lookupClient with the shared cancelSource token, picks one of
 * two badge layouts from useYara and hands badges plus notes to SendReportAsync. ShowReportAsync
 * shows fallback cards built from the assessment when the response has no JSON. Otherwise it
 * parses the JSON once and feeds detailView, the result list and detailsWebView from the same
 * parsed document. The two async void wrappers start a reload or save without giving the caller a
 * task.
 */
using System;
using System.Net;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows.Forms;
using App.Analysis;
using App.Resources;

namespace ActivationClient;

public partial class MainForm : Form
{
    /// <summary>
    /// Being async void, this returns nothing awaitable, so the caller cannot wait for the reload
    /// and any exception from ReloadItemsAsync is not handed back to it.
    /// </summary>
    private async void ReloadItemsInBackground()
    {
        await ReloadItemsAsync();
    }

    /// <summary>
    /// Same pattern as the reload wrapper: the save runs without the caller awaiting it, and no
    /// task is returned.
    /// </summary>
    private async void SaveSettingsInBackground()
    {
        await SaveSettingsAsync();
    }

    private async Task ReportScanResultsAsync(TimeSpan elapsed, bool useYara, int hexCount, int yaraCount)
    {
        // Cancelling cancelSource can end this fetch before any badge is built.
        ScanStatistics stats = await lookupClient.GetStatsAsync(cancelSource.Token);
        // One format string is used for every number in both layouts, so all counts render alike.
        string format = EncryptedStrings.Lookup(802);
        // Under one second a fixed text is shown; otherwise seconds are rounded up, so 2.1 s gives
        // 3 and exactly 1.0 s gives 1, followed by a suffix.
        string elapsedText = elapsed.TotalSeconds < 1d
            ? EncryptedStrings.Lookup(10074)
            : Math.Ceiling(elapsed.TotalSeconds).ToString(format) + EncryptedStrings.Lookup(10073);

        if (useYara)
        {
            // checked makes an int overflow of the sum throw OverflowException instead of wrapping
            // to a negative total.
            int totalRules = checked(stats.HexSignatures + stats.YaraRules);
            // A positive yaraCount switches the style of two badges, and each invalid-count badge
            // takes one style at zero and another otherwise.
            Badge[] badges =
            {
                new Badge(EncryptedStrings.Lookup(8717), EncryptedStrings.Lookup(10077), EncryptedStrings.Lookup(8933)),
                new Badge(EncryptedStrings.Lookup(10078), totalRules.ToString(format), EncryptedStrings.Lookup(3035)),
                new Badge(EncryptedStrings.Lookup(5163), stats.HexSignatures.ToString(format), EncryptedStrings.Lookup(3035)),
                new Badge(EncryptedStrings.Lookup(10079), stats.YaraRules.ToString(format), EncryptedStrings.Lookup(3035)),
                new Badge(EncryptedStrings.Lookup(10080), hexCount.ToString(format), EncryptedStrings.Lookup(3035)),
                new Badge(EncryptedStrings.Lookup(10081), yaraCount.ToString(format), yaraCount > 0 ? EncryptedStrings.Lookup(8935) : EncryptedStrings.Lookup(8933)),
                new Badge(EncryptedStrings.Lookup(10082), EncryptedStrings.Lookup(10083), yaraCount > 0 ? EncryptedStrings.Lookup(8931) : EncryptedStrings.Lookup(3035)),
                new Badge(EncryptedStrings.Lookup(10084), elapsedText, EncryptedStrings.Lookup(3035)),
                new Badge(EncryptedStrings.Lookup(10085), stats.InvalidSignatureLines.ToString(format), stats.InvalidSignatureLines == 0 ? EncryptedStrings.Lookup(8933) : EncryptedStrings.Lookup(8931)),
                new Badge(EncryptedStrings.Lookup(10086), stats.InvalidYaraRuleFiles.ToString(format), stats.InvalidYaraRuleFiles == 0 ? EncryptedStrings.Lookup(8933) : EncryptedStrings.Lookup(8931)),
                new Badge(EncryptedStrings.Lookup(10087), stats.YaraRules > 0 ? EncryptedStrings.Lookup(10077) : EncryptedStrings.Lookup(10069), stats.YaraRules > 0 ? EncryptedStrings.Lookup(8933) : EncryptedStrings.Lookup(8931))
            };
            string[] notes =
            {
                EncryptedStrings.Lookup(10088) + totalRules.ToString(format) + EncryptedStrings.Lookup(288),
                EncryptedStrings.Lookup(10089)
            };
            // The option value passed is 3 when yaraCount is positive and 1 otherwise; the same
            // rule is used in the hash layout.
            await SendReportAsync(
                EncryptedStrings.Lookup(10075),
                EncryptedStrings.Lookup(10076),
                new ArrayReadOnlyView<Badge>(badges),
                new ArrayReadOnlyView<string>(notes),
                yaraCount > 0 ? EncryptedStrings.Lookup(10091) : EncryptedStrings.Lookup(10090),
                (SearchOptions)(yaraCount > 0 ? 3 : 1));
            // Returning here keeps the hash layout below from also being sent.
            return;
        }

        // Hash layout, used when useYara is false: hexCount is still shown, but the rule and error
        // counts come from the hash statistics.
        Badge[] hashBadges =
        {
            new Badge(EncryptedStrings.Lookup(8717), EncryptedStrings.Lookup(10077), EncryptedStrings.Lookup(8933)),
            new Badge(EncryptedStrings.Lookup(10094), stats.HashRules.ToString(format), EncryptedStrings.Lookup(3035)),
            new Badge(EncryptedStrings.Lookup(10095), stats.HashLibraries.ToString(format), EncryptedStrings.Lookup(3035)),
            new Badge(EncryptedStrings.Lookup(10096), EncryptedStrings.Lookup(8637), EncryptedStrings.Lookup(3035)),
            new Badge(EncryptedStrings.Lookup(10097), hexCount.ToString(format), EncryptedStrings.Lookup(3035)),
            new Badge(EncryptedStrings.Lookup(10081), yaraCount.ToString(format), yaraCount > 0 ? EncryptedStrings.Lookup(8935) : EncryptedStrings.Lookup(8933)),
            new Badge(EncryptedStrings.Lookup(10082), EncryptedStrings.Lookup(10083), yaraCount > 0 ? EncryptedStrings.Lookup(8931) : EncryptedStrings.Lookup(3035)),
            new Badge(EncryptedStrings.Lookup(10084), elapsedText, EncryptedStrings.Lookup(3035)),
            new Badge(EncryptedStrings.Lookup(10098), stats.InvalidHashLines.ToString(format), stats.InvalidHashLines == 0 ? EncryptedStrings.Lookup(8933) : EncryptedStrings.Lookup(8931)),
            new Badge(EncryptedStrings.Lookup(10099), stats.DuplicateHashes.ToString(format), stats.DuplicateHashes == 0 ? EncryptedStrings.Lookup(8933) : EncryptedStrings.Lookup(8931))
        };
        string[] hashNotes =
        {
            EncryptedStrings.Lookup(10100) + stats.HashRules.ToString(format) + EncryptedStrings.Lookup(288),
            EncryptedStrings.Lookup(10101)
        };
        await SendReportAsync(
            EncryptedStrings.Lookup(10092),
            EncryptedStrings.Lookup(10093),
            new ArrayReadOnlyView<Badge>(hashBadges),
            new ArrayReadOnlyView<string>(hashNotes),
            yaraCount > 0 ? EncryptedStrings.Lookup(10103) : EncryptedStrings.Lookup(10102),
            (SearchOptions)(yaraCount > 0 ? 3 : 1));
    }

    private async Task ShowReportAsync(ProviderResponse response, ThreatAssessment assessment)
    {
        // A null response and a null RawJson both become empty, so they take the same fallback
        // path as whitespace-only JSON.
        string rawJson = response?.RawJson ?? string.Empty;
        if (string.IsNullOrWhiteSpace(rawJson))
        {
            // With no evidence a default text is used. The summary is HTML-encoded only where it
            // goes into the card markup; the last argument receives it unencoded.
            string summary = assessment.Evidence.Count > 0 ? assessment.Evidence[0].Summary : EncryptedStrings.Lookup(10104);
            await NavigateWebViewAsync(
                detailView,
                detailTitle,
                BuildCardHtml(EncryptedStrings.Lookup(40), EncryptedStrings.Lookup(10105), EncryptedStrings.Lookup(7861) + WebUtility.HtmlEncode(summary) + EncryptedStrings.Lookup(7642)),
                summary);
            await NavigateWebViewAsync(
                detailsWebView,
                detailsNotice,
                BuildCardHtml(EncryptedStrings.Lookup(8697), EncryptedStrings.Lookup(10106), EncryptedStrings.Lookup(10107)),
                EncryptedStrings.Lookup(10108));
            // Clearing the history list keeps entries from an earlier report from staying next to
            // the fallback cards.
            historyList?.Items.Clear();
            return;
        }

        // JsonElement values are valid only while the document is alive, so every use of root and
        // section must stay inside this using block. Parse throws on malformed JSON, and
        // GetProperty throws when a property is missing.
        using (JsonDocument document = JsonDocument.Parse(rawJson))
        {
            JsonElement root = document.RootElement.GetProperty(EncryptedStrings.Lookup(1891));
            JsonElement section = root.GetProperty(EncryptedStrings.Lookup(848));

            // The same text feeds both the verdict HTML and the plain-text argument, so the two
            // views stay in step.
            string reportText = BuildReportText(root, section);
            await NavigateWebViewAsync(detailView, detailTitle, BuildVerdictHtml(root, section, reportText), reportText);
            PopulateResultList(section);

            // The whole document root, not just the section, is re-serialized with indentation for
            // the details view.
            string json = JsonSerializer.Serialize(document.RootElement, new JsonSerializerOptions { WriteIndented = true });
            await NavigateWebViewAsync(detailsWebView, detailsNotice, BuildReportHtml(root, section, json), json);

            // detailsBox can be null, so its text is set only when it exists.
            if (detailsBox != null)
            {
                detailsBox.Text = EncryptedStrings.Lookup(10109);
            }
        }
    }
}
