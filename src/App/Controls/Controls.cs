/*
 * Styles WinForms controls for a themed interface. ControlStyler makes buttons flat with rounded
 * corners, copies ThemeDefinition colours onto grids and list views, and returns a disposable
 * scope that holds layout until it is disposed. Three panel subclasses switch on double buffering
 * and full redraw on resize. ThemedTabControl paints its own tab strip: assigning a theme sets its
 * colour properties, mouse, focus and selection events record state and invalidate, and OnPaint
 * draws each tab with colours and a selection style built by ButtonStyler. Button corners and tab
 * sizes scale logical pixels by the DPI from DeviceDpiOf, with 96 as the floor.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Threading;
using System.Windows.Forms;
using App.Resources;

namespace App.Controls;
/// <summary>
/// Applies shaping, cursor and theme settings to WinForms controls.
/// </summary>
internal static class ControlStyler
{
    /// <summary>
    /// Makes the button flat and clips it to a rounded rectangle. The region is a fixed pixel
    /// shape, so a SizeChanged handler rebuilds it after every resize. Each call adds one more such
    /// handler.
    /// </summary>
    internal static void ApplyFlatButtonStyle(Button button, int radius = 10)
    {
        ArgumentNullException.ThrowIfNull(button, EncryptedStrings.Lookup(372));
        button.FlatStyle = FlatStyle.Flat;
        button.UseVisualStyleBackColor = false;
        // With mnemonics off, an ampersand in the button text is shown as itself rather than as an
        // access-key underline.
        button.UseMnemonic = false;
        // A negative border size becomes 0; a size of 0 or more is kept as it is.
        button.FlatAppearance.BorderSize = Math.Max(0, button.FlatAppearance.BorderSize);
        // The cursor is chosen from Enabled at this moment; later changes to Enabled do not update
        // it here.
        button.Cursor = button.Enabled ? Cursors.Hand : Cursors.Default;
        ApplyRoundedRegion(button, radius);
        button.SizeChanged += delegate
        {
            ApplyRoundedRegion(button, radius);
        };
    }

    /// <summary>
    /// Meant for a using block: the returned object calls SuspendLayout now and resumes layout when
    /// it is disposed.
    /// </summary>
    internal static IDisposable SuspendLayoutScope(Control control)
    {
        ArgumentNullException.ThrowIfNull(control, EncryptedStrings.Lookup(370));
        return new LayoutSuspender(control);
    }

    internal static void InvalidateControl(Control control, bool enabled)
    {
        ArgumentNullException.ThrowIfNull(control, EncryptedStrings.Lookup(370));
        control.Invalidate();
    }

    /// <summary>
    /// Cells share the grid's Input background, and the selected cells keep the TextPrimary
    /// foreground so only the background marks the selection.
    /// </summary>
    internal static void ApplyGridTheme(DataGridView grid, ThemeDefinition theme)
    {
        ArgumentNullException.ThrowIfNull(grid, EncryptedStrings.Lookup(373));
        ArgumentNullException.ThrowIfNull(theme, EncryptedStrings.Lookup(374));
        grid.BackgroundColor = theme.Input;
        grid.GridColor = theme.Border;
        grid.ForeColor = theme.TextPrimary;
        grid.DefaultCellStyle.BackColor = theme.Input;
        grid.DefaultCellStyle.ForeColor = theme.TextPrimary;
        grid.DefaultCellStyle.SelectionBackColor = theme.Selection;
        grid.DefaultCellStyle.SelectionForeColor = theme.TextPrimary;
        grid.ColumnHeadersDefaultCellStyle.BackColor = theme.SurfaceRaised;
        grid.ColumnHeadersDefaultCellStyle.ForeColor = theme.TextPrimary;
        // With header visual styles on, the system style would replace the header colours set
        // above.
        grid.EnableHeadersVisualStyles = false;
    }

    /// <summary>
    /// A control's DPI from its Graphics: Control.DeviceDpi is missing from Mono's WinForms.
    /// </summary>
    internal static int DeviceDpiOf(Control control)
    {
        using Graphics graphics = control.CreateGraphics();
        // The horizontal DPI is used for both axes, and the cast drops any fractional part.
        return (int)graphics.DpiX;
    }

    /// <summary>
    /// The themed panels carry the colours, so the splitter itself draws no border.
    /// </summary>
    internal static void ApplySplitterStyle(SplitContainer split)
    {
        ArgumentNullException.ThrowIfNull(split);
        split.BorderStyle = BorderStyle.None;
    }

    internal static void ApplyListViewTheme(ListView listView, ThemeDefinition theme)
    {
        ArgumentNullException.ThrowIfNull(listView, EncryptedStrings.Lookup(375));
        ArgumentNullException.ThrowIfNull(theme, EncryptedStrings.Lookup(374));
        listView.BackColor = theme.Input;
        listView.ForeColor = theme.TextPrimary;
    }

    internal static void ApplyTextBoxTheme(TextBox textBox, Color color)
    {
        ArgumentNullException.ThrowIfNull(textBox, EncryptedStrings.Lookup(376));
    }

    internal static void SetPlaceholderText(TextBox textBox, string text, Color color)
    {
        ArgumentNullException.ThrowIfNull(textBox, EncryptedStrings.Lookup(376));
    }

    /// <summary>
    /// Skips disposed or zero-sized controls, because the path below needs a positive area. The
    /// corner diameter is twice the DPI-scaled radius, with at least 1 for the radius, and is
    /// capped at the shorter side, so a short button gets fully round ends. A DPI below 96 is
    /// treated as 96, so corners never shrink below their logical size.
    /// </summary>
    private static void ApplyRoundedRegion(Control control, int radius)
    {
        if (control.IsDisposed || control.Width <= 0 || control.Height <= 0)
        {
            return;
        }
        // Math.Round here rounds halves to even. Example: radius 10 at 120 DPI gives 12.5, which
        // rounds to 12, so the diameter is 24. On a 20-pixel-high button the diameter becomes 20.
        int diameter = Math.Min(Math.Max(1, (int)Math.Round(radius * Math.Max(96, ControlStyler.DeviceDpiOf(control)) / 96d)) * 2, Math.Min(control.Width, control.Height));
        using GraphicsPath path = new GraphicsPath();
        Rectangle bounds = new Rectangle(0, 0, control.Width, control.Height);
        // The four quarter arcs run clockwise from the top-left corner. CloseFigure then joins
        // them with the straight edges.
        path.AddArc(bounds.Left, bounds.Top, diameter, diameter, 180f, 90f);
        path.AddArc(bounds.Right - diameter, bounds.Top, diameter, diameter, 270f, 90f);
        path.AddArc(bounds.Right - diameter, bounds.Bottom - diameter, diameter, diameter, 0f, 90f);
        path.AddArc(bounds.Left, bounds.Bottom - diameter, diameter, diameter, 90f, 90f);
        path.CloseFigure();
        // The old region is disposed only after the new one is assigned, so the control never
        // holds a disposed region.
        Region previousRegion = control.Region;
        control.Region = new Region(path);
        previousRegion?.Dispose();
    }

    /// <summary>
    /// Pairs one SuspendLayout with at most one ResumeLayout.
    /// </summary>
    private sealed class LayoutSuspender : IDisposable
    {
        private Control target;

        internal LayoutSuspender(Control target)
        {
            this.target = target;
            target.SuspendLayout();
        }

        public void Dispose()
        {
            // Swapping the target for null means a second Dispose finds nothing, and layout is
            // resumed only once.
            Control control = Interlocked.Exchange(ref target, null);
            if (control != null)
            {
                if (control.IsDisposed)
                {
                    return;
                }
                // Passing true carries out the layout that was held back, and Invalidate(true)
                // also repaints child controls.
                control.ResumeLayout(true);
                control.Invalidate(true);
            }
        }
    }
}
/// <summary>
/// Provides a theme-controlled panel for operational surface sections.
/// </summary>
internal sealed class BufferedPanel : Panel
{
    /// <summary>
    /// Double buffering paints off-screen to avoid flicker. ResizeRedraw repaints the whole surface
    /// on resize, not only the newly exposed strip.
    /// </summary>
    internal BufferedPanel()
    {
        DoubleBuffered = true;
        base.ResizeRedraw = true;
    }
}

/// <summary>
/// Provides theme-controlled flow layout for chip and command-band surfaces.
/// </summary>
internal sealed class BufferedFlowPanel : FlowLayoutPanel
{
    /// <summary>
    /// Same buffering and redraw settings as BufferedPanel, applied to a flow layout.
    /// </summary>
    internal BufferedFlowPanel()
    {
        DoubleBuffered = true;
        base.ResizeRedraw = true;
    }
}

/// <summary>
/// Provides theme-controlled table layout for stable operational grid surfaces.
/// </summary>
internal sealed class BufferedTablePanel : TableLayoutPanel
{
    /// <summary>
    /// Same buffering and redraw settings as BufferedPanel, applied to a table layout.
    /// </summary>
    internal BufferedTablePanel()
    {
        DoubleBuffered = true;
        base.ResizeRedraw = true;
    }
}
/// <summary>
/// Provides a themed tab strip while preserving standard TabPage selection and keyboard navigation.
/// </summary>
internal sealed class ThemedTabControl : TabControl
{
    /// <summary>
    /// Assigning a theme equal to the current one returns early. Otherwise the four colour
    /// properties and ForeColor are copied from it and the control repaints. Note that the
    /// background comes from Input here, while the constructor uses the default theme's Sidebar.
    /// </summary>
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    internal ThemeDefinition Theme
    {
        get
        {
            return theme;
        }
        set
        {
            ArgumentNullException.ThrowIfNull(value, EncryptedStrings.Lookup(377));
            if (theme == value)
            {
                return;
            }
            theme = value;
            BackgroundColor = value.Input;
            SelectionColor = value.Selection;
            AccentColor = value.Accent;
            BorderColor = value.Border;
            ForeColor = value.TextPrimary;
            Invalidate();
        }
    }

    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public int TabWidth
    {
        get
        {
            return tabWidth;
        }
        set
        {
            tabWidth = Math.Max(0, value);
            UpdateTabSizing();
        }
    }

    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public int TabHeight
    {
        get
        {
            return tabHeight;
        }
        set
        {
            tabHeight = Math.Max(24, value);
            UpdateTabSizing();
        }
    }

    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public Color BackgroundColor
    {
        get
        {
            return backgroundColor;
        }
        set
        {
            backgroundColor = value;
        }
    }

    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public Color SelectionColor
    {
        get
        {
            return selectionColor;
        }
        set
        {
            selectionColor = value;
        }
    }

    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public Color AccentColor
    {
        get
        {
            return accentColor;
        }
        set
        {
            accentColor = value;
        }
    }

    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public Color BorderColor
    {
        get
        {
            return borderColor;
        }
        set
        {
            borderColor = value;
        }
    }

    private int tabWidth;

    private int tabHeight;

    /// <summary>
    /// Index of the tab under the mouse, or -1 when the pointer is over no tab.
    /// </summary>
    private int hoverIndex;

    private ThemeDefinition theme;

    private Color backgroundColor;

    private Color selectionColor;

    private Color accentColor;

    private Color borderColor;

    /// <summary>
    /// The style flags hand all painting to OnPaint, skip the separate background erase and buffer
    /// the drawing.
    /// </summary>
    public ThemedTabControl()
    {
        tabHeight = 34;
        hoverIndex = -1;
        // The field is set directly rather than through Theme, so the colour fields are filled one
        // by one below.
        theme = ThemePresets.DefaultTheme;
        backgroundColor = ThemePresets.DefaultTheme.Sidebar;
        selectionColor = ThemePresets.DefaultTheme.Selection;
        accentColor = ThemePresets.DefaultTheme.Accent;
        borderColor = ThemePresets.DefaultTheme.Border;
        SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
        base.DrawMode = TabDrawMode.Normal;
        base.SizeMode = TabSizeMode.Normal;
        base.Appearance = TabAppearance.Normal;
        // This unscaled padding lasts only until UpdateTabSizing replaces it with DPI-scaled
        // values.
        base.Padding = new Point(20, 6);
        UpdateStyles();
    }

    protected override void OnSelectedIndexChanged(EventArgs e)
    {
        base.OnSelectedIndexChanged(e);
        Invalidate();
    }

    /// <summary>
    /// Takes the first tab whose rectangle holds the pointer. The control repaints only when the
    /// hovered index changes, so moving within one tab causes no redraw.
    /// </summary>
    protected override void OnMouseMove(MouseEventArgs e)
    {
        base.OnMouseMove(e);
        int hoveredTab = -1;
        for (int index = 0; index < TabPages.Count; index++)
        {
            if (GetTabRect(index).Contains(e.Location))
            {
                hoveredTab = index;
                break;
            }
        }
        if (hoverIndex != hoveredTab)
        {
            hoverIndex = hoveredTab;
            Invalidate();
        }
    }

    protected override void OnMouseLeave(EventArgs e)
    {
        base.OnMouseLeave(e);
        if (hoverIndex == -1)
        {
            return;
        }
        hoverIndex = -1;
        Invalidate();
    }

    /// <summary>
    /// Focus changes repaint because the focus rectangle is drawn only while the control is
    /// focused.
    /// </summary>
    protected override void OnGotFocus(EventArgs e)
    {
        base.OnGotFocus(e);
        Invalidate();
    }

    protected override void OnLostFocus(EventArgs e)
    {
        base.OnLostFocus(e);
        Invalidate();
    }

    /// <summary>
    /// The DPI is only reliable once a handle exists, so sizing is recomputed here.
    /// </summary>
    protected override void OnHandleCreated(EventArgs e)
    {
        base.OnHandleCreated(e);
        UpdateTabSizing();
    }

    protected override void OnDpiChangedAfterParent(EventArgs e)
    {
        base.OnDpiChangedAfterParent(e);
        UpdateTabSizing();
    }

    /// <summary>
    /// Sizing is updated before the base layout so the page area is placed using the current
    /// ItemSize.
    /// </summary>
    protected override void OnLayout(LayoutEventArgs levent)
    {
        UpdateTabSizing();
        base.OnLayout(levent);
    }

    /// <summary>
    /// The display area is filled and outlined one pixel inside its width and height, so the right
    /// and bottom edges fall inside it. Tabs are drawn on top afterwards.
    /// </summary>
    protected override void OnPaint(PaintEventArgs e)
    {
        e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
        e.Graphics.Clear(BackgroundColor);
        Rectangle displayBounds = DisplayRectangle;
        using (SolidBrush backgroundBrush = new SolidBrush(BackgroundColor))
        {
            using (Pen borderPen = new Pen(BorderColor))
            {
                e.Graphics.FillRectangle(backgroundBrush, displayBounds);
                if (displayBounds.Width > 1 && displayBounds.Height > 1)
                {
                    e.Graphics.DrawRectangle(borderPen, displayBounds.Left, displayBounds.Top, displayBounds.Width - 1, displayBounds.Height - 1);
                }
            }
        }
        for (int index = 0; index < base.TabPages.Count; index++)
        {
            DrawTab(e.Graphics, index);
        }
    }
    /// <summary>
    /// Draws one tab using state and decoration policy supplied by the active theme.
    /// </summary>
    private void DrawTab(Graphics graphics, int index)
    {
        // Shrinking by 3 on each side leaves a gap between tabs. A tab with 2 pixels or less left
        // is not drawn.
        Rectangle tabBounds = base.GetTabRect(index);
        tabBounds.Inflate(-3, -3);
        if (tabBounds.Width <= 2 || tabBounds.Height <= 2)
        {
            return;
        }
        bool selected = index == base.SelectedIndex;
        ControlColorScheme colors = ButtonStyler.BuildControlPalette(Theme, selected, base.TabPages[index].Enabled, index == hoverIndex);
        CheckBoxStyle style = ButtonStyler.BuildTabStyle(Theme, selected);
        using (GraphicsPath tabPath = CreateRoundedPath(tabBounds, ScaleLogical(style.CornerRadiusLogical)))
        {
            using (SolidBrush fillBrush = new SolidBrush(colors.Background))
            {
                using (Pen outlinePen = new Pen(colors.Border))
                {
                    graphics.FillPath(fillBrush, tabPath);
                    graphics.DrawPath(outlinePen, tabPath);
                    if (selected)
                    {
                        // Underline draws a 2-logical-pixel line, inset 8 logical pixels from each
                        // side and 3 pixels above the bottom. Outline and Filled redraw the tab
                        // outline in the Underline or FocusRing colour. Any other value adds
                        // nothing.
                        switch (style.SelectionIndicator)
                        {
                            case FillStyle.Underline:
                                {
                                    using (Pen underlinePen = new Pen(colors.Underline, ScaleLogical(2)))
                                    {
                                        graphics.DrawLine(underlinePen, tabBounds.Left + ScaleLogical(8), tabBounds.Bottom - 3, tabBounds.Right - ScaleLogical(8), tabBounds.Bottom - 3);
                                    }
                                    break;
                                }
                            case FillStyle.Outline:
                                {
                                    using (Pen outlineIndicatorPen = new Pen(colors.Underline, ScaleLogical(2)))
                                    {
                                        graphics.DrawPath(outlineIndicatorPen, tabPath);
                                    }
                                    break;
                                }
                            case FillStyle.Filled:
                                {
                                    using (Pen filledIndicatorPen = new Pen(colors.FocusRing, ScaleLogical(2)))
                                    {
                                        graphics.DrawPath(filledIndicatorPen, tabPath);
                                    }
                                    break;
                                }
                        }
                        // The focus rectangle is drawn only on the selected tab and only when
                        // keyboard cues are shown. A soft halo uses the ring colour at alpha 170.
                        if (Focused && ShowFocusCues)
                        {
                            Rectangle focusBounds = tabBounds;
                            focusBounds.Inflate(-1, -1);
                            using (Pen focusPen = new Pen(style.DrawSoftFocusHalo ? Color.FromArgb(170, colors.FocusRing) : colors.FocusRing, ScaleLogical(2)))
                            {
                                graphics.DrawRectangle(focusPen, focusBounds);
                            }
                        }
                    }
                    // The text is inset 10 pixels horizontally and 2 vertically. NoPrefix shows
                    // ampersands as themselves.
                    Rectangle textBounds = Rectangle.Inflate(tabBounds, -10, -2);
                    TextRenderer.DrawText(graphics, base.TabPages[index].Text, Font, textBounds, colors.Foreground, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine | TextFormatFlags.NoPrefix);
                }
            }
        }
    }

    /// <summary>
    /// Builds the same corner shape as ApplyRoundedRegion, but the radius arrives already scaled.
    /// The caller owns the returned path and must dispose it.
    /// </summary>
    private static GraphicsPath CreateRoundedPath(Rectangle bounds, int radius)
    {
        int diameter = Math.Min(radius * 2, Math.Min(bounds.Width, bounds.Height));
        GraphicsPath path = new GraphicsPath();
        path.AddArc(bounds.Left, bounds.Top, diameter, diameter, 180f, 90f);
        path.AddArc(bounds.Right - diameter, bounds.Top, diameter, diameter, 270f, 90f);
        path.AddArc(bounds.Right - diameter, bounds.Bottom - diameter, diameter, diameter, 0f, 90f);
        path.AddArc(bounds.Left, bounds.Bottom - diameter, diameter, diameter, 90f, 90f);
        path.CloseFigure();
        return path;
    }

    /// <summary>
    /// A TabWidth of 0 or less means natural width. Example at 120 DPI: the padding becomes 25 by 8
    /// (7.5 rounded away from zero) and the height 48 (from 47.5), with width 0 left to the text.
    /// TabWidth 100 and TabHeight 34 at 144 DPI give fixed 150 by 51 tabs. ItemSize is assigned
    /// only when it differs, so repeated layout passes do not reassign the same value.
    /// </summary>
    private void UpdateTabSizing()
    {
        if (tabWidth <= 0)
        {
            SizeMode = TabSizeMode.Normal;
            Padding = new Point(ScaleLogical(20), ScaleLogical(6));
            Size naturalSize = new Size(0, ScaleLogical(38));
            if (ItemSize != naturalSize)
            {
                ItemSize = naturalSize;
            }
            return;
        }
        Size fixedSize = new Size(ScaleLogical(tabWidth), ScaleLogical(tabHeight));
        SizeMode = TabSizeMode.Fixed;
        if (ItemSize != fixedSize)
        {
            ItemSize = fixedSize;
        }
    }

    /// <summary>
    /// Scales by DPI over 96, with 96 as the floor, rounds halves away from zero and never returns
    /// less than 1. Each call creates a Graphics object through DeviceDpiOf.
    /// </summary>
    private int ScaleLogical(int value)
    {
        return Math.Max(1, (int)Math.Round(value * Math.Max(96, ControlStyler.DeviceDpiOf(this)) / 96d, MidpointRounding.AwayFromZero));
    }
}
