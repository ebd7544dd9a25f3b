/*
 * Builds the control trees for MainForm's pages: a header card, a grid of fixed-width buttons, a
 * split view with a list strip above a tab control, tab pages of list grids, an overview table,
 * and selector, detail and list cards. Each method creates fresh controls, sets their docking,
 * sizes and names, and returns the root for the caller to place; none stores what it builds in a
 * field. Display text, control names and the font family come from EncryptedStrings.Lookup by
 * numeric id, so two uses of one id always share the same string. Containers meant to look like
 * cards carry LayerRole.Card in Tag.
 */
#nullable disable
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using App.Controls;

using App.Resources;

namespace ActivationClient
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Returns a one-row, two-column card with the joined title and subtitle on the left and a
        /// fixed right-aligned notice on the right.
        /// </summary>
        private Control CreateHeaderPanel(string title, string subtitle)
        {
            BufferedTablePanel panel = new BufferedTablePanel
            {
                Dock = DockStyle.Fill,
                ColumnCount = 2,
                RowCount = 1,
                Padding = new Padding(16, 8, 16, 8),
                Margin = new Padding(0, 0, 0, 10),
                Tag = LayerRole.Card
            };

            // The title column takes whatever width the fixed 330 px notice column leaves, so on a
            // 1000 px wide panel it gets 1000 - 32 padding - 330 = 638 px.
            panel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
            panel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 330));

            // Title and subtitle are joined with CRLF, so they render as two lines; AutoEllipsis
            // trims either line with "..." when the column is too narrow.
            panel.Controls.Add(new Label
            {
                Name = EncryptedStrings.Lookup(9359),
                Dock = DockStyle.Fill,
                Text = title + "\r\n" + subtitle,
                Font = new Font(EncryptedStrings.Lookup(20), 12f, FontStyle.Bold),
                TextAlign = ContentAlignment.MiddleLeft,
                AutoEllipsis = true
            }, 0, 0);

            // The notice text is drawn in a fixed dark red and right-aligned against the card's
            // right padding.
            panel.Controls.Add(new Label
            {
                Dock = DockStyle.Fill,
                ForeColor = Color.FromArgb(183, 28, 28),
                Text = EncryptedStrings.Lookup(9360),
                Font = new Font(EncryptedStrings.Lookup(20), 9f, FontStyle.Bold),
                TextAlign = ContentAlignment.MiddleRight,
                AccessibleDescription = EncryptedStrings.Lookup(9361)
            }, 1, 0);

            return panel;
        }

        /// <summary>
        /// Returns a non-scrolling flow panel whose buttons each get a name derived from their text
        /// and a hand-set width.
        /// </summary>
        private BufferedFlowPanel CreateButtonGrid()
        {
            BufferedFlowPanel buttons = CreateSettingTable(this, [
                EncryptedStrings.Lookup(8703),
                EncryptedStrings.Lookup(9362),
                EncryptedStrings.Lookup(6575),
                EncryptedStrings.Lookup(9363),
                EncryptedStrings.Lookup(9364),
                EncryptedStrings.Lookup(9148),
                EncryptedStrings.Lookup(9365),
                EncryptedStrings.Lookup(9366),
                EncryptedStrings.Lookup(9367),
                EncryptedStrings.Lookup(9368),
                EncryptedStrings.Lookup(9369),
                EncryptedStrings.Lookup(9370)
            ]);
            // Turned off after construction, so buttons that do not fit wrap or are clipped rather
            // than bringing up a scrollbar.
            buttons.AutoScroll = false;

            // Keys are matched ordinally, so case and spacing must equal the button text exactly;
            // the indexer form of the initialiser lets a repeated key overwrite the earlier width
            // instead of throwing.
            Dictionary<string, int> widths = new Dictionary<string, int>(StringComparer.Ordinal)
            {
                [EncryptedStrings.Lookup(8703)] = 96,
                [EncryptedStrings.Lookup(9362)] = 155,
                [EncryptedStrings.Lookup(6575)] = 110,
                [EncryptedStrings.Lookup(9367)] = 140,
                [EncryptedStrings.Lookup(9368)] = 145,
                [EncryptedStrings.Lookup(9363)] = 82,
                [EncryptedStrings.Lookup(9364)] = 135,
                [EncryptedStrings.Lookup(9148)] = 125,
                [EncryptedStrings.Lookup(9365)] = 105,
                [EncryptedStrings.Lookup(9366)] = 125,
                [EncryptedStrings.Lookup(9369)] = 125,
                [EncryptedStrings.Lookup(9370)] = 145
            };

            // Only direct Button children are visited; each must have its text among the
            // dictionary keys, or the indexer below throws KeyNotFoundException.
            foreach (Button button in buttons.Controls.OfType<Button>())
            {
                // Only the space character is removed, so a text of "Foo Bar" contributes "FooBar"
                // between the looked-up prefix and suffix; tabs or other whitespace stay in the
                // name.
                button.Name = EncryptedStrings.Lookup(9371) + button.Text.Replace(" ", string.Empty) + EncryptedStrings.Lookup(53);
                button.Width = widths[button.Text];
            }

            return buttons;
        }

        /// <summary>
        /// Returns a SplitContainer with the list strip in the top pane and an empty, styled tab
        /// control in the bottom pane.
        /// </summary>
        private Control CreateSplitLayout()
        {
            // Horizontal orientation stacks Panel1 above Panel2 with a horizontal splitter between
            // them.
            SplitContainer split = new SplitContainer
            {
                Dock = DockStyle.Fill,
                Orientation = Orientation.Horizontal
            };

            // The first argument is the strip's heading and the array lists its ten column
            // headers.
            Panel listStrip = CreateListStrip(this, EncryptedStrings.Lookup(9269), [
                EncryptedStrings.Lookup(3572),
                EncryptedStrings.Lookup(8855),
                EncryptedStrings.Lookup(9270),
                EncryptedStrings.Lookup(9372),
                EncryptedStrings.Lookup(9271),
                EncryptedStrings.Lookup(9339),
                EncryptedStrings.Lookup(8805),
                EncryptedStrings.Lookup(9373),
                EncryptedStrings.Lookup(9276),
                EncryptedStrings.Lookup(9277)
            ]);
            // Single throws InvalidOperationException unless the strip has exactly one ListView
            // among its direct children; nested ListViews are not found by OfType on Controls.
            listStrip.Controls.OfType<ListView>().Single().Name = EncryptedStrings.Lookup(9374);

            split.Panel1.Controls.Add(listStrip);
            // The tab control starts with no pages; it is only named for accessibility and themed
            // here.
            ThemedTabControl tabs = new ThemedTabControl
            {
                Dock = DockStyle.Fill,
                AccessibleName = EncryptedStrings.Lookup(9375)
            };
            StyleTabControl(tabs);
            split.Panel2.Controls.Add(tabs);
            return split;
        }

        /// <summary>
        /// Appends nine tab pages to the given control in array order, each holding a list grid
        /// built from that page's column headers.
        /// </summary>
        private static void AddTabPages(TabControl tabControl)
        {
            (string, string[])[] pages =
            [
                (EncryptedStrings.Lookup(9376), [
                    EncryptedStrings.Lookup(9377),
                    EncryptedStrings.Lookup(9378),
                    EncryptedStrings.Lookup(9379),
                    EncryptedStrings.Lookup(9380)
                ]),
                (EncryptedStrings.Lookup(9381), [
                    EncryptedStrings.Lookup(9382),
                    EncryptedStrings.Lookup(9383),
                    EncryptedStrings.Lookup(9384),
                    EncryptedStrings.Lookup(8895),
                    EncryptedStrings.Lookup(9385),
                    EncryptedStrings.Lookup(9386),
                    EncryptedStrings.Lookup(8806),
                    EncryptedStrings.Lookup(9387),
                    EncryptedStrings.Lookup(8805),
                    EncryptedStrings.Lookup(9099),
                    EncryptedStrings.Lookup(9388)
                ]),
                (EncryptedStrings.Lookup(9389), [
                    EncryptedStrings.Lookup(9390),
                    EncryptedStrings.Lookup(9391),
                    EncryptedStrings.Lookup(4034),
                    EncryptedStrings.Lookup(9099),
                    EncryptedStrings.Lookup(9392),
                    EncryptedStrings.Lookup(9393),
                    EncryptedStrings.Lookup(9394),
                    EncryptedStrings.Lookup(9395)
                ]),
                (EncryptedStrings.Lookup(9396), [
                    EncryptedStrings.Lookup(9397),
                    EncryptedStrings.Lookup(9398),
                    EncryptedStrings.Lookup(9399),
                    EncryptedStrings.Lookup(9392),
                    EncryptedStrings.Lookup(9099),
                    EncryptedStrings.Lookup(9400),
                    EncryptedStrings.Lookup(9401),
                    EncryptedStrings.Lookup(9402)
                ]),
                (EncryptedStrings.Lookup(9403), [
                    EncryptedStrings.Lookup(9404),
                    EncryptedStrings.Lookup(9405),
                    EncryptedStrings.Lookup(9406),
                    EncryptedStrings.Lookup(9407),
                    EncryptedStrings.Lookup(9408),
                    EncryptedStrings.Lookup(9392),
                    EncryptedStrings.Lookup(9409),
                    EncryptedStrings.Lookup(9099),
                    EncryptedStrings.Lookup(9410)
                ]),
                (EncryptedStrings.Lookup(8843), [
                    EncryptedStrings.Lookup(9411),
                    EncryptedStrings.Lookup(9412),
                    EncryptedStrings.Lookup(9131),
                    EncryptedStrings.Lookup(9413),
                    EncryptedStrings.Lookup(9392),
                    EncryptedStrings.Lookup(9414)
                ]),
                (EncryptedStrings.Lookup(9415), [
                    EncryptedStrings.Lookup(9416),
                    EncryptedStrings.Lookup(9382),
                    EncryptedStrings.Lookup(9417),
                    EncryptedStrings.Lookup(9418),
                    EncryptedStrings.Lookup(9419),
                    EncryptedStrings.Lookup(9392),
                    EncryptedStrings.Lookup(9099),
                    EncryptedStrings.Lookup(9395)
                ]),
                (EncryptedStrings.Lookup(9420), [
                    EncryptedStrings.Lookup(9421),
                    EncryptedStrings.Lookup(9422),
                    EncryptedStrings.Lookup(9423),
                    EncryptedStrings.Lookup(9424),
                    EncryptedStrings.Lookup(9425),
                    EncryptedStrings.Lookup(9426),
                    EncryptedStrings.Lookup(9392),
                    EncryptedStrings.Lookup(9099),
                    EncryptedStrings.Lookup(9410)
                ]),
                (EncryptedStrings.Lookup(9427), [
                    EncryptedStrings.Lookup(9428),
                    EncryptedStrings.Lookup(9131),
                    EncryptedStrings.Lookup(9402)
                ])
            ];

            // Pages are added after any pages the control already has, so calling this twice
            // duplicates every tab; column counts per page run 4, 11, 8, 8, 9, 6, 8, 9 and 3.
            foreach ((string title, string[] columns) in pages)
            {
                TabPage page = new TabPage(title);
                // Some column ids recur across pages, so those headers show identical text on
                // several tabs.
                page.Controls.Add(CreateListGrid(columns));
                tabControl.TabPages.Add(page);
            }
        }

        /// <summary>
        /// Returns the overview tab: a two-column, five-row table holding a nav panel, a canvas,
        /// four edit cards in a 2 by 2 block, and a layout panel at the bottom.
        /// </summary>
        private TabPage CreateOverviewTab()
        {
            TabPage page = CreateTabMarker(EncryptedStrings.Lookup(44));
            BufferedTablePanel table = new BufferedTablePanel
            {
                Dock = DockStyle.Fill,
                ColumnCount = 2,
                RowCount = 5,
                AutoScroll = true,
                Padding = new Padding(4)
            };
            // layout is the same object as table, not a copy; the styles below apply to the panel
            // just created.
            BufferedTablePanel layout = table;
            // The two 50% columns split the width evenly, so each of the four edit cards gets half
            // the table.
            layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50f));
            layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50f));
            // Rows 0 to 3 are fixed at 86, 84, 132 and 132 px, totalling 434 px; the last row
            // takes the rest, and AutoScroll brings up a scrollbar once the client area is shorter
            // than the fixed rows need.
            layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 86));
            layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 84));
            layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 132));
            layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 132));
            layout.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));

            Panel navPanel = CreateNavPanel(this, EncryptedStrings.Lookup(9467), EncryptedStrings.Lookup(9468));
            layout.Controls.Add(navPanel, 0, 0);
            // Spanning both columns makes the nav panel cover the full width of row 0; the canvas
            // and layout panel below do the same in rows 1 and 4.
            layout.SetColumnSpan(navPanel, 2);

            Panel canvas = GetCanvas(this);
            layout.Controls.Add(canvas, 0, 1);
            layout.SetColumnSpan(canvas, 2);

            // Rows 2 and 3 each hold two cards, column 0 then column 1; the third argument of each
            // is the card's body text, three of them given as literals rather than looked up.
            layout.Controls.Add(CreateEditPanel(this, EncryptedStrings.Lookup(9469), EncryptedStrings.Lookup(9470), "Current: protected local source. Planned: certificate pinning and endpoint policy."), 0, 2);

            layout.Controls.Add(CreateEditBlock(this, EncryptedStrings.Lookup(9471), EncryptedStrings.Lookup(9472), "Planned: import, encrypt, sign, and deploy private rule packages."), 1, 2);

            layout.Controls.Add(CreateEditSurface(this, EncryptedStrings.Lookup(9473), EncryptedStrings.Lookup(9474), "Planned: endpoint enrollment, policy assignment, and health reporting."), 0, 3);

            layout.Controls.Add(CreateEditFrame(this, EncryptedStrings.Lookup(9475), EncryptedStrings.Lookup(9476), EncryptedStrings.Lookup(9477)), 1, 3);

            Panel layoutPanel = GetLayoutPanel(this);
            layout.Controls.Add(layoutPanel, 0, 4);
            layout.SetColumnSpan(layoutPanel, 2);

            // The table is added last so that it fills the page created by CreateTabMarker.
            page.Controls.Add(layout);
            return page;
        }

        /// <summary>
        /// Returns a card with a bold label and a disabled drop-down list of catalog items, plus a
        /// hidden status line beneath them.
        /// </summary>
        private Panel CreateSelectorPanel()
        {
            BufferedPanel card = new BufferedPanel
            {
                Dock = DockStyle.Fill,
                Margin = new Padding(8),
                Padding = new Padding(16, 10, 16, 10),
                Tag = LayerRole.Card
            };

            TableLayoutPanel table = new TableLayoutPanel();
            table.Dock = DockStyle.Fill;
            table.ColumnCount = 2;
            table.RowCount = 2;
            table.Margin = Padding.Empty;
            table.Padding = Padding.Empty;
            TableLayoutPanel layout = table;

            // The label column is fixed at 132 px and the selector takes the remaining width.
            layout.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 132));
            layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
            layout.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
            // The second row has an absolute height of 0, so the status label placed there gets no
            // space; showing it needs both Visible set to true and a non-zero height for this row.
            layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 0));

            // With UseMnemonic on, an ampersand in the label text is drawn as an underlined access
            // key rather than as a literal character.
            layout.Controls.Add(new Label
            {
                Dock = DockStyle.Fill,
                Text = EncryptedStrings.Lookup(9478),
                UseMnemonic = true,
                Font = new Font(EncryptedStrings.Lookup(20), 10.5f, FontStyle.Bold),
                TextAlign = ContentAlignment.MiddleLeft
            }, 0, 0);

            // DropDownList lets the user pick only from Items, never type; DisplayMember names the
            // item property whose value is shown, and Enabled is false so the list is read-only
            // until enabled elsewhere.
            ComboBox selector = new ComboBox
            {
                Name = EncryptedStrings.Lookup(9479),
                Dock = DockStyle.Fill,
                Enabled = false,
                DropDownStyle = ComboBoxStyle.DropDownList,
                DisplayMember = EncryptedStrings.Lookup(9480),
                MaxDropDownItems = 9,
                IntegralHeight = true,
                Margin = new Padding(0, 4, 0, 4),
                TabIndex = 1,
                AccessibleName = EncryptedStrings.Lookup(9481),
                AccessibleDescription = EncryptedStrings.Lookup(9482)
            };
            // Items are copied into an object array so that AddRange can take any item type.
            selector.Items.AddRange(GetCatalogItems().Cast<object>().ToArray());
            // The first item is selected only when the catalog is non-empty; with no items
            // SelectedIndex stays -1 and the box shows blank.
            if (selector.Items.Count > 0)
            {
                selector.SelectedIndex = 0;
            }

            layout.Controls.Add(selector, 1, 0);
            // Tag carries ToneKind.Muted, and the label starts hidden, with AutoEllipsis trimming
            // long text to the row width.
            Label statusLabel = new Label
            {
                Name = EncryptedStrings.Lookup(9483),
                Dock = DockStyle.Fill,
                Visible = false,
                AutoEllipsis = true,
                TextAlign = ContentAlignment.MiddleLeft,
                AccessibleName = EncryptedStrings.Lookup(9484),
                Tag = ToneKind.Muted
            };
            layout.Controls.Add(statusLabel, 0, 1);
            layout.SetColumnSpan(statusLabel, 2);

            card.Controls.Add(layout);
            return card;
        }

        /// <summary>
        /// Returns a card stacking a bold title, a description and a wrapping row of inputs from
        /// top to bottom.
        /// </summary>
        private Panel CreateDetailPanel()
        {
            BufferedPanel card = new BufferedPanel
            {
                Dock = DockStyle.Fill,
                Margin = new Padding(8),
                Padding = new Padding(16),
                Tag = LayerRole.Card
            };

            Label titleLabel = new Label
            {
                Dock = DockStyle.Top,
                Height = 28,
                Text = EncryptedStrings.Lookup(5233),
                Font = new Font(EncryptedStrings.Lookup(20), 11f, FontStyle.Bold)
            };

            Label descriptionLabel = new Label
            {
                Dock = DockStyle.Top,
                Height = 34,
                Text = EncryptedStrings.Lookup(9485),
                Font = new Font(EncryptedStrings.Lookup(20), 9f)
            };

            // The row is 48 px high and does not scroll; its children flow left to right and wrap
            // when they run past the card width.
            BufferedFlowPanel inputRow = new BufferedFlowPanel
            {
                Dock = DockStyle.Top,
                Height = 48,
                FlowDirection = FlowDirection.LeftToRight,
                WrapContents = true,
                AutoScroll = false
            };

            // The choice list offers three looked-up entries and is fixed at 180 px with a top
            // margin of 7 to line up with the alias field.
            ComboBox choiceList = CreateChoiceList([
                EncryptedStrings.Lookup(8759),
                EncryptedStrings.Lookup(8762),
                EncryptedStrings.Lookup(9486)
            ]);
            choiceList.Name = EncryptedStrings.Lookup(9487);
            choiceList.Width = 180;
            choiceList.Margin = new Padding(0, 7, 8, 0);

            // The alias field is 520 px wide and 30 px high, with the same 7 px top margin as the
            // choice list.
            TextBox aliasField = CreateAliasField(EncryptedStrings.Lookup(9488), 520, true);
            aliasField.Name = EncryptedStrings.Lookup(9489);
            aliasField.Width = 520;
            aliasField.Height = 30;
            aliasField.Margin = new Padding(0, 7, 8, 0);

            inputRow.Controls.Add(choiceList);
            inputRow.Controls.Add(aliasField);
            // The bound and limit values follow the alias field in the flow, each with a width
            // argument of 132.
            inputRow.Controls.Add(CreateBoundValue(this, EncryptedStrings.Lookup(9490), 132));
            inputRow.Controls.Add(CreateLimitValue(this, EncryptedStrings.Lookup(9491), 132));

            // Top-docked controls are laid out in reverse order of adding, so the title added last
            // sits at the very top, then the description, then the input row; reordering these
            // three Adds reorders the stack.
            card.Controls.Add(inputRow);
            card.Controls.Add(descriptionLabel);
            card.Controls.Add(titleLabel);

            return card;
        }

        /// <summary>
        /// Returns a tab page with a 48 px action button row docked to the top and the result grid
        /// for the given columns.
        /// </summary>
        private TabPage CreateTabPage(string title, string[] actions, string[] columns)
        {
            // UseVisualStyleBackColor false lets the page use its BackColor instead of the theme's
            // tab background, and empty padding lets children reach the page edges.
            TabPage page = new TabPage(title)
            {
                Padding = Padding.Empty,
                UseVisualStyleBackColor = false,
                Controls = { CreateResultGrid(columns), CreateButtonRow(actions) }
            };
            // Index 1 is the control from CreateButtonRow, because the collection initialiser
            // added the result grid first. Swapping the initialiser order makes these two lines
            // resize the grid instead.
            page.Controls[1].Dock = DockStyle.Top;
            // Height is set after Dock because a top-docked control keeps its own height while
            // docking stretches only its width.
            page.Controls[1].Height = 48;
            return page;
        }

        /// <summary>
        /// Returns a card with a bold title on top, a disabled list box in the middle and a
        /// two-button action row at the bottom.
        /// </summary>
        private Panel CreateListCard(string title)
        {
            BufferedPanel card = new BufferedPanel
            {
                Dock = DockStyle.Fill,
                Padding = new Padding(14),
                Margin = new Padding(0, 0, 10, 10),
                Tag = LayerRole.Card
            };
            // The Fill list box is added first so that it gets only the space left once the bottom
            // row and top title are docked; IntegralHeight false lets it fill that space exactly
            // instead of snapping to whole rows.
            card.Controls.Add(new ListBox
            {
                Dock = DockStyle.Fill,
                IntegralHeight = false,
                HorizontalScrollbar = true,
                Enabled = false
            });
            BufferedFlowPanel actionRow = CreateButtonRow([
                EncryptedStrings.Lookup(9460),
                EncryptedStrings.Lookup(9500)
            ]);
            // Docked to the bottom at 42 px, so the row stays pinned under the list whatever the
            // card's height.
            actionRow.Dock = DockStyle.Bottom;
            actionRow.Height = 42;
            card.Controls.Add(actionRow);
            // The title is added last and docked to the top at 28 px, so it claims its strip
            // before the list box fills the rest.
            card.Controls.Add(new Label
            {
                Dock = DockStyle.Top,
                Height = 28,
                Text = title,
                Font = new Font(EncryptedStrings.Lookup(20), 10f, FontStyle.Bold)
            });
            return card;
        }
    }
}
