/*
 * Runs file scans from the main window and shows their results. RunComparisonAsync asks for a
 * scope, gathers targets from a chosen folder or from running processes, and scans each one
 * through lookupClient. It records every outcome in a ResultCache, fills the result and detail
 * grids, and reports totals. RunItemAsync runs one supplied analysis and updates the labels, the
 * tray status and the PDF button. ExportPdfAsync prints a WebView2 page to a PDF file the user
 * picks. The cancelSource field is shared: it feeds target gathering, each scan's linked token and
 * verdict submission.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using App.Controls;
using App.Resources;
using Microsoft.Web.WebView2.WinForms;

namespace ActivationClient;

public partial class MainForm : Form
{
    /// <summary>
    /// cancelRequested picks the whole branch. True uses the signature grids, exportSelector,
    /// ScanFileAsync, a FileLogger and the RecordHex/RecordYara pair; false uses the scan grids,
    /// reportStrip, ScanContentAsync and RecordHash.
    /// </summary>
    private async Task RunComparisonAsync(Button runButton, bool cancelRequested)
    {
        var cancelHandler = new CancelHandler();
        using var options = new LaunchModeDialog(Palette);
        // Closing or cancelling the scope dialog returns before anything changes, so the run
        // button is never disabled.
        if (options.ShowDialog(this) != DialogResult.OK)
        {
            return;
        }

        IReadOnlyList<LaunchTarget> targets;
        if (options.SelectedOption == WatchScope.Custom)
        {
            var folderLoader = new FolderListLoader();
            folderLoader.Dialog = new FolderBrowserDialog
            {
                Description = EncryptedStrings.Lookup(10115)
            };
            using (folderLoader.Dialog)
            {
                if (folderLoader.Dialog.ShowDialog(this) != DialogResult.OK)
                {
                    return;
                }

                // Folder paths are read off the UI thread. The token only stops the task from
                // starting if cancelSource is already cancelled.
                var paths = await Task.Run(folderLoader.GetFolderPaths, cancelSource.Token);
                targets = paths.Select(CachedRowSelectors.Instance.CreateFileTarget).ToArray();
            }
        }
        else
        {
            targets = await Task.Run(CachedRowSelectors.Instance.GetProcessTargets, cancelSource.Token);
        }

        // An empty target list only sets the caption. It returns before the button is disabled or
        // a status form opens.
        if (targets.Count == 0)
        {
            homeCaption.Text = EncryptedStrings.Lookup(10116);
            return;
        }

        runButton.Enabled = false;
        // The linked source is cancelled by the status form's cancel event through cancelHandler,
        // and also whenever cancelSource is cancelled. Either way, the catch below for a cancelled
        // operation applies.
        cancelHandler.CancelSource = CancellationTokenSource.CreateLinkedTokenSource(cancelSource.Token);
        using (cancelHandler.CancelSource)
        {
            // Two flags pick one of four titles: the signature or plain mode, crossed with the
            // custom-folder or process scope.
            var title = cancelRequested ? options.SelectedOption == WatchScope.Custom ? EncryptedStrings.Lookup(10118) : EncryptedStrings.Lookup(10117) : options.SelectedOption == WatchScope.Custom ? EncryptedStrings.Lookup(9598) : EncryptedStrings.Lookup(9597);
            using var context = new StatusForm(Palette, title);
            context.CancelRequested += cancelHandler.OnCancel;
            // Both grids are cleared before the first target, so a cancelled run shows only the
            // files reached so far.
            var resultsGrid = cancelRequested ? signatureResultsGrid : scanResultsGrid;
            var detailsGrid = cancelRequested ? signatureDetailsGrid : scanDetailsGrid;
            var filter = cancelRequested ? exportSelector : reportStrip;
            resultsGrid.Rows.Clear();
            detailsGrid.Rows.Clear();
            var catalog = new ResultCache(10000);
            // A null resource in a using declaration is allowed, and every profile call uses ?. so
            // plain scans write no log.
            using var profile = cancelRequested ? new FileLogger(lookupClient.ResolvePath(true)) : null;
            var processedCount = 0;
            var totalCount = 0;
            var clock = Stopwatch.StartNew();
            context.Show(this);
            try
            {
                try
                {
                    // Cancellation is checked only between files. A file already being scanned
                    // stops only if the scan call itself watches the token.
                    foreach (var currentFile in targets)
                    {
                        cancelHandler.CancelSource.Token.ThrowIfCancellationRequested();
                        var currentHash = catalog.Acquire(currentFile);
                        var currentPath = currentFile.FilePath;
                        // The shown index is processedCount + 1, so the third file is shown as 3,
                        // whether the files before it were scanned, missing or failed.
                        var status = EncryptedStrings.Lookup(10119) + (processedCount + 1).ToString(EncryptedStrings.Lookup(802)) + EncryptedStrings.Lookup(8898) + currentPath;
                        homeCaption.Text = status;
                        context.SetStatus(status);
                        // This default summary stays in place when the file is missing or when
                        // inspection fails, and AddEvidenceRows then receives it.
                        var baseline = new FileSummary(EncryptedStrings.Lookup(10069), EncryptedStrings.Lookup(10069), false);
                        // A missing file is recorded with its third flag set. It counts as
                        // processed but never as a match.
                        if (!File.Exists(currentPath))
                        {
                            if (cancelRequested)
                            {
                                currentHash.RecordHex(false, false, true, EncryptedStrings.Lookup(10120));
                                currentHash.RecordYara(false, false, true, null);
                                profile?.Warning(EncryptedStrings.Lookup(10121) + currentPath + EncryptedStrings.Lookup(10122));
                            }
                            else
                            {
                                currentHash.RecordHash(false, false, true, EncryptedStrings.Lookup(10120));
                            }
                            processedCount++;
                            continue;
                        }

                        ThreatAssessment currentReport;
                        try
                        {
                            // Inspection runs only after the scan succeeds. A scan error skips it
                            // and goes to the outer catch.
                            currentReport = cancelRequested ? await lookupClient.ScanFileAsync(currentPath, string.Empty, cancelHandler.CancelSource.Token) : await lookupClient.ScanContentAsync(currentPath, cancelHandler.CancelSource.Token);
                            try
                            {
                                baseline = await FileInspector.InspectAsync(currentPath, cancelHandler.CancelSource.Token);
                            }
                            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or InvalidDataException)
                            {
                                // An inspection failure only logs a warning. The scan result is
                                // kept, and the file still counts normally.
                                profile?.Warning(EncryptedStrings.Lookup(10123) + currentPath + EncryptedStrings.Lookup(10124) + ex.Message);
                            }
                        }
                        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or InvalidDataException)
                        {
                            if (cancelRequested)
                            {
                                // A failed signature scan sets the hex record's first flag and
                                // stores the message. The yara record is marked like a missing
                                // file.
                                currentHash.RecordHex(true, false, false, ex.Message);
                                currentHash.RecordYara(false, false, true, null);
                                profile?.Error(EncryptedStrings.Lookup(10125) + currentPath + EncryptedStrings.Lookup(10124) + ex.Message);
                            }
                            else
                            {
                                currentHash.RecordHash(true, false, false, ex.Message);
                            }
                            processedCount++;
                            continue;
                        }

                        // processedCount covers scanned, missing and failed files alike, while
                        // totalCount grows only for an IndicatorMatch verdict.
                        processedCount++;
                        var isMatch = currentReport.Verdict == MatchVerdict.IndicatorMatch;
                        if (isMatch)
                        {
                            totalCount++;
                            AddEvidenceRows(resultsGrid, currentReport, currentFile, baseline);
                        }

                        if (cancelRequested)
                        {
                            // Every evidence summary is joined into one string, so each keyword
                            // test below checks all the evidence at once.
                            var summaries = string.Join(" ", currentReport.Evidence.Select(CachedRowSelectors.Instance.GetSummary));
                            // hexMatched and yaraMatched both need isMatch, so a file with no
                            // match never gets either flag. The tests are case-insensitive. For
                            // example, isMatch true with summaries holding neither keyword gives
                            // false/false here, and hexMatched is then forced to true below.
                            var hexMatched = isMatch && summaries.Contains(EncryptedStrings.Lookup(10126), StringComparison.OrdinalIgnoreCase) && !summaries.Contains(EncryptedStrings.Lookup(10127), StringComparison.OrdinalIgnoreCase);
                            var yaraMatched = isMatch && summaries.Contains(EncryptedStrings.Lookup(10128), StringComparison.OrdinalIgnoreCase) && !summaries.Contains(EncryptedStrings.Lookup(10129), StringComparison.OrdinalIgnoreCase);
                            // A match whose summaries hit neither keyword test is still flagged
                            // through hexMatched, so no match is recorded with both flags false.
                            if (isMatch && !hexMatched && !yaraMatched)
                            {
                                hexMatched = true;
                            }

                            currentHash.RecordHex(true, hexMatched, false, null);
                            // The first and third yara flags are always opposites, both set by
                            // whether the summaries contain the same looked-up keyword.
                            currentHash.RecordYara(!summaries.Contains(EncryptedStrings.Lookup(10130), StringComparison.OrdinalIgnoreCase), yaraMatched, summaries.Contains(EncryptedStrings.Lookup(10130), StringComparison.OrdinalIgnoreCase), null);
                            profile?.Info(EncryptedStrings.Lookup(10131) + currentPath + EncryptedStrings.Lookup(10132) + currentReport.Verdict + EncryptedStrings.Lookup(10133) + currentReport.Coverage + EncryptedStrings.Lookup(10134) + hexMatched + EncryptedStrings.Lookup(10135) + yaraMatched);
                        }
                        else
                        {
                            currentHash.RecordHash(true, isMatch, false, null);
                        }
                    }

                    clock.Stop();
                    // Detail rows come from the cache snapshot only after the loop, so every file,
                    // matched or not, gets a row.
                    PopulateRows(detailsGrid, catalog.Snapshot(), cancelRequested);
                    if (filter != null && filter.TabPages.Count >= 2)
                    {
                        // With tab pages 0 and 1, a run with no matches opens tab 1 and a run with
                        // any match opens tab 0.
                        filter.SelectedIndex = totalCount <= 0 ? 1 : 0;
                    }

                    profile?.Info(EncryptedStrings.Lookup(10136) + processedCount + EncryptedStrings.Lookup(10137) + totalCount + EncryptedStrings.Lookup(10138) + clock.Elapsed + EncryptedStrings.Lookup(288));
                    // Only a completed run is reported through ReportScanResultsAsync. The
                    // cancelled branch below logs a warning and does not report.
                    await ReportScanResultsAsync(clock.Elapsed, cancelRequested, processedCount, totalCount);
                    homeCaption.Text = (cancelRequested ? EncryptedStrings.Lookup(3818) : EncryptedStrings.Lookup(3815)) + EncryptedStrings.Lookup(10139) + processedCount.ToString(EncryptedStrings.Lookup(802)) + EncryptedStrings.Lookup(10140) + totalCount.ToString(EncryptedStrings.Lookup(802)) + EncryptedStrings.Lookup(10141);
                }
                catch (OperationCanceledException) when (cancelHandler.CancelSource.IsCancellationRequested)
                {
                    clock.Stop();
                    PopulateRows(detailsGrid, catalog.Snapshot(), cancelRequested);
                    if (filter != null && filter.TabPages.Count >= 2)
                    {
                        filter.SelectedIndex = totalCount <= 0 ? 1 : 0;
                    }

                    profile?.Warning(EncryptedStrings.Lookup(10142) + processedCount + EncryptedStrings.Lookup(10137) + totalCount + EncryptedStrings.Lookup(10138) + clock.Elapsed + EncryptedStrings.Lookup(288));
                    // The caption is set only while the form's handle is ready, since the cancel
                    // may come as the window closes.
                    if (IsHandleReady())
                    {
                        homeCaption.Text = (cancelRequested ? EncryptedStrings.Lookup(3818) : EncryptedStrings.Lookup(3815)) + EncryptedStrings.Lookup(10143) + processedCount.ToString(EncryptedStrings.Lookup(802)) + EncryptedStrings.Lookup(10140) + totalCount.ToString(EncryptedStrings.Lookup(802)) + EncryptedStrings.Lookup(10144);
                    }
                }
            }
            finally
            {
                // The status form closes on success, cancel or an escaping exception. The button
                // comes back only if the form still exists.
                context.CloseForm();
                if (IsHandleReady())
                {
                    runButton.Enabled = true;
                }
            }
        }
    }

    /// <summary>
    /// This single-item counterpart of RunComparisonAsync takes its analysis as a delegate. kind
    /// selects the grid, the label and the reporting mode.
    /// </summary>
    private async Task RunItemAsync(string kind, Func<Task<ThreatAssessment>> analyzeFunc, Button actionButton)
    {
        actionButton.Enabled = false;
        homeCaption.Text = kind + EncryptedStrings.Lookup(10145);
        var stopwatch = Stopwatch.StartNew();
        try
        {
            var analysis = await analyzeFunc();
            // If the window closes during the analysis, this returns before any control is
            // touched. The finally also skips re-enabling the button.
            if (!IsHandleReady())
            {
                return;
            }

            var diagnosticInfo = await lookupClient.SubmitVerdictAsync(kind, analysis, cancelSource.Token);
            PopulateGrid(kind == EncryptedStrings.Lookup(3815) ? scanResultsGrid : signatureResultsGrid, analysis);
            stopwatch.Stop();
            // One item counts as one processed only if the lookup succeeded, and as one match only
            // for IndicatorMatch. A failed lookup reports 0 and 0.
            await ReportScanResultsAsync(stopwatch.Elapsed, kind != EncryptedStrings.Lookup(3815), analysis.OperationStatus == LookupOutcome.Succeeded ? 1 : 0, analysis.Verdict == MatchVerdict.IndicatorMatch ? 1 : 0);
            homeCaption.Text = kind + EncryptedStrings.Lookup(8898) + analysis.OperationStatus + EncryptedStrings.Lookup(310) + analysis.Coverage + EncryptedStrings.Lookup(310) + analysis.Verdict + EncryptedStrings.Lookup(10041) + diagnosticInfo.Diagnostic;
            if (kind == EncryptedStrings.Lookup(3815))
            {
                accentLabel.Text = analysis.OperationStatus.ToString();
            }
            else
            {
                captionLabel2.Text = analysis.OperationStatus.ToString();
            }

            SuccessStatusLabel.Text = kind + EncryptedStrings.Lookup(8898) + DateTime.Now.ToString(EncryptedStrings.Lookup(10146));
            // The danger label shows how many pending queue items pass IsVerdictMatch, not just
            // this item.
            DangerStatusLabel.Text = scanner.Queue.Pending.Count(CachedRowSelectors.Instance.IsVerdictMatch).ToString(CultureInfo.InvariantCulture);
            UpdateTrayStatus();
            // A null searchBox gives a null text, which counts as blank and keeps the PDF button
            // off. Visibility follows the enabled state.
            savePdfButton.Enabled = analysis.OperationStatus == LookupOutcome.Succeeded && !string.IsNullOrWhiteSpace(searchBox?.Text);
            savePdfButton.Visible = savePdfButton.Enabled;
        }
        catch (OperationCanceledException) when (isShuttingDown) { }
        catch (Exception ex) when (ex is InvalidDataException or IOException or UnauthorizedAccessException)
        {
            if (IsHandleReady())
            {
                homeCaption.Text = kind + " unavailable: " + ex.Message;
            }
        }
        finally
        {
            if (IsHandleReady() && !actionButton.IsDisposed)
            {
                actionButton.Enabled = true;
            }
        }
    }

    private async Task ExportPdfAsync(WebView2 webView, Label statusLabel, string dialogTitle, string defaultFileName)
    {
        // A missing view, or one whose CoreWebView2 has not started, only sets the status text. A
        // null statusLabel is skipped throughout.
        if (webView?.CoreWebView2 == null)
        {
            if (statusLabel != null)
            {
                statusLabel.Text = EncryptedStrings.Lookup(10147);
            }

            return;
        }

        using var saveDialog = new SaveFileDialog
        {
            Title = dialogTitle,
            Filter = EncryptedStrings.Lookup(10148),
            FileName = defaultFileName
        };
        if (saveDialog.ShowDialog(this) != DialogResult.OK)
        {
            return;
        }

        // PrintToPdfAsync returns a success flag, which picks between the saved-path message and
        // the failure message.
        var printed = await webView.CoreWebView2.PrintToPdfAsync(saveDialog.FileName);
        if (statusLabel != null)
        {
            statusLabel.Text = printed ? (EncryptedStrings.Lookup(10150) + saveDialog.FileName) : EncryptedStrings.Lookup(10149);
        }
    }
}
