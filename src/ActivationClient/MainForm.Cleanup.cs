/*
 * Holds the form's navigation and styling enumerations, a cleanup helper that detaches event
 * handlers and disposes members, and a resizer that stretches a list view's fourth column. Cleanup
 * runs as a small step loop that picks a routine from the current step value until a routine
 * returns a value other than 0 or 1. The resizer keeps one list view reference and only acts once
 * that view has at least four columns and a positive client width.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using VulnerabilityFeeds;

namespace ActivationClient
{
    public partial class MainForm : Form
    {
        // -------------------------
        // Navigation model
        // -------------------------

        private enum ButtonAction
        {
            Home,
            Guard,
            Scans,
            Lookup,
            MemoryForensics,
            AutomatedUnpacker,
            FinalCisoReport,
            Intelligence,
            ThreatNews,
            CveAlerts,
            DarkWebIntel,
            Reports,
            Quarantine,
            DatabaseManager,
            RansomwareGuard,
            EnterpriseTools,
            SecurityIntegrations,
            Management,
            Update,
            Help
        }

        private enum ButtonPayload
        {
            Home,
            Protection,
            Analyze,
            Intelligence,
            Respond,
            Administration
        }

        private enum IconStyle
        {
            Home,
            Shield,
            Scan,
            Search,
            Intelligence,
            Report,
            Quarantine,
            Help,
            Download,
            Advanced,
            ZeroDay,
            Management,
            Package
        }

        private enum SearchOptions
        {
            Neutral,
            Success,
            Warning,
            Danger
        }

        // -------------------------
        // UI helpers
        // -------------------------

        private sealed partial class CleanupHelper
        {
            private static int UnhookAndDispose(CleanupHelper helper)
            {
                // The button and combo box are null-checked, but httpClient and lookupClient are
                // not, so both must exist before cleanup runs.
                if (helper.form.savePdfButton != null)
                {
                    helper.form.savePdfButton.Click -= helper.form.OnFormLoadAsync;
                }
                if (helper.form.languageBox != null)
                {
                    helper.form.languageBox.SelectedIndexChanged -= helper.form.OnLanguageSelected;
                }
                // LanguagePreference is a static event, so while this handler stays attached it
                // keeps the form reachable after it closes.
                LanguagePreference.CurrentLanguageChanged -= helper.form.OnLanguageChanged;
                helper.form.dialogForm?.Dispose();
                // Clearing the field means a later cleanup pass skips the already disposed dialog.
                helper.form.dialogForm = null;
                helper.form.httpClient.Dispose();
                helper.form.lookupClient.Dispose();
                // Returning -1 ends the loop in Cleanup.
                return -1;
            }

            internal static void Cleanup(CleanupHelper helper)
            {
                int step = 0;
                // Step 0 runs DisposeResources and step 1 runs UnhookAndDispose; any other
                // returned value stops the loop.
                while (step == 0 || step == 1)
                {
                    step = step == 0 ? DisposeResources(helper) : UnhookAndDispose(helper);
                }
            }

            private static int ComputeOffset(CleanupHelper helper, int value, int mask)
            {
                // Adds the helper's key, XORed with a fixed constant, to value, then XORs the sum
                // with mask; the addition wraps on overflow in the default unchecked context.
                return (value + ((int)helper.key ^ 1469113856)) ^ mask;
            }
        }

        /// <summary>
        /// The private constructor means instances come only from Create, which stores the list
        /// view to size.
        /// </summary>
        private sealed class ColumnResizer
        {
            private ListView listView;

            private ColumnResizer()
            {
            }

            internal static ColumnResizer Create(ListView listView)
            {
                return new ColumnResizer { listView = listView };
            }

            internal static void SetListView(ColumnResizer resizer, ListView listView)
            {
                resizer.listView = listView;
            }

            internal static ListView GetListView(ColumnResizer resizer)
            {
                return resizer.listView;
            }

            private static bool CanResize(ColumnResizer resizer)
            {
                // Both conditions are needed: ResizeLastColumn reads columns 0 to 3, and a zero
                // width means the view has no layout yet.
                return resizer.listView.Columns.Count >= 4 && resizer.listView.ClientSize.Width > 0;
            }

            private static void ResizeLastColumn(ColumnResizer resizer)
            {
                int usedWidth = resizer.listView.Columns[0].Width + resizer.listView.Columns[1].Width + resizer.listView.Columns[2].Width;
                // The fourth column takes the width the first three leave, less 2, but never drops
                // below 140; with a 600 wide view and columns of 100, 150 and 120 it becomes 228,
                // while a 400 wide view gives 28, so it becomes 140.
                resizer.listView.Columns[3].Width = Math.Max(140, resizer.listView.ClientSize.Width - usedWidth - 2);
            }

            internal static void Resize(ColumnResizer resizer)
            {
                if (CanResize(resizer))
                {
                    ResizeLastColumn(resizer);
                }
            }
        }
    }
}
