/*
 * Applies theme colors, fonts, padding and sizing to WinForms buttons, and walks control trees to
 * restyle buttons and pass themes to themed tab controls. ApplyStyle does the first full styling
 * and stores the role in Tag. RefreshStyle later reads that Tag back, so a button never styled
 * through ApplyStyle falls back to the secondary role. Both choose colors through ResolvePalette,
 * which keys on role and enabled state.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using static App.Resources.EncryptedStrings;

namespace App.Controls;

internal static class ButtonStyler
{
    /// <summary>
    /// Styles against ThemePresets.DefaultTheme with the given role and minimum width.
    /// </summary>
    internal static void ApplyDefaultStyle(Button button, ButtonRole role = ButtonRole.Secondary, int minimumWidth = 0)
    {
        ApplyStyle(button, ThemePresets.DefaultTheme, role, minimumWidth);
    }

    internal static void ApplyStyle(Button button, ThemeDefinition theme, ButtonRole role = ButtonRole.Secondary, int minimumWidth = 0)
    {
        ArgumentNullException.ThrowIfNull(button, Lookup(372));
        ArgumentNullException.ThrowIfNull(theme, Lookup(374));

        // Colors follow the button's Enabled value at call time, so a later enable or disable
        // needs RefreshStyle to update them.
        var colors = ResolvePalette(theme, role, button.Enabled);
        button.AutoEllipsis = false;
        button.BackColor = colors.Background;
        button.ForeColor = colors.Foreground;
        button.FlatStyle = FlatStyle.Flat;
        button.FlatAppearance.BorderColor = colors.Border;
        button.FlatAppearance.BorderSize = 1;
        button.FlatAppearance.MouseOverBackColor = colors.Hover;
        button.FlatAppearance.MouseDownBackColor = colors.Pressed;
        // Primary buttons get a bold 10-point font and every other role gets regular, with a new
        // Font created on each call.
        button.Font = new Font(Lookup(20), 10F, role == ButtonRole.Primary ? FontStyle.Bold : FontStyle.Regular);
        button.Padding = new Padding(14, 0, 14, 0);
        button.Tag = role;
        // Auto-sizing runs with a fixed height of 32 and the caller's minimum width before the
        // theme's corner radius is applied.
        ButtonLayout.ApplyAutoSizing(button, minimumWidth, 32);
        ControlStyler.ApplyFlatButtonStyle(button, theme.VisualProfile.ButtonCornerRadiusLogical);
    }

    internal static void RefreshStyle(Button button, ThemeDefinition theme)
    {
        // A missing or non-ButtonRole Tag falls back to Secondary.
        var role = button.Tag is ButtonRole value ? value : ButtonRole.Secondary;
        // When some ancestor matches IsInsideNavigationContainer, the button keeps its size, font
        // and padding and only its colors change.
        if (!IsInsideNavigationContainer(button))
        {
            button.AutoSize = false;
            button.AutoEllipsis = false;
            button.Font = new Font(Lookup(20), 10F, role == ButtonRole.Primary ? FontStyle.Bold : FontStyle.Regular);
            button.Padding = new Padding(14, 0, 14, 0);
            // DPI below 96 is measured as 96, the current MinimumSize width acts as the floor, and
            // 32 is the height.
            var size = ButtonLayout.MeasureButtonSize(button.Text, button.Font, button.Padding, button.MinimumSize.Width, 32, Math.Max(96, ControlStyler.DeviceDpiOf(button)));
            button.MinimumSize = size;
            // Width never shrinks: a 150-wide button measured at 120 stays 150, while height takes
            // the measured value.
            button.Size = new Size(Math.Max(button.Width, size.Width), size.Height);
        }

        var colors = ResolvePalette(theme, role, button.Enabled);
        button.BackColor = colors.Background;
        button.ForeColor = colors.Foreground;
        button.FlatAppearance.BorderColor = colors.Border;
        button.FlatAppearance.MouseOverBackColor = colors.Hover;
        button.FlatAppearance.MouseDownBackColor = colors.Pressed;
        // ThemedButton instances also receive the theme's DisabledAction colors as their Palette.
        if (button is ThemedButton themedButton)
        {
            themedButton.Palette = theme.DisabledAction;
        }
    }

    private static bool IsInsideNavigationContainer(Button button)
    {
        // Checks every ancestor up to the top-level control against three looked-up names, but not
        // the button itself.
        for (var control = button.Parent; control is not null; control = control.Parent)
        {
            var name = control.Name;
            if (name == Lookup(37) || name == Lookup(34) || name == Lookup(18))
            {
                return true;
            }
        }

        return false;
    }

    internal static void AssignPalette(ThemedTabControl tabControl, ThemeDefinition theme)
    {
        ArgumentNullException.ThrowIfNull(tabControl, Lookup(392));
        tabControl.Theme = theme;
    }

    internal static void ApplyStyleRecursive(Control root, ThemeDefinition theme)
    {
        // Breadth-first, so parents are handled before children, and children of buttons and tab
        // controls are still visited.
        var queue = new Queue<Control>();
        queue.Enqueue(root);
        while (queue.Count > 0)
        {
            var control = queue.Dequeue();
            if (control is Button button)
            {
                RefreshStyle(button, theme);
            }
            else if (control is ThemedTabControl tabControl)
            {
                AssignPalette(tabControl, theme);
            }

            foreach (Control child in control.Controls)
            {
                queue.Enqueue(child);
            }
        }
    }

    /// <summary>
    /// Disabled wins over role, so a disabled primary button gets DisabledAction; unknown roles map
    /// to SecondaryAction.
    /// </summary>
    internal static StateColors ResolvePalette(ThemeDefinition theme, ButtonRole role, bool enabled)
    {
        return enabled
            ? role switch
            {
                ButtonRole.Primary => theme.PrimaryAction,
                ButtonRole.Destructive => theme.DestructiveAction,
                _ => theme.SecondaryAction
            }
            : theme.DisabledAction;
    }

    /// <summary>
    /// Disabled is checked first, then selected. Focus only affects the unselected case, swapping
    /// Input for SurfaceRaised and Border for Accent.
    /// </summary>
    internal static ControlColorScheme BuildControlPalette(ThemeDefinition theme, bool isSelected, bool isEnabled, bool isFocused)
    {
        return !isEnabled
            ? new ControlColorScheme(theme.DisabledAction.Background, theme.DisabledAction.Foreground, theme.DisabledAction.Border, theme.FocusRing, theme.DisabledAction.Border)
            : !isSelected
                ? new ControlColorScheme(isFocused ? theme.SurfaceRaised : theme.Input, theme.TextPrimary, isFocused ? theme.Accent : theme.Border, theme.FocusRing, theme.Border)
                : new ControlColorScheme(theme.Selection, theme.TextPrimary, theme.Accent, theme.FocusRing, theme.Accent);
    }

    /// <summary>
    /// Only selected tabs get the profile's selection indicator; radius and halo come from the
    /// profile either way.
    /// </summary>
    internal static CheckBoxStyle BuildTabStyle(ThemeDefinition theme, bool isSelected)
    {
        return new CheckBoxStyle(theme.VisualProfile.TabCornerRadiusLogical, isSelected ? theme.VisualProfile.TabSelectionIndicator : FillStyle.None, theme.VisualProfile.DrawSoftFocusHalo);
    }
}
