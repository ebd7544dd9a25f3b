/*
 * Paints language entries in a combo box as a small flag followed by the language's names.
 * ConfigureOwnerDrawCombo switches a combo box to fixed-height owner drawing and hooks
 * DrawComboItem. For each LanguageInfo item, DrawComboItem paints a 26 by 16 flag through
 * DrawFlag, outlines it and draws the label beside it. DrawFlag chooses a design by comparing the
 * language code with strings from EncryptedStrings.Lookup. It builds each design from stripe,
 * cross and disc helpers that paint into the same Graphics with short-lived pens and brushes.
 */
using System.Drawing.Drawing2D;
using App.Analysis;
using App.Resources;

namespace App.Flags;

/// <summary>
/// Holds no state: every helper receives the Graphics and bounds it paints into, so one
/// DrawComboItem handler can serve any combo box configured here.
/// </summary>
internal static class FlagPainter
{
    /// <summary>
    /// Call this once per combo box before its items are drawn; the fixed flag offsets in
    /// DrawComboItem are laid out against the 30-pixel item height set here.
    /// </summary>
    public static void ConfigureOwnerDrawCombo(ComboBox comboBox)
    {
        comboBox.DrawMode = DrawMode.OwnerDrawFixed;
        // A 16-pixel flag placed 7 pixels below the item top leaves 7 pixels above and 7 below (7
        // + 16 + 7 = 30), so the flag sits vertically centred.
        comboBox.ItemHeight = 30;
        comboBox.DrawItem += DrawComboItem;
    }

    private static void DrawComboItem(object? sender, DrawItemEventArgs e)
    {
        // A negative index arrives when the control draws with no item to show, such as an empty
        // selection, so nothing is painted in that case.
        if (sender is not ComboBox comboBox || e.Index < 0)
        {
            return;
        }

        // The background is drawn before the type check, so the item area is still cleared or
        // highlighted when the entry is not a LanguageInfo.
        e.DrawBackground();
        if (comboBox.Items[e.Index] is not LanguageInfo language)
        {
            return;
        }

        // The flag is 26 by 16 pixels, inset 8 pixels from the item's left edge and 7 from its
        // top.
        Rectangle flagBounds = new(
            e.Bounds.Left + 8,
            e.Bounds.Top + 7,
            26,
            16);
        DrawFlag(e.Graphics, flagBounds, language.Code);
        using Pen border = new(Color.FromArgb(115, 125, 135));
        // The outline is drawn after the flag so it lies over the stripe edges; a GDI+ rectangle
        // outline reaches Right and Bottom, one pixel past the filled area.
        e.Graphics.DrawRectangle(border, flagBounds);
        // Text starts 10 pixels after the flag and ends 4 pixels before the item's right edge,
        // because flag.Right + 10 + (Right − flag.Right − 14) = Right − 4. Math.Max keeps the
        // width at zero when the item is too narrow for any text.
        Rectangle textBounds = new(
            flagBounds.Right + 10,
            e.Bounds.Top,
            Math.Max(0, e.Bounds.Right - flagBounds.Right - 14),
            e.Bounds.Height);
        // The label is the English name, the string from EncryptedStrings.Lookup(772), then the
        // native name; EndEllipsis shortens it with an ellipsis when it does not fit textBounds.
        TextRenderer.DrawText(
            e.Graphics,
            language.EnglishName + EncryptedStrings.Lookup(772) + language.NativeName,
            e.Font ?? comboBox.Font,
            textBounds,
            e.ForeColor,
            TextFormatFlags.Left | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPadding);
        // Drawn last so the focus cue appears over the text when the item has focus.
        e.DrawFocusRectangle();
    }

    /// <summary>
    /// Starts with a white fill, so a null code or a code that matches no case still shows a plain
    /// white box rather than what was underneath.
    /// </summary>
    private static void DrawFlag(Graphics graphics, Rectangle bounds, string? code)
    {
        // The smoothing mode set here stays on the caller's Graphics, so it also applies to the
        // border DrawComboItem draws after this returns.
        graphics.SmoothingMode = SmoothingMode.AntiAlias;
        using SolidBrush background = new(Color.White);
        graphics.FillRectangle(background, bounds);
        if (code is null)
        {
            return;
        }

        // The Lookup results are not constants, so each case uses a when guard. The guards run top
        // to bottom, and the first equal string wins.
        switch (code)
        {
            case var _ when code == EncryptedStrings.Lookup(773):
                // The wide white diagonals go down first, then the narrower coloured ones over
                // them, and the cross comes last so it covers the point where the diagonals meet.
                FillRectangle(graphics, bounds, Color.FromArgb(1, 33, 105));
                using (Pen diagonalOuter = new(Color.White, 5f))
                using (Pen diagonalInner = new(Color.FromArgb(200, 16, 46), 2.4f))
                {
                    graphics.DrawLine(diagonalOuter, bounds.Left, bounds.Top, bounds.Right, bounds.Bottom);
                    graphics.DrawLine(diagonalOuter, bounds.Right, bounds.Top, bounds.Left, bounds.Bottom);
                    graphics.DrawLine(diagonalInner, bounds.Left, bounds.Top, bounds.Right, bounds.Bottom);
                    graphics.DrawLine(diagonalInner, bounds.Right, bounds.Top, bounds.Left, bounds.Bottom);
                }

                // Both crosses pass through offset (13, 8), the integer centre of a 26 by 16 box.
                DrawCross(
                    graphics,
                    bounds,
                    Color.White,
                    6,
                    Color.FromArgb(200, 16, 46),
                    3);
                break;
            case var _ when code == EncryptedStrings.Lookup(774):
                // Weights 1, 2, 1 over 16 pixels put the boundaries at 16·1/4 = 4 and 16·3/4 = 12,
                // giving stripes 4, 8 and 4 pixels tall.
                DrawThreeHorizontalStripes(
                    graphics,
                    bounds,
                    Color.FromArgb(170, 21, 27),
                    Color.FromArgb(255, 196, 0),
                    Color.FromArgb(170, 21, 27),
                    1,
                    2,
                    1);
                break;
            case var _ when code == EncryptedStrings.Lookup(775):
                DrawThreeHorizontalStripes(
                    graphics,
                    bounds,
                    Color.FromArgb(20, 20, 20),
                    Color.FromArgb(221, 0, 0),
                    Color.FromArgb(255, 206, 0),
                    1,
                    1,
                    1);
                break;
            case var _ when code == EncryptedStrings.Lookup(776):
                // Equal weights over 26 pixels put the boundaries at 26/3 = 8 and 52/3 = 17 with
                // integer division, giving stripes 8, 9 and 9 pixels wide.
                DrawVerticalStripes(
                    graphics,
                    bounds,
                    Color.FromArgb(0, 85, 164),
                    Color.White,
                    Color.FromArgb(239, 65, 53),
                    1,
                    1,
                    1);
                break;
            case var _ when code == EncryptedStrings.Lookup(777):
                FillRectangle(graphics, bounds, Color.White);
                // CenteredSquare(bounds, 9) on a 26 by 16 box places the 9-pixel disc at offset
                // ((26−9)/2, (16−9)/2) = (8, 3).
                FillEllipse(graphics, CenteredSquare(bounds, 9), Color.FromArgb(188, 0, 45));
                break;
            case var _ when code == EncryptedStrings.Lookup(778):
                FillRectangle(graphics, bounds, Color.White);
                Rectangle disc = CenteredSquare(bounds, 9);
                FillEllipse(graphics, disc, Color.FromArgb(205, 46, 58));
                using (SolidBrush lowerHalf = new(Color.FromArgb(0, 71, 160)))
                {
                    // FillPie angles run clockwise from the positive x-axis, so a sweep from 0 to
                    // 180 degrees repaints the lower half of the disc drawn just before it.
                    graphics.FillPie(lowerHalf, disc, 0f, 180f);
                }

                break;
            case var _ when code == EncryptedStrings.Lookup(779):
                // Weights 2, 3, 0 total 5. The first stripe ends at 26·2/5 = 10 and the second
                // reaches the right edge. The third stripe gets zero width, so only two stripes
                // show.
                DrawVerticalStripes(
                    graphics,
                    bounds,
                    Color.FromArgb(4, 106, 56),
                    Color.FromArgb(218, 41, 28),
                    Color.FromArgb(218, 41, 28),
                    2,
                    3,
                    0);
                break;
            case var _ when code == EncryptedStrings.Lookup(780):
                DrawTwoHorizontalStripes(
                    graphics,
                    bounds,
                    Color.White,
                    Color.FromArgb(220, 20, 60),
                    1,
                    1);
                break;
            case var _ when code == EncryptedStrings.Lookup(781):
                FillRectangle(graphics, bounds, Color.FromArgb(0, 108, 53));
                using (Pen underline = new(Color.White, 1.4f))
                {
                    // The line runs from 6 pixels inside the left edge to 5 pixels inside the
                    // right edge, 5 pixels above the bottom.
                    graphics.DrawLine(underline, bounds.Left + 6, bounds.Bottom - 5, bounds.Right - 5, bounds.Bottom - 5);
                }

                break;
            case var _ when code == EncryptedStrings.Lookup(782):
                DrawThreeHorizontalStripes(
                    graphics,
                    bounds,
                    Color.FromArgb(255, 153, 51),
                    Color.White,
                    Color.FromArgb(19, 136, 8),
                    1,
                    1,
                    1);
                // The 4-pixel disc lands at offset (11, 6), inside the middle stripe, which covers
                // rows 5 to 9 (boundaries 16/3 = 5 and 32/3 = 10).
                FillEllipse(graphics, CenteredSquare(bounds, 4), Color.FromArgb(0, 0, 128));
                break;
            case var _ when code == EncryptedStrings.Lookup(453):
                DrawTwoHorizontalStripes(
                    graphics,
                    bounds,
                    Color.FromArgb(206, 17, 38),
                    Color.White,
                    1,
                    1);
                break;
            case var _ when code == EncryptedStrings.Lookup(783):
                DrawVerticalStripes(
                    graphics,
                    bounds,
                    Color.FromArgb(0, 146, 70),
                    Color.White,
                    Color.FromArgb(206, 43, 55),
                    1,
                    1,
                    1);
                break;
            case var _ when code == EncryptedStrings.Lookup(784):
                FillRectangle(graphics, bounds, Color.FromArgb(218, 37, 29));
                FillEllipse(graphics, CenteredSquare(bounds, 5), Color.FromArgb(255, 255, 0));
                break;
            case var _ when code == EncryptedStrings.Lookup(785):
                // Weights 1, 1, 2, 1, 1 total 6 over 16 pixels. The boundaries fall at 2, 5, 10
                // and 13, giving stripe heights 2, 3, 5, 3 and 3.
                DrawFiveHorizontalStripes(
                    graphics,
                    bounds,
                    Color.FromArgb(165, 25, 49),
                    Color.White,
                    Color.FromArgb(45, 42, 74),
                    Color.White,
                    Color.FromArgb(165, 25, 49),
                    1,
                    1,
                    2,
                    1,
                    1);
                break;
            case var _ when code == EncryptedStrings.Lookup(786):
                FillRectangle(graphics, bounds, Color.FromArgb(227, 10, 23));
                // The crescent is a white 10-pixel disc partly covered by a 9-pixel disc in the
                // field colour, shifted 3 right and 1 down, which leaves a white sliver on the
                // left.
                var crescent = new Rectangle(
                    bounds.Left + 6,
                    bounds.Top + 3,
                    10,
                    10);
                FillEllipse(graphics, crescent, Color.White);
                FillEllipse(
                    graphics,
                    new Rectangle(
                        crescent.Left + 3,
                        crescent.Top + 1,
                        9,
                        9),
                    Color.FromArgb(227, 10, 23));
                // This separate 3-pixel white disc sits right of the crescent, at offset (17, 7).
                FillEllipse(
                    graphics,
                    new Rectangle(
                        bounds.Left + 17,
                        bounds.Top + 7,
                        3,
                        3),
                    Color.White);
                break;
            case var _ when code == EncryptedStrings.Lookup(787):
                // Six equal stripes over 16 pixels put the boundaries at 2, 5, 8, 10 and 13, so
                // the heights run 2, 3, 3, 2, 3, 3.
                DrawEqualHorizontalStripes(
                    graphics,
                    bounds,
                    Color.FromArgb(204, 0, 1),
                    Color.White,
                    Color.FromArgb(204, 0, 1),
                    Color.White,
                    Color.FromArgb(204, 0, 1),
                    Color.White);
                // The canton is 13 by 10 (half the width, half the height plus 2) and is painted
                // over the top stripes; its 4-pixel disc is centred at offset (4, 3) within it.
                var canton = new Rectangle(bounds.Left, bounds.Top, bounds.Width / 2, bounds.Height / 2 + 2);
                FillRectangle(graphics, canton, Color.FromArgb(1, 33, 105));
                FillEllipse(graphics, CenteredSquare(canton, 4), Color.FromArgb(255, 204, 0));
                break;
            case var _ when code == EncryptedStrings.Lookup(788):
                DrawThreeHorizontalStripes(
                    graphics,
                    bounds,
                    Color.FromArgb(254, 203, 0),
                    Color.FromArgb(52, 178, 51),
                    Color.FromArgb(234, 40, 57),
                    1,
                    1,
                    1);
                // The 5-pixel disc lands at offset (10, 5), across the middle stripe.
                FillEllipse(graphics, CenteredSquare(bounds, 5), Color.White);
                break;
            case var _ when code == EncryptedStrings.Lookup(789):
                DrawThreeHorizontalStripes(
                    graphics,
                    bounds,
                    Color.FromArgb(174, 28, 40),
                    Color.White,
                    Color.FromArgb(33, 70, 139),
                    1,
                    1,
                    1);
                break;
            case var _ when code == EncryptedStrings.Lookup(790):
                DrawTwoHorizontalStripes(
                    graphics,
                    bounds,
                    Color.FromArgb(0, 87, 183),
                    Color.FromArgb(255, 215, 0),
                    1,
                    1);
                break;
            case var _ when code == EncryptedStrings.Lookup(791):
                DrawThreeHorizontalStripes(
                    graphics,
                    bounds,
                    Color.White,
                    Color.FromArgb(0, 57, 166),
                    Color.FromArgb(213, 43, 30),
                    1,
                    1,
                    1);
                break;
            case var _ when code == EncryptedStrings.Lookup(792):
                FillRectangle(graphics, bounds, Color.FromArgb(222, 41, 16));
                // This disc sits at a fixed offset (4, 3) in the upper left rather than being
                // centred.
                FillEllipse(
                    graphics,
                    new Rectangle(bounds.Left + 4, bounds.Top + 3, 5, 5),
                    Color.FromArgb(255, 222, 0));
                break;
            case var _ when code == EncryptedStrings.Lookup(793):
                FillRectangle(graphics, bounds, Color.FromArgb(254, 0, 0));
                // Half the height plus 1 makes this canton 13 by 9; the 5-pixel disc lands at
                // offset (4, 2) inside it.
                var blueCanton = new Rectangle(bounds.Left, bounds.Top, bounds.Width / 2, bounds.Height / 2 + 1);
                FillRectangle(graphics, blueCanton, Color.FromArgb(0, 0, 149));
                FillEllipse(graphics, CenteredSquare(blueCanton, 5), Color.White);
                break;
        }
    }

    /// <summary>
    /// Both arms run the full width or height through the integer centre. The outer pen draws both
    /// arms before the inner pen, so the inner colour stays on top where the arms cross. Pen width
    /// is centred on each line, so a 6-pixel pen spreads 3 pixels to each side.
    /// </summary>
    private static void DrawCross(
        Graphics graphics,
        Rectangle bounds,
        Color outerColor,
        int outerWidth,
        Color innerColor,
        int innerWidth)
    {
        using Pen outer = new(outerColor, outerWidth);
        using Pen inner = new(innerColor, innerWidth);
        var centerX = bounds.Left + (bounds.Width / 2);
        var centerY = bounds.Top + (bounds.Height / 2);
        graphics.DrawLine(outer, centerX, bounds.Top, centerX, bounds.Bottom);
        graphics.DrawLine(outer, bounds.Left, centerY, bounds.Right, centerY);
        graphics.DrawLine(inner, centerX, bounds.Top, centerX, bounds.Bottom);
        graphics.DrawLine(inner, bounds.Left, centerY, bounds.Right, centerY);
    }

    private static void DrawEqualHorizontalStripes(
        Graphics graphics,
        Rectangle bounds,
        params Color[] colors)
    {
        // Each colour gets weight 1, so the number of arguments sets the number of equal stripes.
        DrawHorizontalStripes(graphics, bounds, colors, Enumerable.Repeat(1, colors.Length).ToArray());
    }

    private static void DrawTwoHorizontalStripes(
        Graphics graphics,
        Rectangle bounds,
        Color first,
        Color second,
        int firstWeight = 1,
        int secondWeight = 1)
    {
        DrawHorizontalStripes(graphics, bounds, new[] { first, second }, new[] { firstWeight, secondWeight });
    }

    private static void DrawThreeHorizontalStripes(
        Graphics graphics,
        Rectangle bounds,
        Color first,
        Color second,
        Color third,
        int firstWeight = 1,
        int secondWeight = 1,
        int thirdWeight = 1)
    {
        DrawHorizontalStripes(
            graphics,
            bounds,
            new[] { first, second, third },
            new[] { firstWeight, secondWeight, thirdWeight });
    }

    private static void DrawFiveHorizontalStripes(
        Graphics graphics,
        Rectangle bounds,
        Color first,
        Color second,
        Color third,
        Color fourth,
        Color fifth,
        int firstWeight,
        int secondWeight,
        int thirdWeight,
        int fourthWeight,
        int fifthWeight)
    {
        DrawHorizontalStripes(
            graphics,
            bounds,
            new[] { first, second, third, fourth, fifth },
            new[] { firstWeight, secondWeight, thirdWeight, fourthWeight, fifthWeight });
    }

    /// <summary>
    /// Stripe i ends at Top + Height × (sum of the first i+1 weights) / total. Multiplying before
    /// the integer division keeps each boundary within a pixel of its exact share. The last stripe
    /// always ends at Bottom, which absorbs the rounding so the stripes fill the bounds. There must
    /// be at least as many weights as colours.
    /// </summary>
    private static void DrawHorizontalStripes(
        Graphics graphics,
        Rectangle bounds,
        IReadOnlyList<Color> colors,
        IReadOnlyList<int> weights)
    {
        // total is the divisor for every boundary, so the weights must not sum to zero.
        var total = weights.Sum();
        var top = bounds.Top;
        for (var i = 0; i < colors.Count; i += 1)
        {
            var nextTop = i == colors.Count - 1
                ? bounds.Bottom
                : bounds.Top + (bounds.Height * weights.Take(i + 1).Sum() / total);
            FillRectangle(
                graphics,
                new Rectangle(bounds.Left, top, bounds.Width, nextTop - top),
                colors[i]);
            // Each stripe starts where the previous one ended, so neighbouring rectangles neither
            // overlap nor leave gaps.
            top = nextTop;
        }
    }

    /// <summary>
    /// Uses the same boundary rule as DrawHorizontalStripes along x, with exactly three colours, so
    /// the last stripe always ends at Right.
    /// </summary>
    private static void DrawVerticalStripes(
        Graphics graphics,
        Rectangle bounds,
        Color first,
        Color second,
        Color third,
        int firstWeight = 1,
        int secondWeight = 1,
        int thirdWeight = 1)
    {
        int[] weights = { firstWeight, secondWeight, thirdWeight };
        Color[] colors = { first, second, third };
        var total = weights.Sum();
        var x = bounds.Left;
        for (var i = 0; i < colors.Length; i += 1)
        {
            var nextX = i == colors.Length - 1
                ? bounds.Right
                : bounds.Left + (bounds.Width * weights.Take(i + 1).Sum() / total);
            FillRectangle(
                graphics,
                new Rectangle(x, bounds.Top, nextX - x, bounds.Height),
                colors[i]);
            x = nextX;
        }
    }

    /// <summary>
    /// Integer halving rounds the offset down, so when the leftover space is odd the extra pixel
    /// falls on the right or bottom side; for example, a 4-pixel square in 13 width sits at offset
    /// 4, leaving 5 on the right.
    /// </summary>
    private static Rectangle CenteredSquare(Rectangle bounds, int size) => new(
        bounds.Left + ((bounds.Width - size) / 2),
        bounds.Top + ((bounds.Height - size) / 2),
        size,
        size);

    /// <summary>
    /// Creates a brush for one fill and disposes it straight away, so callers never hold GDI+ brush
    /// handles.
    /// </summary>
    private static void FillRectangle(Graphics graphics, Rectangle bounds, Color color)
    {
        using SolidBrush brush = new(color);
        graphics.FillRectangle(brush, bounds);
    }

    private static void FillEllipse(Graphics graphics, Rectangle bounds, Color color)
    {
        using SolidBrush brush = new(color);
        // The ellipse is inscribed in bounds, so a square rectangle from CenteredSquare gives a
        // circle of that diameter.
        graphics.FillEllipse(brush, bounds);
    }
}
