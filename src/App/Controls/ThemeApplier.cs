/*
 * Walks a control tree breadth-first from the root and recolors each control from a
 * ThemeDefinition. Every control gets a foreground chosen by a ToneKind in its Tag, and its
 * background handling depends on its type, with some types handed to ButtonStyler or
 * ControlStyler. A LayerRole in the Tag selects the background for panels, group boxes, split
 * containers, themed check boxes and tagged input controls. The revision must be positive.
 */
using App.Resources;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
namespace App.Controls {
	internal static class ThemeApplier {
		internal static void ApplyTheme(Control root, ThemeDefinition theme, long revision) {
			ArgumentNullException.ThrowIfNull(root, EncryptedStrings.Lookup(451)); ArgumentNullException.ThrowIfNull(theme, EncryptedStrings.Lookup(374)); ArgumentOutOfRangeException.ThrowIfNegativeOrZero(revision, EncryptedStrings.Lookup(452));
			// A queue gives breadth-first order, so each parent is styled before its children.
			Queue<Control> pending = new Queue<Control>(); pending.Enqueue(root);
			while (pending.Count > 0) {
				Control control = pending.Dequeue();
				control.ForeColor = GetForeColor(control.Tag, theme);
				// Type checks are tried in order and only the first match styles the background;
				// other types keep their back color but still get the fore color.
				if (control is Form) control.BackColor = theme.Window;
				else if (control is ThemedTabControl tabControl) {
					tabControl.Theme = theme;
					tabControl.BackColor = theme.Surface;
				} else if (control is TabPage) control.BackColor = theme.Surface;
				else if (control is Button button) ButtonStyler.RefreshStyle(button, theme);
				else if (control is ThemedCheckBox checkBox) { checkBox.DisabledColor = theme.DisabledAction.Foreground; checkBox.BackColor = GetBackColor(checkBox.Tag, theme); }
				else if (control is DataGridView grid) ControlStyler.ApplyGridTheme(grid, theme);
				else if (control is ListView listView) ControlStyler.ApplyListViewTheme(listView, theme);
				else if (control is TextBoxBase || control is ComboBox || control is ListBox || control is TreeView) { control.BackColor = control.Tag is LayerRole ? GetBackColor(control.Tag, theme) : theme.Input; if (control is TextBoxBase textBox && textBox.ReadOnly) control.TabStop = false; }
				else if (control is SplitContainer split) { ControlStyler.ApplySplitterStyle(split); split.BackColor = GetBackColor(split.Tag, theme); split.Panel1.BackColor = theme.Surface; split.Panel2.BackColor = theme.Surface; }
				else if (control is Panel || control is GroupBox) control.BackColor = GetBackColor(control.Tag, theme);
				// Children are queued after the parent is styled, so the whole tree under root is
				// visited.
				foreach (Control child in control.Controls) pending.Enqueue(child);
			}
		}
		private static System.Drawing.Color GetForeColor(object tag, ThemeDefinition theme) {
			// Tags that are not a ToneKind, including null, and tones without a case fall through
			// to TextPrimary.
			if (tag is ToneKind tone) {
				switch (tone) {
        case ToneKind.Secondary:
          return theme.TextSecondary;
        case ToneKind.Accent:
          return theme.Accent;
        case ToneKind.Success:
          return theme.Success;
        case ToneKind.Warning:
          return theme.Warning;
        case ToneKind.Danger:
          return theme.Danger;
        case ToneKind.Intelligence:
          return theme.Intelligence;
        default:
          break;
				}
			}
			return theme.TextPrimary;
		}
		private static System.Drawing.Color GetBackColor(object tag, ThemeDefinition theme) {
			// Tags that are not a LayerRole, and roles without a case, fall back to theme.Surface.
			if (tag is LayerRole role) {
				switch (role) {
        case LayerRole.SurfaceRaised:
          return theme.SurfaceRaised;
        case LayerRole.Window:
          return theme.Window;
        case LayerRole.CommandRail:
          return theme.CommandRail;
        case LayerRole.Sidebar:
          return theme.Sidebar;
        case LayerRole.Input:
          return theme.Input;
        default:
          break;
				}
			}
			return theme.Surface;
		}
	}
}
