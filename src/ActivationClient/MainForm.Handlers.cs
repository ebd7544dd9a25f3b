/*
 * Event handlers for the main form. Small holder classes bind a section, a callback or a menu to a
 * click. The run and load handlers pick a scan file and pass the work to RunItemAsync. The search
 * handler maps the combo box choice to an indicator kind, queries lookupClient, submits a verdict
 * and renders the report, then fetches comments on success. Handlers send actions through
 * InvokeWhenReady and check IsHandleReady after awaits, since the form may close while a request
 * is pending; cancellation uses the shared cancelSource.
 */
using App.Resources;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace ActivationClient
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Holds the form, a section and a callback so a click can be wired as a delegate. OnEvent
        /// runs the stored Callback through InvokeWhenReady, while Invoke shows Target directly.
        /// </summary>
        private sealed class NavClickHandler
        {
            public MainForm Owner;
            public ButtonAction Target;
            public Action Callback;

            internal void Invoke()
            {
                this.Owner.ShowSection(this.Target);
            }

            internal void OnEvent(object sender, EventArgs e)
            {
                this.Owner.InvokeWhenReady(this.Callback);
            }
        }

        /// <summary>
        /// Like NavClickHandler, but OnEvent builds its callback on the first click by wrapping
        /// Invoke, then caches it in Callback so later clicks reuse the same delegate.
        /// </summary>
        private sealed class ClickState
        {
            public MainForm Owner;
            public ButtonAction Target;
            public Action Callback;

            internal void OnEvent(object sender, EventArgs e)
            {
                this.Owner.InvokeWhenReady(this.Callback ?? (this.Callback = new Action(this.Invoke)));
            }

            internal void Invoke()
            {
                this.Owner.ShowSection(this.Target);
            }
        }

        /// <summary>
        /// Binds a context menu to the form; the owner rebuilds the menu's contents and shows it
        /// beside layout.MenuButton.
        /// </summary>
        private sealed class MenuOpeningHandler
        {
            public MainForm Owner;
            public ContextMenuStrip MenuStrip;

            /// <summary>
            /// Despite its name, this handler takes CancelEventArgs. It calls RebuildSectionMenu
            /// first and cancels when the rebuilt menu has no items, so an empty menu is never
            /// shown.
            /// </summary>
            internal void OnClosing(object sender, CancelEventArgs e)
            {
                this.Owner.RebuildSectionMenu();
                e.Cancel = this.MenuStrip.Items.Count == 0;
            }

            internal void OnShowMenu(object sender, EventArgs e)
            {
                // Skips showing a menu strip that has already been disposed.
                if (this.MenuStrip.IsDisposed)
                {
                    return;
                }
                // The menu is placed at layout.MenuButton's top-right corner and opens to the right.
                this.MenuStrip.Show((Control)this.Owner.layout.MenuButton, new Point(this.Owner.layout.MenuButton.Width, 0), ToolStripDropDownDirection.Right);
            }
        }

        /// <summary>
        /// Looks up the action for Key in itemActions when the event fires rather than capturing
        /// it, so the action registered at that moment runs; a missing key does nothing.
        /// </summary>
        private sealed class PendingActionHandler
        {
            public ButtonAction Key;
            public MainForm Owner;

            internal void OnEvent(object sender, EventArgs e)
            {
                if (this.Owner.itemActions.TryGetValue(this.Key, out Action action))
                {
                    this.Owner.InvokeWhenReady(action);
                }
            }
        }

        /// <summary>
        /// Returns early if its button or caption is absent. When hideTaskbar is false it only
        /// re-enables IntelligenceActionButton; otherwise the user must pick a scan file before
        /// RunItemAsync runs searchAction.SearchAsync.
        /// </summary>
        private async void OnRunAsync(object? sender, EventArgs e)
        {
            // searchAction carries the form and the query into SearchAsync, which RunItemAsync
            // calls later.
            SearchAction searchAction = new SearchAction();
            searchAction.Owner = this;
            if (this.IntelligenceActionButton == null || this.homeCaption == null)
            {
                return;
            }
            if (!this.hideTaskbar)
            {
                await this.SetButtonEnabledAsync(this.IntelligenceActionButton, true);
                return;
            }
            if (!this.TryPickScanFile(EncryptedStrings.Lookup(3818)))
            {
                return;
            }

            searchAction.Query = this.hideTaskbar ? EncryptedStrings.Lookup(10037) : this.ShowInputDialog();
            // A null query leaves a message in homeCaption and stops before any search starts.
            if (searchAction.Query == null)
            {
                this.homeCaption.Text = EncryptedStrings.Lookup(10038);
                return;
            }

            await this.RunItemAsync(EncryptedStrings.Lookup(3818), searchAction.SearchAsync, this.IntelligenceActionButton);
        }

        /// <summary>
        /// Lazy depth-first walk over the control tree. Each SplitContainer is yielded before those
        /// nested in it, and recursion continues into every child, including the split containers
        /// themselves.
        /// </summary>
        private static IEnumerable<SplitContainer> EnumerateSplitContainers(Control root)
        {
            foreach (Control child in root.Controls)
            {
                if (child is SplitContainer splitContainer)
                {
                    yield return splitContainer;
                }

                foreach (SplitContainer nested in EnumerateSplitContainers(child))
                {
                    yield return nested;
                }
            }
        }

        /// <summary>
        /// Disables BrowseButton for the whole operation; the finally block re-enables it if the
        /// form handle is still ready.
        /// </summary>
        private async void OnSearchClickAsync(object? sender, EventArgs e)
        {
            if (this.BrowseButton == null || this.detailLabel == null)
            {
                return;
            }
            this.BrowseButton.Enabled = false;
            this.detailLabel.Text = EncryptedStrings.Lookup(10039);

            try
            {
                // Cancellation is swallowed only while isShuttingDown is set; other cancellations
                // propagate out of this handler.
                try
                {
                    IndicatorType indicatorType;
                    // The combo box index selects the indicator kind: 0 file hash, 1 URL, 2 IP
                    // address, 3 domain. No selection or any other index throws
                    // InvalidDataException, whose message is shown in detailLabel.
                    switch (this.OptionComboBox?.SelectedIndex)
                    {
                        case 0:
                            indicatorType = IndicatorType.FileHash;
                            break;
                        case 1:
                            indicatorType = IndicatorType.Url;
                            break;
                        case 2:
                            indicatorType = IndicatorType.IpAddress;
                            break;
                        case 3:
                            indicatorType = IndicatorType.Domain;
                            break;
                        default:
                            throw new InvalidDataException(EncryptedStrings.Lookup(10040));
                    }

                    // An empty or absent text box sends an empty string rather than null.
                    ThreatAssessment assessment = await this.lookupClient.LookupIndicatorAsync(indicatorType,
                        this.NameTextBox?.Text ?? string.Empty,
                        this.cancelSource.Token);
                    // The form may have closed during the await; returning here avoids touching
                    // its controls.
                    if (!this.IsHandleReady())
                    {
                        return;
                    }

                    ReportSaveResult saveResult = await this.lookupClient.SubmitVerdictAsync(EncryptedStrings.Lookup(40), assessment, this.cancelSource.Token);
                    // detailLabel shows status, coverage and verdict joined by the same separator,
                    // followed by the save diagnostic.
                    this.detailLabel.Text = $"{assessment.OperationStatus}{EncryptedStrings.Lookup(310)}{assessment.Coverage}{EncryptedStrings.Lookup(310)}{assessment.Verdict}{EncryptedStrings.Lookup(10041)}{saveResult.Diagnostic}";
                    await this.ShowReportAsync(this.lookupClient.LastResult, assessment);

                    // The second lookup runs only when the last result reports Succeeded after rendering.
                    if (this.lookupClient.LastResult?.OperationStatus == LookupOutcome.Succeeded)
                    {
                        // detailsBox shows a placeholder while the comments request is pending,
                        // and the result is rendered only if the handle is still ready.
                        this.detailsBox.Text = EncryptedStrings.Lookup(10042);
                        (_, string observation, string diagnostic) = await this.lookupClient.GetCommentsAsync(indicatorType,
                            this.NameTextBox?.Text ?? string.Empty,
                            this.cancelSource.Token);
                        if (this.IsHandleReady())
                        {
                            this.RenderDetails(observation, diagnostic);
                        }
                    }

                    this.UpdateTrayStatus();
                }
                catch (OperationCanceledException) when (this.isShuttingDown)
                {
                }
                catch (InvalidDataException ex)
                {
                    if (this.IsHandleReady())
                    {
                        this.detailLabel.Text = ex.Message;
                    }
                }
            }
            finally
            {
                // This runs after early returns and caught exceptions too, so the button is
                // re-enabled only when the handle is ready and the button still exists.
                if (this.IsHandleReady())
                {
                    Button browseButton = this.BrowseButton;
                    if (browseButton != null && !browseButton.IsDisposed)
                        this.BrowseButton.Enabled = true;
                }
            }
        }

        /// <summary>
        /// Normalizes CRLF and lone CR to LF, skips blank lines, and parses each line on its own,
        /// so a quoted field cannot span lines. Example: a,"b,""c""",d yields a, then b,"c", then
        /// d.
        /// </summary>
        private static IEnumerable<List<string>> ParseCsvRows(string text)
        {
            string[] lines = text
                .Replace("\r\n", "\n").Replace('\r', '\n').Split('\n');
            for (int lineIndex = 0; lineIndex < lines.Length; ++lineIndex)
            {
                string line = lines[lineIndex];
                if (string.IsNullOrWhiteSpace(line))
                {
                    continue;
                }

                List<string> fields = new List<string>();
                StringBuilder sb = new StringBuilder();
                bool inQuotes = false;
                for (int index = 0; index < line.Length; ++index)
                {
                    char c = line[index];
                    if (c == '"')
                    {
                        // Inside quotes, a doubled quote becomes one literal quote; any other
                        // quote toggles quoting and is dropped.
                        if (inQuotes && index + 1 < line.Length && line[index + 1] == '"')
                        {
                            sb.Append('"');
                            ++index;
                        }
                        else
                            inQuotes = !inQuotes;
                    }
                    else if (c == ',' && !inQuotes)
                    {
                        fields.Add(sb.ToString());
                        sb.Clear();
                    }
                    else
                        sb.Append(c);
                }

                // The last field is added after the loop, so a trailing comma yields a final empty
                // field and every non-blank line gives at least one field.
                fields.Add(sb.ToString());
                yield return fields;
            }
        }

        /// <summary>
        /// Works like OnRunAsync for FirstActionButton, but when hideTaskbar is false it disables
        /// the button instead of enabling it, and it passes the form's own SearchAsync.
        /// </summary>
        private async void OnLoadDataAsync(object? sender, EventArgs e)
        {
            if (this.FirstActionButton == null || this.homeCaption == null)
            {
                return;
            }
            if (!this.hideTaskbar)
            {
                await this.SetButtonEnabledAsync(this.FirstActionButton, false);
                return;
            }
            if (!this.TryPickScanFile(EncryptedStrings.Lookup(3815)))
            {
                return;
            }

            await this.RunItemAsync(EncryptedStrings.Lookup(3815), this.SearchAsync, this.FirstActionButton);
        }
    }
}
