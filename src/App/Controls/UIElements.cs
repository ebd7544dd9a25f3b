/*
 * Two WinForms controls draw their own disabled look from theme colors and leave enabled painting
 * to the base control. A static helper sizes buttons from their measured text, scaled to the
 * control's DPI, and resizes them again when the text or font changes. Two record structs hold
 * color and check-box style values.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using App.Resources;

namespace App.Controls;

internal sealed class ThemedCheckBox : CheckBox
{
    /// <summary>
    /// Hidden from the property grid and kept out of designer-generated code, so it can only be set
    /// from code at runtime.
    /// </summary>
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    internal Color DisabledColor
    {
        get
        {
            return this.disabledColor;
        }
        set
        {
            this.disabledColor = value;
        }
    }

    public override Size GetPreferredSize(Size proposedSize)
    {
        Size result = base.GetPreferredSize(proposedSize);
        // Scales the 13-pixel box to the DPI, with anything under 96 treated as 96: at 120 DPI, 13
        // × 1.25 = 16.25 gives 16, and at 144 DPI, 19.5 rounds to even, giving 20.
        int boxSize = Math.Max(13, (int)Math.Round(13.0 * (double)Math.Max(96, ControlStyler.DeviceDpiOf(this)) / 96.0));
        Size size = TextRenderer.MeasureText(base.Text, base.Font, Size.Empty, TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine);
        // Adds a 5-pixel gap between box and text plus 8 pixels of slack, and never returns less
        // than the base size.
        int width = base.Padding.Horizontal + boxSize + 5 + size.Width + 8;
        int height = base.Padding.Vertical + Math.Max(boxSize, size.Height);
        return new Size(Math.Max(result.Width, width), Math.Max(result.Height, height));
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        if (base.Enabled)
        {
            base.OnPaint(e);
            return;
        }
        // Only the disabled state reaches here; it paints the background and then draws the box
        // and text by hand so the text can use DisabledColor.
        base.OnPaintBackground(e);
        int boxSize = Math.Max(13, (int)Math.Round(13.0 * (double)Math.Max(96, ControlStyler.DeviceDpiOf(this)) / 96.0));
        System.Drawing.Rectangle boxBounds = new System.Drawing.Rectangle(base.Padding.Left, Math.Max(base.Padding.Top, (base.Height - boxSize) / 2), boxSize, boxSize);
        ControlPaint.DrawCheckBox(e.Graphics, boxBounds, ButtonState.Inactive | (base.Checked ? ButtonState.Checked : ButtonState.Normal));
        // Text starts 5 pixels right of the box, matching GetPreferredSize, and its width and
        // height are clamped at 0 on very small controls.
        System.Drawing.Rectangle textBounds = new System.Drawing.Rectangle(boxBounds.Right + 5, base.Padding.Top, Math.Max(0, base.Width - boxBounds.Right - 5 - base.Padding.Right), Math.Max(0, base.Height - base.Padding.Vertical));
        TextRenderer.DrawText(e.Graphics, base.Text, base.Font, textBounds, this.DisabledColor, TextFormatFlags.VerticalCenter | TextFormatFlags.NoPrefix | TextFormatFlags.EndEllipsis);
    }

    /// <summary>
    /// Starts as the default theme's disabled-action foreground until code sets another color.
    /// </summary>
    private Color disabledColor = ThemePresets.DefaultTheme.DisabledAction.Foreground;
}
internal sealed class ThemedButton : Button
{
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    internal StateColors Palette
    {
        get
        {
            return this.palette;
        }
        set
        {
            this.palette = value;
        }
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        if (base.Enabled)
        {
            base.OnPaint(e);
            return;
        }
        // Falls back to the palette background when there is no parent.
        e.Graphics.Clear(base.Parent?.BackColor ?? this.Palette.Background);
        System.Drawing.Rectangle clientRectangle = base.ClientRectangle;
        if (clientRectangle.Width <= 0 || clientRectangle.Height <= 0)
        {
            return;
        }
        // DrawRectangle strokes one pixel past the given width and height, so shrinking by one
        // keeps the right and bottom border lines inside the client area.
        clientRectangle.Width--;
        clientRectangle.Height--;
        using (SolidBrush brush = new SolidBrush(this.Palette.Background))
        using (System.Drawing.Pen pen = new System.Drawing.Pen(this.Palette.Border))
        {
            e.Graphics.FillRectangle(brush, clientRectangle);
            e.Graphics.DrawRectangle(pen, clientRectangle);
            TextRenderer.DrawText(e.Graphics, this.Text, this.Font, clientRectangle, this.Palette.Foreground, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPrefix | TextFormatFlags.EndEllipsis);
        }
    }

    /// <summary>
    /// Only Background, Border and Foreground are read, and only while the button is disabled.
    /// </summary>
    private StateColors palette = ThemePresets.DefaultTheme.DisabledAction;
}
internal static class ButtonLayout
{
    internal static Size MeasureButtonSize(string? text, System.Drawing.Font font, Padding padding, int minWidth, int minHeight, int dpi)
    {
        // Bad arguments throw before any text is measured; minWidth may be zero, but minHeight and
        // dpi must be positive.
        ArgumentNullException.ThrowIfNull(font, EncryptedStrings.Lookup(378));
        ArgumentOutOfRangeException.ThrowIfNegative(minWidth, EncryptedStrings.Lookup(379));
        ArgumentOutOfRangeException.ThrowIfNegativeOrZero(minHeight, EncryptedStrings.Lookup(380));
        ArgumentOutOfRangeException.ThrowIfNegativeOrZero(dpi, EncryptedStrings.Lookup(381));
        float scale = (float)dpi / 96f;
        Size size = TextRenderer.MeasureText(text ?? string.Empty, font, Size.Empty, TextFormatFlags.NoPadding | TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine);
        // Height comes from minHeight alone; width is the larger of the scaled minimum and text +
        // padding + 16 scaled. At 144 DPI, minWidth 75 gives 113, and text 40 + padding 6 + 24
        // gives 70, so 113 wins. The checked sum throws on overflow.
        return new Size(Math.Max((int)Math.Ceiling((float)minWidth * scale), checked(size.Width + padding.Horizontal + (int)Math.Ceiling(16f * scale))), (int)Math.Ceiling((float)minHeight * scale));
    }

    internal static void ApplyAutoSizing(Button button, int minWidth, int minHeight)
    {
        ArgumentNullException.ThrowIfNull(button, EncryptedStrings.Lookup(372));
        // Turning mnemonics off matches the NoPrefix measurement, so an ampersand is drawn and
        // counted as text.
        button.UseMnemonic = false;
        button.AutoEllipsis = false;
        button.TextChanged += delegate
        {
            UpdateSize();
        };
        button.FontChanged += delegate
        {
            UpdateSize();
        };
        // Sizes the button at once, and the handlers above resize it on later text or font
        // changes.
        UpdateSize();

        void UpdateSize()
        {
            Size size = MeasureButtonSize(button.Text, button.Font, button.Padding, minWidth, minHeight, Math.Max(96, ControlStyler.DeviceDpiOf(button)));
            // MinimumSize is set before Size so that an older, larger minimum cannot clamp the new
            // size upward.
            button.MinimumSize = size;
            button.Size = size;
        }
    }
}
internal readonly record struct ControlColorScheme(Color Background, Color Foreground, Color Border, Color FocusRing, Color Underline);
internal readonly record struct CheckBoxStyle(int CornerRadiusLogical, FillStyle SelectionIndicator, bool DrawSoftFocusHalo);
