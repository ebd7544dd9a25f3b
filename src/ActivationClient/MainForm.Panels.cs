using System;
using System.Collections.Generic;
using App.Analysis;
using App.Controls;
using App.Resources;
using VulnerabilityFeeds;

namespace ActivationClient
{
    public partial class MainForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// Appends one row per observation in assessment.Evidence. An empty evidence list adds
        /// nothing.
        /// </summary>
        private static void AddEvidenceRows(System.Windows.Forms.DataGridView grid, ThreatAssessment assessment, LaunchTarget target, FileSummary summary)
        {
            foreach (Observation observation in assessment.Evidence)
            {
                var row = new System.Windows.Forms.DataGridViewRow();
                // CreateCells gives the row one cell per grid column, which is needed before
                // SetCellByColumn can place values by column.
                row.CreateCells(grid);
                // The row number is 1-based and continues from rows already present. With 3
                // existing rows, the first new row gets 4, the next 5.
                SetCellByColumn(row, grid, "lp.facility.createrow", grid.Rows.Count + 1);
                SetCellByColumn(row, grid, "g.app.dg.col.provider", observation.Provider);
                SetCellByColumn(row, grid, "g.app.dg.col.displayname", observation.Provider);
                SetCellByColumn(row, grid, "g.app.dg.col.venue", observation.Provider);
                SetCellByColumn(row, grid, "lp.facility.coverage", $"{assessment.Coverage}  {assessment.Verdict}");
                SetCellByColumn(row, grid, "g.app.dg.col.signal", observation.Summary);
                SetCellByColumn(row, grid, "g.app.dg.col.summary", observation.Summary);
                SetCellByColumn(row, grid, "lp.app.snapshot.process", target.ProcessName);
                // A missing process id is shown as an empty cell, not as "0".
                SetCellByColumn(row, grid, "lp.app.snapshot.pid", target.ProcessId?.ToString() ?? string.Empty);
                SetCellByColumn(row, grid, "lp.facility.filepath", target.FilePath);
                SetCellByColumn(row, grid, "lp.app.snapshot.signature", summary.PeSignature);
                SetCellByColumn(row, grid, "lp.app.snapshot.overlay", summary.Overlay);
                // The observation time is stored in UTC and converted to local time for display.
                SetCellByColumn(row, grid, "lp.app.snapshot.observed", observation.ObservedAtUtc.LocalDateTime);
                grid.Rows.Add(row);
            }
        }

        /// <summary>
        /// Shows a modal text prompt centred on this form. It returns the entered text, which may
        /// be empty, only when OK is chosen. Cancel, Esc or closing the window yields null.
        /// </summary>
        private string ShowInputDialog()
        {
            using var form = new System.Windows.Forms.Form
            {
                AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font,
                ClientSize = new System.Drawing.Size(520, 132),
                FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog,
                MaximizeBox = false,
                MinimizeBox = false,
                ShowIcon = false,
                StartPosition = System.Windows.Forms.FormStartPosition.CenterParent,
                Text = "g.app.input.title"
            };
            var textBox = new System.Windows.Forms.TextBox
            {
                Anchor = System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right | System.Windows.Forms.AnchorStyles.Top,
                Location = new System.Drawing.Point(16, 18),
                MaxLength = 4096,
                Name = "g.app.input.value",
                Size = new System.Drawing.Size(488, 27)
            };

            var okButton = new System.Windows.Forms.Button { DialogResult = System.Windows.Forms.DialogResult.OK, Location = new System.Drawing.Point(318, 72), Size = new System.Drawing.Size(88, 34), Text = "g.app.input.confirm" };
            var cancelButton = new System.Windows.Forms.Button { DialogResult = System.Windows.Forms.DialogResult.Cancel, Location = new System.Drawing.Point(416, 72), Size = new System.Drawing.Size(88, 34), Text = "g.app.input.cancel" };
            // AcceptButton and CancelButton bind Enter to OK and Esc to Cancel. Their DialogResult
            // values are what ShowDialog returns.
            form.AcceptButton = okButton;
            form.CancelButton = cancelButton;
            form.Controls.AddRange(new System.Windows.Forms.Control[] { textBox, okButton, cancelButton });
            // The ternary reads textBox.Text before the using declaration disposes the form, so
            // the value is taken from a live control.
            return form.ShowDialog(this) == System.Windows.Forms.DialogResult.OK ? textBox.Text : null;
        }

        /// <summary>
        /// Hands the typed key to lookupClient and reports the outcome in HintLabel and
        /// detailLabel. It does nothing if either of the two text controls is null.
        /// </summary>
        private void OnActivateClick(object sender, EventArgs e)
        {
            if (SecretTextBox == null || HintLabel == null)
            {
                return;
            }
            try
            {
                lookupClient.SwapLookupEndpoint(SecretTextBox.Text);
                // The key box is cleared on both the success and the InvalidDataException paths,
                // so the entered text does not stay on screen.
                SecretTextBox.Clear();
                HintLabel.Text = "lp.app.app.readouts.instalsuccess";
                detailLabel.Text = "lp.app.app.readouts.instalkey";
            }
            catch (System.IO.InvalidDataException ex)
            {
                SecretTextBox.Clear();
                HintLabel.Text = ex.Message + "lp.app.app.readouts.instalfail";
                detailLabel.Text = "lp.app.app.readouts.instalkey";
            }
        }

        /// <summary>
        /// Builds the tray menu (restore, separator, exit) and the NotifyIcon. Double-clicking the
        /// icon goes through handlers.InvokeMenuItem.
        /// </summary>
        private void InitializeTrayIcon()
        {
            var handlers = new TrayMenuHandlers();
            handlers.Owner = this;
            System.Windows.Forms.ContextMenuStrip contextMenuStrip = new System.Windows.Forms.ContextMenuStrip();
            contextMenuStrip.Name = "LP.Picker";
            this.trayMenu = contextMenuStrip;
            handlers.MenuItem = new System.Windows.Forms.ToolStripMenuItem("g.app.string.none");
            handlers.MenuItem.Click += new System.EventHandler(handlers.RestoreWindow);
            var exitItem = new System.Windows.Forms.ToolStripMenuItem("g.app.string.partial");
            exitItem.Click += new System.EventHandler(handlers.CloseWindow);
            trayMenu.Items.Add(handlers.MenuItem);
            trayMenu.Items.Add(new System.Windows.Forms.ToolStripSeparator());
            trayMenu.Items.Add(exitItem);
            // Any icon from an earlier call is disposed before being replaced.
            trayIconImage?.Dispose();
            // A clone is used so that disposing trayIconImage never disposes the form's own icon
            // or the shared system icon.
            trayIconImage = (base.Icon == null) ? (System.Drawing.Icon)System.Drawing.SystemIcons.Application.Clone() : (System.Drawing.Icon)base.Icon.Clone();
            var notifyIcon = new System.Windows.Forms.NotifyIcon
            {
                ContextMenuStrip = trayMenu,
                Icon = trayIconImage,
                Text = "g.app.title",
                Visible = !hideTaskbar
            };
            notifyIcon.DoubleClick += new System.EventHandler(handlers.InvokeMenuItem);
            this.trayIcon = notifyIcon;
        }

        /// <summary>
        /// Shows the pending-message count in the tray tooltip and pops a balloon for the newest
        /// pending message. Does nothing before InitializeTrayIcon has run.
        /// </summary>
        private void UpdateTrayStatus()
        {
            if (trayIcon == null)
            {
                return;
            }
            IReadOnlyList<WorkflowMessage> pending = scanner.Queue.Pending;
            System.Windows.Forms.NotifyIcon notifyIcon = trayIcon;
            string text;
            // With nothing pending, the tooltip falls back to the plain title.
            if (pending.Count != 0)
            {
                text = $"g.app.string.pendingcount{pending.Count}g.app.string.pendingcount.1";
            }
            else
            {
                text = "g.app.title";
            }
            notifyIcon.Text = text;
            // A balloon is raised only when the tray icon is visible (hideTaskbar false) and
            // something is pending. pending[^1] is the last entry in the list.
            if (!hideTaskbar && pending.Count > 0)
            {
                WorkflowMessage val = pending[^1];
                trayIcon.BalloonTipTitle = "g.app.resource.compatibility";
                trayIcon.BalloonTipText = val.Message;
                // 4000 is the balloon timeout in milliseconds.
                trayIcon.ShowBalloonTip(4000);
            }
        }

        private void ReleaseResources()
        {
            CleanupHelper.Cleanup(CleanupHelper.Create(this));
        }

        /// <summary>
        /// True only while the form has a window handle and is neither shutting down, disposing nor
        /// disposed. Use it before posting work to the UI thread.
        /// </summary>
        private bool IsHandleReady()
        {
            if (isShuttingDown || base.IsDisposed)
            {
                return false;
            }
            if (base.Disposing)
            {
                return false;
            }
            return base.IsHandleCreated;
        }

        private System.Windows.Forms.Control BuildLanguagePanel()
        {
            BufferedTablePanel panel = new BufferedTablePanel
            {
                ColumnCount = 3,
                Dock = System.Windows.Forms.DockStyle.Fill,
                Margin = new System.Windows.Forms.Padding(4, 6, 4, 2),
                Name = "g.app.widget.status",
                Padding = new System.Windows.Forms.Padding(12, 7, 12, 7),
                RowCount = 1,
                Tag = LayerRole.Card
            };
            // Fixed widths of 155 and 390 for the caption and the picker. The description label
            // takes whatever width remains.
            panel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 155f));
            panel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 390f));
            panel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100f));
            panel.Controls.Add(new System.Windows.Forms.Label
            {
                Dock = System.Windows.Forms.DockStyle.Fill,
                Font = new System.Drawing.Font(EncryptedStrings.Lookup(20), 9.5f, System.Drawing.FontStyle.Bold),
                Text = "g.app.widget.admin",
                TextAlign = System.Drawing.ContentAlignment.MiddleLeft
            }, 0, 0);
            languageBox = new System.Windows.Forms.ComboBox
            {
                Dock = System.Windows.Forms.DockStyle.Fill,
                DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList,
                Font = new System.Drawing.Font(EncryptedStrings.Lookup(20), 9.5f),
                Margin = new System.Windows.Forms.Padding(0, 2, 12, 2),
                Name = "g.app.widget.admin"
            };
            App.Flags.FlagPainter.ConfigureOwnerDrawCombo(languageBox);
            foreach (LanguageInfo language in LanguageCatalog.GetLanguages())
            {
                languageBox.Items.Add(language);
            }
            languageBox.DisplayMember = "g.app.interface.displayname";
            // The handler is attached before the initial SelectLanguage call. That call relies on
            // the loaded flag to keep from writing the preference back.
            languageBox.SelectedIndexChanged += new System.EventHandler(OnLanguageSelected);
            // Removing the handler before adding it keeps it subscribed once, even if this panel
            // is built more than once. Each extra subscription would run SelectLanguage again per
            // change.
            LanguagePreference.CurrentLanguageChanged -= new System.EventHandler<LanguageChangedEventArgs>(OnLanguageChanged);
            LanguagePreference.CurrentLanguageChanged += new System.EventHandler<LanguageChangedEventArgs>(OnLanguageChanged);
            SelectLanguage(LanguagePreference.CurrentCode);
            panel.Controls.Add(languageBox, 1, 0);
            panel.Controls.Add(new System.Windows.Forms.Label
            {
                AutoEllipsis = true,
                Dock = System.Windows.Forms.DockStyle.Fill,
                Font = new System.Drawing.Font(EncryptedStrings.Lookup(20), 8.5f),
                Text = "g.app.widget.signaturedesc",
                TextAlign = System.Drawing.ContentAlignment.MiddleLeft
            }, 2, 0);
            return panel;
        }

        /// <summary>
        /// Only a selection made by the user (loaded false) is pushed to LanguagePreference.
        /// </summary>
        private void OnLanguageSelected(object sender, System.EventArgs e)
        {
            if (!loaded && (languageBox?.SelectedItem is LanguageInfo pair))
            {
                LanguagePreference.SetLanguage(pair.Code);
            }
        }

        /// <summary>
        /// Keeps the combo box in step with LanguagePreference. The event can be raised off the UI
        /// thread.
        /// </summary>
        private void OnLanguageChanged(object sender, LanguageChangedEventArgs e)
        {
            // The form and event args are stored on the action before the checks, so a call posted
            // with BeginInvoke still has them when it runs.
            var action = new CopyCodeAction();
            action.Owner = this;
            action.Item = e;
            // A form that is closing or disposed is not touched.
            if (isShuttingDown || base.IsDisposed || base.Disposing)
            {
                return;
            }
            if (base.InvokeRequired)
            {
                // BeginInvoke needs a window handle. Without one, the change is dropped rather
                // than queued.
                if (base.IsHandleCreated)
                {
                    BeginInvoke(new System.Action(action.CopyCode));
                }
                return;
            }
            SelectLanguage(action.Item.Language.Code);
        }

        /// <summary>
        /// Selects the entry whose code matches, ignoring case with ordinal rules. An unknown code
        /// leaves the current selection as it is.
        /// </summary>
        private void SelectLanguage(string code)
        {
            if (languageBox == null)
            {
                return;
            }
            for (int i = 0; i < languageBox.Items.Count; i++)
            {
                if (languageBox.Items[i] is LanguageInfo pair && pair.Code.Equals(code, System.StringComparison.OrdinalIgnoreCase))
                {
                    // Re-selecting the current index is skipped, so SelectedIndexChanged does not
                    // fire for no change.
                    if (languageBox.SelectedIndex == i)
                    {
                        break;
                    }
                    // loaded tells OnLanguageSelected that this selection comes from code, so it
                    // is not written back through SetLanguage and does not raise
                    // CurrentLanguageChanged again.
                    loaded = true;
                    try
                    {
                        languageBox.SelectedIndex = i;
                    }
                    finally
                    {
                        loaded = false;
                    }
                    break;
                }
            }
        }

        private System.Windows.Forms.Control BuildThreatLevelPanel()
        {
            BufferedPanel card = new BufferedPanel
            {
                Dock = System.Windows.Forms.DockStyle.Fill,
                Margin = new System.Windows.Forms.Padding(4),
                Padding = new System.Windows.Forms.Padding(8),
                Tag = LayerRole.Card
            };
            BufferedTablePanel layout = new BufferedTablePanel
            {
                ColumnCount = 1,
                Dock = System.Windows.Forms.DockStyle.Fill,
                RowCount = 2
            };
            // A fixed 30-pixel header row. The metrics fill the rest.
            layout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30f));
            layout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100f));
            layout.Controls.Add(new System.Windows.Forms.Label
            {
                Dock = System.Windows.Forms.DockStyle.Fill,
                Font = new System.Drawing.Font(EncryptedStrings.Lookup(20), 12f, System.Drawing.FontStyle.Bold),
                Text = "g.string.app.readouts",
                TextAlign = System.Drawing.ContentAlignment.MiddleLeft
            }, 0, 0);
            var tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel
            {
                ColumnCount = 1,
                Dock = System.Windows.Forms.DockStyle.Fill,
                RowCount = 3
            };
            // Three equal-height rows for the three metric cards.
            tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 33.33f));
            tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 33.33f));
            tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 33.33f));
            // The first two cards keep their value labels in fields through ref, so they can be
            // updated later.
            tableLayoutPanel.Controls.Add(CreateInfoRow("g.faq.btn.allow", Palette.Accent, out accentLabel), 0, 0);
            tableLayoutPanel.Controls.Add(CreateInfoRow("g.app.string.unspecified", Palette.Intelligence, out captionLabel2), 0, 1);
            System.Windows.Forms.Label dangerLabel = null;
            tableLayoutPanel.Controls.Add(CreateInfoRow("g.app.string.error", Palette.Danger, out dangerLabel), 0, 2);
            layout.Controls.Add(tableLayoutPanel, 0, 1);
            card.Controls.Add(layout);
            return card;
        }

        private System.Windows.Forms.Control BuildEvidencePanel()
        {
            BufferedPanel card = new BufferedPanel
            {
                Dock = System.Windows.Forms.DockStyle.Fill,
                Margin = new System.Windows.Forms.Padding(4),
                Padding = new System.Windows.Forms.Padding(12),
                Tag = LayerRole.Card
            };
            BufferedTablePanel layout = new BufferedTablePanel
            {
                ColumnCount = 1,
                Dock = System.Windows.Forms.DockStyle.Fill,
                RowCount = 2
            };
            // A fixed 36-pixel header row above the list, which takes the remaining height.
            layout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 36f));
            layout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100f));
            layout.Controls.Add(new System.Windows.Forms.Label
            {
                Dock = System.Windows.Forms.DockStyle.Fill,
                Font = new System.Drawing.Font(EncryptedStrings.Lookup(20), 12f, System.Drawing.FontStyle.Bold),
                Text = "g.string.app.details.groups",
                TextAlign = System.Drawing.ContentAlignment.MiddleLeft
            }, 0, 0);
            evidenceList = new System.Windows.Forms.ListView
            {
                BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle,
                Dock = System.Windows.Forms.DockStyle.Fill,
                FullRowSelect = true,
                HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable,
                Name = "g.string.app.details.groups",
                View = System.Windows.Forms.View.Details
            };
            // The four column widths add up to 590 pixels. Narrower cards will scroll
            // horizontally.
            evidenceList.Columns.Add("g.app.context.assemblyqualifiedname", 230);
            evidenceList.Columns.Add("g.app.dg.col.signal", 70);
            evidenceList.Columns.Add("g.app.dg.col.venue", 170);
            evidenceList.Columns.Add("g.app.testcase.ongoing", 120);
            layout.Controls.Add(evidenceList, 0, 1);
            card.Controls.Add(layout);
            return card;
        }

        /// <summary>
        /// Adds an icon-and-text card to row 0 of the given column of table. It returns the value
        /// label so the caller can change its text or colour later.
        /// </summary>
        private System.Windows.Forms.Label AddDetailRow(System.Windows.Forms.TableLayoutPanel table, int column, string title, string value, IconStyle iconStyle, System.Drawing.Color color)
        {
            BufferedTablePanel panel = new BufferedTablePanel
            {
                ColumnCount = 2,
                Dock = System.Windows.Forms.DockStyle.Fill,
                Margin = new System.Windows.Forms.Padding(5),
                Padding = new System.Windows.Forms.Padding(8),
                RowCount = 1,
                Tag = LayerRole.Card
            };
            // A 48-pixel column holds the 30-pixel icon centred. The text column takes the rest.
            panel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 48f));
            panel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100f));
            panel.Controls.Add(new System.Windows.Forms.PictureBox
            {
                Dock = System.Windows.Forms.DockStyle.Fill,
                Image = CreateIcon(30, color, iconStyle),
                SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage
            }, 0, 0);
            var tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel
            {
                ColumnCount = 1,
                Dock = System.Windows.Forms.DockStyle.Fill,
                RowCount = 2
            };
            // The title is bottom-aligned in 45% of the height and the value top-aligned in 55%,
            // so the two lines sit close together in the middle.
            tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 45f));
            tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 55f));
            tableLayoutPanel.Controls.Add(new System.Windows.Forms.Label
            {
                Dock = System.Windows.Forms.DockStyle.Fill,
                Font = new System.Drawing.Font(EncryptedStrings.Lookup(20), 9f, System.Drawing.FontStyle.Bold),
                Text = title,
                TextAlign = System.Drawing.ContentAlignment.BottomLeft
            }, 0, 0);
            System.Windows.Forms.Label label = new System.Windows.Forms.Label
            {
                Dock = System.Windows.Forms.DockStyle.Fill,
                Font = new System.Drawing.Font(EncryptedStrings.Lookup(20), 10f, System.Drawing.FontStyle.Bold),
                ForeColor = color,
                Text = value,
                TextAlign = System.Drawing.ContentAlignment.TopLeft
            };
            tableLayoutPanel.Controls.Add(label, 0, 1);
            panel.Controls.Add(tableLayoutPanel, 1, 0);
            table.Controls.Add(panel, column, 0);
            return label;
        }

        /// <summary>
        /// Same layout as AddDetailRow but smaller: a 25-pixel icon in a 34-pixel column. The
        /// control is returned instead of being added to a table.
        /// </summary>
        private System.Windows.Forms.Control BuildInfoRow(string title, string value, IconStyle iconStyle, System.Drawing.Color color)
        {
            var tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel
            {
                ColumnCount = 2,
                Dock = System.Windows.Forms.DockStyle.Fill,
                Padding = new System.Windows.Forms.Padding(2),
                RowCount = 1
            };
            tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 34f));
            tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100f));
            tableLayoutPanel.Controls.Add(new System.Windows.Forms.PictureBox
            {
                Dock = System.Windows.Forms.DockStyle.Fill,
                Image = CreateIcon(25, color, iconStyle),
                SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage
            }, 0, 0);
            var tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel
            {
                ColumnCount = 1,
                Dock = System.Windows.Forms.DockStyle.Fill,
                RowCount = 2
            };
            tableLayoutPanel2.Controls.Add(new System.Windows.Forms.Label
            {
                Dock = System.Windows.Forms.DockStyle.Fill,
                Font = new System.Drawing.Font(EncryptedStrings.Lookup(20), 8.5f, System.Drawing.FontStyle.Bold),
                Text = title,
                TextAlign = System.Drawing.ContentAlignment.MiddleLeft
            }, 0, 0);
            tableLayoutPanel2.Controls.Add(new System.Windows.Forms.Label
            {
                Dock = System.Windows.Forms.DockStyle.Fill,
                Font = new System.Drawing.Font(EncryptedStrings.Lookup(20), 8.5f, System.Drawing.FontStyle.Bold),
                ForeColor = color,
                Text = value,
                TextAlign = System.Drawing.ContentAlignment.MiddleLeft
            }, 0, 1);
            tableLayoutPanel.Controls.Add(tableLayoutPanel2, 1, 0);
            return tableLayoutPanel;
        }
    }
}
