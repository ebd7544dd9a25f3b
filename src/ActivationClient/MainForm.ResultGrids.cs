/*
 * Builds the main form's result views: an icon/title/value row, a section card, action buttons, a
 * summary grid, four results grids with fixed column sets, a file list, and the tab pages that
 * host them. Each results grid comes from CreateResultsGrid, which themes it and attaches a
 * context menu; AddColumns then gives it fixed-width text columns. The menu's copy and export
 * entries both call BuildSelectedRowsText, so they produce the same header line plus selected
 * rows, and report their outcome in homeCaption when that label exists. PopulateRows refills a
 * grid from scan reports and keeps each report on its row's Tag.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using System.Drawing;
using App.Controls;
using App.Resources;

namespace ActivationClient {
    public partial class MainForm : Form {
        /// <summary>
        /// Lays out one row as icon, title and value cells, and hands the value label back through
        /// valueLabel so the caller can change its text later. The middle column takes whatever
        /// width the two fixed columns leave: in a 400-pixel row it gets 400 - 38 - 112 = 250
        /// pixels.
        /// </summary>
        private Control CreateInfoRow(string title, Color color, out Label valueLabel) {
            var card = new TableLayoutPanel {
                ColumnCount = 3, Dock = DockStyle.Fill, RowCount = 1,
            };
            card.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 38.0F));
            card.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100.0F));
            card.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 112.0F));
            card.Controls.Add(new PictureBox {
                Dock = DockStyle.Fill,
                Image = CreateIcon(23, color, IconStyle.Help),
                SizeMode = PictureBoxSizeMode.CenterImage,
            }, 0, 0);
            card.Controls.Add(new Label { Dock = DockStyle.Fill, Font = new Font(EncryptedStrings.Lookup(20), 9.5F, FontStyle.Bold), Text = title, TextAlign = ContentAlignment.MiddleLeft }, 1, 0);
            // The value label starts with one of two looked-up texts, picked by whether the title
            // equals the string under key 3821; its colour matches the icon's.
            valueLabel = new Label {
                Dock = DockStyle.Fill,
                Font = new Font(EncryptedStrings.Lookup(20), 9.5F, FontStyle.Bold),
                ForeColor = color,
                Text = title == EncryptedStrings.Lookup(3821) ? EncryptedStrings.Lookup(8645) : EncryptedStrings.Lookup(8841),
                TextAlign = ContentAlignment.MiddleRight,
            };
            card.Controls.Add(valueLabel, 2, 0);
            return card;
        }

        /// <summary>
        /// Builds a card with an icon on the left and a bold title above a smaller secondary value
        /// line. The card auto-sizes to its content but is never shorter than 86 pixels, and its
        /// Tag carries LayerRole.Card for any code that reads that role.
        /// </summary>
        private Panel CreateSectionCard(string title, string value, IconStyle kind, Color color) {
            var card = new BufferedPanel {
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                Dock = DockStyle.Fill,
                Margin = new Padding(0, 0, 0, 10),
                MinimumSize = new Size(0, 86),
                Padding = new Padding(18, 8, 18, 8),
                Tag = LayerRole.Card,
            };
            var icon = new PictureBox { Dock = DockStyle.Left, Image = CreateIcon(30, color, kind), SizeMode = PictureBoxSizeMode.CenterImage, Width = 54 };
            var texts = new BufferedTablePanel { ColumnCount = 1, Dock = DockStyle.Fill, RowCount = 2 };
            texts.Controls.Add(new Label { AutoSize = true, Dock = DockStyle.Top, Font = new Font(EncryptedStrings.Lookup(20), 15.5F, FontStyle.Bold), ForeColor = Palette.TextPrimary, Text = title, UseMnemonic = false }, 0, 0);
            // AutoEllipsis cuts a value too long for the card with an ellipsis rather than
            // wrapping it. UseMnemonic off makes an ampersand in the text show as itself.
            texts.Controls.Add(new Label { AutoEllipsis = true, Dock = DockStyle.Fill, Font = new Font(EncryptedStrings.Lookup(20), 9.5F), ForeColor = Palette.TextSecondary, Text = value, TextAlign = ContentAlignment.MiddleLeft, UseMnemonic = false }, 0, 1);
            // Docking is resolved starting from the last-added control, so the icon, added after
            // the texts, claims its 54-pixel strip on the left first and the Fill panel gets the
            // rest. Swapping these two Add calls would let the text panel spread under the icon.
            card.Controls.Add(texts);
            card.Controls.Add(icon);
            return card;
        }

        /// <summary>
        /// Disabled buttons are built as ThemedButton with the DisabledAction palette from
        /// ResourceText.Current; enabled ones are plain Buttons. Both get the same font, size and
        /// margin before the shared flat style is applied.
        /// </summary>
        private static Button CreateActionButton(string name, string text, bool enabled, Color foreColor) {
            Button button;
            if (!enabled) {
                button = new ThemedButton();
                ((ThemedButton)button).Palette = ResourceText.Current.DisabledAction;
            } else {
                button = new Button();
            }
            button.AutoSize = true;
            button.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            button.Enabled = enabled;
            button.Font = new Font(EncryptedStrings.Lookup(20), 10F, FontStyle.Bold);
            button.ForeColor = foreColor;
            button.Height = 32;
            button.Margin = new Padding(4);
            // AutoSize with GrowAndShrink lets a long caption widen the button, while this minimum
            // keeps every button at least 130 by 32 pixels, even with short text.
            button.MinimumSize = new Size(130, 32);
            button.Name = name;
            button.Text = text;
            // With this off, the BackColor the theme sets is painted instead of the visual-style
            // background.
            button.UseVisualStyleBackColor = false;
            ControlStyler.ApplyFlatButtonStyle(button, 10);
            return button;
        }

        /// <summary>
        /// Unlike CreateResultsGrid, this grid stretches its four columns to fill the width, allows
        /// only a single selection, and gets no theme or context menu. Each column is added with
        /// the same string as both name and header.
        /// </summary>
        private static DataGridView CreateSummaryGrid(string name) {
            return new DataGridView {
                AllowUserToAddRows = false,
                AllowUserToDeleteRows = false,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill,
                BackgroundColor = Color.White,
                Dock = DockStyle.Fill,
                MultiSelect = false,
                Name = name,
                ReadOnly = true,
                RowHeadersVisible = false,
                SelectionMode = DataGridViewSelectionMode.FullRowSelect,
                Columns = { { EncryptedStrings.Lookup(8842), EncryptedStrings.Lookup(8842) }, { EncryptedStrings.Lookup(8843), EncryptedStrings.Lookup(8843) }, { EncryptedStrings.Lookup(8839), EncryptedStrings.Lookup(8839) }, { EncryptedStrings.Lookup(8844), EncryptedStrings.Lookup(8844) } },
            };
        }

        /// <summary>
        /// Puts the two given grids on two tabs of a new themed tab control and wraps that control
        /// in a tab page with the given title. The control is returned through results so the
        /// caller can reach its tabs.
        /// </summary>
        private TabPage CreateResultTabs(string title, DataGridView httpGrid, DataGridView hexGrid, out ThemedTabControl results) {
            results = new ThemedTabControl {
                Dock = DockStyle.Fill, Name = title.Replace(" ", string.Empty) + EncryptedStrings.Lookup(8845), TabHeight = 32, Theme = Palette,
            };
            results.TabPages.Add(CreateGridTab(EncryptedStrings.Lookup(8846), httpGrid));
            results.TabPages.Add(CreateGridTab(EncryptedStrings.Lookup(8847), hexGrid));
            return CreateTabPage(title, results);
        }

        /// <summary>
        /// Each tuple is column name, header text and pixel width. Because CreateResultsGrid turns
        /// off column auto-sizing, these widths stay as given. Here they add up to 1980 pixels, so
        /// the grid relies on its horizontal scroll bar.
        /// </summary>
        private DataGridView CreateOverviewGrid() {
            DataGridView grid = CreateResultsGrid(EncryptedStrings.Lookup(8848));
            DataGridView resultGrid = grid;
            (string, string, int)[] columns = new (string, string, int)[] {
                (EncryptedStrings.Lookup(8460), EncryptedStrings.Lookup(8849), 55),
                (EncryptedStrings.Lookup(8804), EncryptedStrings.Lookup(8850), 170),
                (EncryptedStrings.Lookup(8808), EncryptedStrings.Lookup(8808), 125),
                (EncryptedStrings.Lookup(8851), EncryptedStrings.Lookup(8852), 85),
                (EncryptedStrings.Lookup(8853), EncryptedStrings.Lookup(8854), 300),
                (EncryptedStrings.Lookup(8809), EncryptedStrings.Lookup(3572), 125),
                (EncryptedStrings.Lookup(8810), EncryptedStrings.Lookup(8855), 70),
                (EncryptedStrings.Lookup(8811), EncryptedStrings.Lookup(8811), 360),
                (EncryptedStrings.Lookup(8812), EncryptedStrings.Lookup(8856), 260),
                (EncryptedStrings.Lookup(8805), EncryptedStrings.Lookup(8857), 150),
                (EncryptedStrings.Lookup(8806), EncryptedStrings.Lookup(8806), 130),
                (EncryptedStrings.Lookup(8813), EncryptedStrings.Lookup(4148), 150),
            };
            AddColumns(resultGrid, columns);
            return grid;
        }

        /// <summary>
        /// Same pattern as CreateOverviewGrid with a seven-column set. Several names are shared
        /// with the other grids while their headers differ, so code that finds cells by column name
        /// sees the same name across grids.
        /// </summary>
        private DataGridView CreateSectionsGrid() {
            DataGridView grid = CreateResultsGrid(EncryptedStrings.Lookup(8858));
            DataGridView resultGrid = grid;
            (string, string, int)[] columns = new (string, string, int)[] {
                (EncryptedStrings.Lookup(8859), EncryptedStrings.Lookup(8860), 130),
                (EncryptedStrings.Lookup(8809), EncryptedStrings.Lookup(8861), 180),
                (EncryptedStrings.Lookup(8810), EncryptedStrings.Lookup(8855), 70),
                (EncryptedStrings.Lookup(8811), EncryptedStrings.Lookup(8862), 420),
                (EncryptedStrings.Lookup(8863), EncryptedStrings.Lookup(8864), 175),
                (EncryptedStrings.Lookup(8865), EncryptedStrings.Lookup(8866), 175),
                (EncryptedStrings.Lookup(8867), EncryptedStrings.Lookup(8868), 360),
            };
            AddColumns(resultGrid, columns);
            return grid;
        }

        /// <summary>
        /// The widest column set: sixteen columns, several taking both name and header from the
        /// overview grid.
        /// </summary>
        private DataGridView CreateImportsGrid() {
            DataGridView grid = CreateResultsGrid(EncryptedStrings.Lookup(8869));
            DataGridView resultGrid = grid;
            (string, string, int)[] columns = new (string, string, int)[] {
                (EncryptedStrings.Lookup(8460), EncryptedStrings.Lookup(8849), 55),
                (EncryptedStrings.Lookup(8803), EncryptedStrings.Lookup(8803), 110),
                (EncryptedStrings.Lookup(8870), EncryptedStrings.Lookup(8871), 95),
                (EncryptedStrings.Lookup(8872), EncryptedStrings.Lookup(8873), 180),
                (EncryptedStrings.Lookup(8874), EncryptedStrings.Lookup(8875), 240),
                (EncryptedStrings.Lookup(4038), EncryptedStrings.Lookup(4038), 150),
                (EncryptedStrings.Lookup(8807), EncryptedStrings.Lookup(8807), 280),
                (EncryptedStrings.Lookup(8876), EncryptedStrings.Lookup(8877), 260),
                (EncryptedStrings.Lookup(8809), EncryptedStrings.Lookup(3572), 125),
                (EncryptedStrings.Lookup(8810), EncryptedStrings.Lookup(8855), 70),
                (EncryptedStrings.Lookup(8811), EncryptedStrings.Lookup(8811), 360),
                (EncryptedStrings.Lookup(8812), EncryptedStrings.Lookup(8856), 260),
                (EncryptedStrings.Lookup(68), EncryptedStrings.Lookup(68), 105),
                (EncryptedStrings.Lookup(8805), EncryptedStrings.Lookup(8857), 160),
                (EncryptedStrings.Lookup(8806), EncryptedStrings.Lookup(8806), 150),
                (EncryptedStrings.Lookup(8813), EncryptedStrings.Lookup(4148), 150),
            };
            AddColumns(resultGrid, columns);
            return grid;
        }

        /// <summary>
        /// Eight columns; the first three and last two match CreateSectionsGrid in name, header and
        /// width.
        /// </summary>
        private DataGridView CreateStringsGrid() {
            DataGridView grid = CreateResultsGrid(EncryptedStrings.Lookup(8878));
            DataGridView resultGrid = grid;
            (string, string, int)[] columns = new (string, string, int)[] {
                (EncryptedStrings.Lookup(8859), EncryptedStrings.Lookup(8860), 130),
                (EncryptedStrings.Lookup(8809), EncryptedStrings.Lookup(8861), 180),
                (EncryptedStrings.Lookup(8810), EncryptedStrings.Lookup(8855), 70),
                (EncryptedStrings.Lookup(8811), EncryptedStrings.Lookup(8862), 380),
                (EncryptedStrings.Lookup(8879), EncryptedStrings.Lookup(8880), 170),
                (EncryptedStrings.Lookup(8881), EncryptedStrings.Lookup(8882), 170),
                (EncryptedStrings.Lookup(8865), EncryptedStrings.Lookup(8866), 175),
                (EncryptedStrings.Lookup(8867), EncryptedStrings.Lookup(8868), 360),
            };
            AddColumns(resultGrid, columns);
            return grid;
        }

        /// <summary>
        /// Shared base for all four results grids. Columns keep the widths they are given, and
        /// users may drag columns into a new order. Selecting several whole rows is allowed, which
        /// both context-menu actions depend on. The grid is themed before the menu is attached and
        /// is returned without columns.
        /// </summary>
        private DataGridView CreateResultsGrid(string name) {
            var grid = new DataGridView {
                AllowUserToAddRows = false,
                AllowUserToDeleteRows = false,
                AllowUserToOrderColumns = true,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.None,
                BorderStyle = BorderStyle.None,
                ClipboardCopyMode = DataGridViewClipboardCopyMode.EnableAlwaysIncludeHeaderText,
                Dock = DockStyle.Fill,
                MultiSelect = true,
                Name = name,
                ReadOnly = true,
                RowHeadersVisible = false,
                ScrollBars = ScrollBars.Both,
                SelectionMode = DataGridViewSelectionMode.FullRowSelect,
            };
            ControlStyler.ApplyGridTheme(grid, Palette);
            AttachContextMenu(grid);
            return grid;
        }

        /// <summary>
        /// Both menu entries close over the grid, so one menu works only for the grid it is
        /// attached to.
        /// </summary>
        private void AttachContextMenu(DataGridView grid) {
            var menu = new ContextMenuStrip();
            menu.Items.Add(EncryptedStrings.Lookup(8883), null, (sender, e) => CopyToClipboard(grid));
            menu.Items.Add(EncryptedStrings.Lookup(8884), null, (sender, e) => ExportToFile(grid));
            grid.ContextMenuStrip = menu;
        }

        /// <summary>
        /// Does nothing when no rows are selected, so an empty selection never clears the
        /// clipboard.
        /// </summary>
        private void CopyToClipboard(DataGridView grid) {
            string text = BuildSelectedRowsText(grid);
            if (text.Length == 0) {
                return;
            }
            try {
                // Clipboard.SetText throws ExternalException when the clipboard cannot be opened,
                // for example while another process holds it. That failure is shown in the caption
                // with the exception message, not raised.
                Clipboard.SetText(text);
                if (homeCaption != null) {
                    homeCaption.Text = EncryptedStrings.Lookup(8885);
                }
            } catch (ExternalException ex) {
                if (homeCaption != null) {
                    homeCaption.Text = EncryptedStrings.Lookup(8886) + ex.Message;
                }
            }
        }

        /// <summary>
        /// Builds the text before showing the dialog, so with no rows selected no dialog opens.
        /// </summary>
        private void ExportToFile(DataGridView grid) {
            string text = BuildSelectedRowsText(grid);
            if (text.Length == 0) {
                return;
            }
            using (var dialog = new SaveFileDialog {
                AddExtension = true,
                DefaultExt = EncryptedStrings.Lookup(8887),
                FileName = EncryptedStrings.Lookup(8888) + DateTime.Now.ToString(EncryptedStrings.Lookup(8889)) + EncryptedStrings.Lookup(8890),
                Filter = EncryptedStrings.Lookup(8891),
                OverwritePrompt = true,
            }) {
                // Cancelling the dialog leaves without writing; the using block still disposes the
                // dialog.
                if (dialog.ShowDialog(this) != DialogResult.OK) {
                    return;
                }
                // UTF8Encoding(true) writes a byte order mark at the start of the file.
                // A read-only, locked or full target is reported in the caption instead.
                try {
                    File.WriteAllText(dialog.FileName, text, new UTF8Encoding(true));
                } catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException) {
                    if (homeCaption != null) {
                        homeCaption.Text = ex.Message;
                    }
                    return;
                }
                if (homeCaption != null) {
                    homeCaption.Text = EncryptedStrings.Lookup(8892) + dialog.FileName;
                }
            }
        }

        /// <summary>
        /// Rows are sorted by Index because SelectedRows does not follow grid order, so the output
        /// keeps the grid's top-to-bottom order. An empty result tells both callers to stop.
        /// </summary>
        private static string BuildSelectedRowsText(DataGridView grid) {
            DataGridViewRow[] rows = grid.SelectedRows.Cast<DataGridViewRow>()
                .Where(row => !row.IsNewRow)
                .OrderBy(row => row.Index)
                .ToArray();
            if (rows.Length == 0) {
                return string.Empty;
            }
            var builder = new StringBuilder();
            // The header line and every row walk Columns in collection order, not display order,
            // so headers and values stay lined up even after the user drags columns. Null cell
            // values become empty fields; the separator is the looked-up string under key 8893.
            builder.AppendLine(string.Join(EncryptedStrings.Lookup(8893), grid.Columns.Cast<DataGridViewColumn>().Select(column => column.HeaderText)));
            foreach (DataGridViewRow row in rows) {
                builder.AppendLine(string.Join(EncryptedStrings.Lookup(8893), row.Cells.Cast<DataGridViewCell>().Select(cell => cell.Value?.ToString() ?? string.Empty)));
            }
            return builder.ToString();
        }

        /// <summary>
        /// Clears the grid and adds one row per report. With splitHexAndYara each row gets eight
        /// values, with the hex and YARA results in place of the single hash result; without it,
        /// seven. Values fill cells from left to right, so the grid's columns must be in this
        /// order.
        /// </summary>
        private static void PopulateRows(DataGridView grid, IReadOnlyList<ScanReport> reports, bool splitHexAndYara) {
            grid.Rows.Clear();
            foreach (ScanReport report in reports) {
                // A null ProcessId gives an empty cell. The invariant culture keeps the number
                // free of culture-specific formatting.
                string processId = report.ProcessId?.ToString(CultureInfo.InvariantCulture) ?? "";
                int rowIndex;
                if (!splitHexAndYara) {
                    rowIndex = grid.Rows.Add(report.TargetType, report.DisplayName, processId, report.FilePath, report.HashResult, report.Status, report.FailureReason);
                } else {
                    rowIndex = grid.Rows.Add(report.TargetType, report.DisplayName, processId, report.FilePath, report.HexResult, report.YaraResult, report.Status, report.FailureReason);
                }
                // The report is kept on the row so later handlers can get the full object from a
                // selected row.
                grid.Rows[rowIndex].Tag = report;
            }
        }

        /// <summary>
        /// Name is the key for finding a column in code and Header is the text the user sees; each
        /// entry becomes a text column with a fixed width.
        /// </summary>
        private static void AddColumns(DataGridView grid, params (string Name, string Header, int Width)[] columns) {
            foreach (var (name, header, width) in columns) {
                grid.Columns.Add(new DataGridViewTextBoxColumn {
                    Name = name,
                    HeaderText = header,
                    Width = width,
                });
            }
        }

        /// <summary>
        /// A details-view list on a grey background with four columns whose widths add up to 1110
        /// pixels; each Add call's first argument is the column header text.
        /// </summary>
        private static ListView CreateFileListView() {
            ListView grid = new ListView {
                BackColor = Color.FromArgb(224, 224, 224),
                Dock = DockStyle.Fill,
                Font = new Font(EncryptedStrings.Lookup(20), 10.2F),
                FullRowSelect = true,
                GridLines = true,
                Name = EncryptedStrings.Lookup(8894),
                UseCompatibleStateImageBehavior = false,
                View = View.Details,
            };
            grid.Columns.Add(EncryptedStrings.Lookup(8803), 240);
            grid.Columns.Add(EncryptedStrings.Lookup(8895), 140);
            grid.Columns.Add(EncryptedStrings.Lookup(8806), 590);
            grid.Columns.Add(EncryptedStrings.Lookup(8896), 140);
            return grid;
        }

        /// <summary>
        /// With mono set, the box uses the looked-up family under key 8781 at 10 points and no word
        /// wrap. Since a TextBox shows a horizontal scroll bar only when wrapping is off, long
        /// lines in mono mode scroll sideways instead of wrapping. Otherwise it uses the common
        /// family at 10.2 points and wraps.
        /// </summary>
        private static TabPage CreateTextTab(string title, string name, string text, bool mono) {
            TextBox textBox = new TextBox {
                BackColor = Color.FromArgb(224, 224, 224),
                Dock = DockStyle.Fill,
                Font = new Font(mono ? EncryptedStrings.Lookup(8781) : EncryptedStrings.Lookup(20), mono ? 10F : 10.2F),
                Multiline = true,
                Name = name,
                ReadOnly = true,
                ScrollBars = ScrollBars.Both,
                Text = text,
                WordWrap = !mono,
            };
            TextBox output = textBox;
            return CreateTabPage(title, output);
        }

        private static TabPage CreateGridTab(string title, DataGridView grid) {
            return CreateTabPage(title, grid);
        }

        /// <summary>
        /// All tab pages come through here: the control is added to the page and sits 8 pixels in
        /// from its edges. With UseVisualStyleBackColor off, the page paints its BackColor rather
        /// than the visual-style background.
        /// </summary>
        private static TabPage CreateTabPage(string title, Control control) {
            return new TabPage(title) {
                Padding = new Padding(8),
                UseVisualStyleBackColor = false,
                Controls = { control }
            };
        }
    }
}
