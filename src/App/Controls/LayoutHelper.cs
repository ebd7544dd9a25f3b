/*
 * Docks a child into a parent and forces layout passes on tab controls and control trees.
 * AddAndRefreshTab docks the tab control before recalculating its layout.
 */
using System;
using System.Windows.Forms;
using static App.Resources.EncryptedStrings;

namespace App.Controls;

internal static class LayoutHelper
{
    /// <summary>
    /// Applies auto-sizing with a fixed height of 32 and the given minimum width.
    /// </summary>
    internal static void SetCornerRadius(Button button, int minimumWidth)
    {
        ButtonLayout.ApplyAutoSizing(button, minimumWidth, 32);
    }

    internal static void AddDockedChild(Control parent, Control child)
    {
        ArgumentNullException.ThrowIfNull(parent, Lookup(393));
        ArgumentNullException.ThrowIfNull(child, Lookup(394));

        // Suspending layout makes the add and dock cost one layout pass, and the finally block
        // resumes layout even if Add throws.
        parent.SuspendLayout();
        try
        {
            // A child already in this parent is not re-added.
            if (!ReferenceEquals(child.Parent, parent))
            {
                parent.Controls.Add(child);
            }

            child.Dock = DockStyle.Fill;
        }
        finally
        {
            parent.ResumeLayout(performLayout: true);
        }
    }

    internal static void RefreshTabLayout(TabControl tabControl)
    {
        ArgumentNullException.ThrowIfNull(tabControl, Lookup(392));

        // The selected page lays out before the tab control itself, and SelectedTab may be null.
        tabControl.SelectedTab?.PerformLayout();
        tabControl.PerformLayout();
    }

    internal static void AddAndRefreshTab(Control host, TabControl tabControl)
    {
        AddDockedChild(host, tabControl);
        RefreshTabLayout(tabControl);
    }

    internal static void PerformLayoutRecursive(Control root)
    {
        ArgumentNullException.ThrowIfNull(root, Lookup(393));
        if (root.IsDisposed)
        {
            return;
        }

        root.PerformLayout();
        foreach (Control control in root.Controls)
        {
            // Only controls with children get their own recursive pass.
            if (control.HasChildren)
            {
                PerformLayoutRecursive(control);
            }
        }
    }
}
