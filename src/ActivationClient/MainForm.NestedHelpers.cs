/*
 * Runs a file-submission flow on the main form and holds several small nested helpers, each bound
 * to the form. SubmitFileForAnalysis lets the user pick one file and confirm it, then uploads it
 * through lookupClient. If the provider reports the default status, it computes the file's SHA-256
 * hash and shows the hash, the file details and the formatted response JSON in two web views. Each
 * helper class is made by a static Create, exposes static getters and setters, and acts through a
 * static Run that first checks a precondition on the form. The helpers share form state with the
 * upload flow, notably cancelSource and isShuttingDown, which CleanupHelper sets so that a
 * cancelled upload ends quietly during shutdown.
 */
using System;
using System.Drawing;
using System.Drawing.Text;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text.Json;
using System.Windows.Forms;
using Microsoft.Web.WebView2.Core;
using Microsoft.Win32;
using App.Controls;
using App.Resources;

namespace ActivationClient;

public partial class MainForm : Form
{
    /// <summary>
    /// Async void handler: only the four listed exception types, and cancellation while shutting
    /// down, are handled here; any other exception leaves the method unhandled.
    /// </summary>
    private async void SubmitFileForAnalysis()
    {
        using OpenFileDialog ofd = new OpenFileDialog
        {
            Title = EncryptedStrings.Lookup(10165),
            Filter = EncryptedStrings.Lookup(8790),
            CheckFileExists = true,
            Multiselect = false
        };
        // Dismissing the picker ends the flow before any control is touched.
        if (ofd.ShowDialog(this) != DialogResult.OK)
        {
            return;
        }

        FileInfo fileInfo = new FileInfo(ofd.FileName);
        // The confirmation shows the full path and the byte size, formatted with a looked-up
        // format string; any answer other than OK aborts before the UI changes.
        if (MessageBox.Show(this, $"{EncryptedStrings.Lookup(10166)}{fileInfo.FullName}\r\nSize: {fileInfo.Length.ToString(EncryptedStrings.Lookup(802))}{EncryptedStrings.Lookup(10167)}", EncryptedStrings.Lookup(10168), MessageBoxButtons.OKCancel, MessageBoxIcon.Question) != DialogResult.OK)
        {
            return;
        }

        // Disabled for the whole upload; the outer finally re-enables it on every exit path,
        // provided the form's handle is still usable.
        CancelButton.Enabled = false;
        detailLabel.Text = EncryptedStrings.Lookup(10169);
        try
        {
            // Uses the form-wide cancelSource token, so CleanupHelper's Cancel during shutdown
            // ends the upload with an OperationCanceledException that the filtered catch swallows.
            ProviderResponse result = await lookupClient.UploadFileAsync(fileInfo.FullName, cancelSource.Token);
            // The form may have closed during the await; returning here avoids touching controls,
            // and the finally re-checks the handle the same way.
            if (!IsHandleReady())
            {
                return;
            }

            detailLabel.Text = result.Summary;
            // Any non-default status leaves only the summary text; hashing and the web views
            // update only on the default status.
            if (result.OperationStatus != default)
            {
                return;
            }

            // The hash comes from a fresh read of the file on disk, separate from the upload call.
            FileStream? stream = File.OpenRead(fileInfo.FullName);
            try
            {
                // A SHA-256 digest is 32 bytes, so ToHexString yields 64 uppercase hex characters.
                string text = Convert.ToHexString(await SHA256.HashDataAsync(stream, cancelSource.Token));
                // Resets the option to index 0 and puts the hash into the name box.
                OptionComboBox.SelectedIndex = 0;
                NameTextBox.Text = text;
                string text2 = $"{EncryptedStrings.Lookup(10170)}{fileInfo.Name}\nSize: {fileInfo.Length.ToString(EncryptedStrings.Lookup(802))}{EncryptedStrings.Lookup(10171)}{text}{EncryptedStrings.Lookup(10172)}";
                // The text is HTML-encoded before it is spliced into the card markup, so
                // characters such as < in a file name show up as literal text; the plain text is
                // also passed to NavigateWebViewAsync.
                await NavigateWebViewAsync(detailView, detailTitle, BuildCardHtml(EncryptedStrings.Lookup(8926), EncryptedStrings.Lookup(10173), EncryptedStrings.Lookup(10174) + System.Net.WebUtility.HtmlEncode(text2) + EncryptedStrings.Lookup(8929)), text2);
                string text3 = FormatJson(result.RawJson);
                await NavigateWebViewAsync(detailsWebView, detailsNotice, BuildCardHtml(EncryptedStrings.Lookup(10175), EncryptedStrings.Lookup(10176), EncryptedStrings.Lookup(10177) + System.Net.WebUtility.HtmlEncode(text3) + EncryptedStrings.Lookup(8929)), text3);
                // The null-conditional calls skip these controls when they were never created.
                historyList?.Items.Clear();
                detailsBox?.Clear();
                return;
            }
            finally
            {
                if (stream != null)
                {
                    // Disposing in finally releases the file handle even if hashing is cancelled
                    // or a navigation throws.
                    await stream.DisposeAsync();
                }
            }
        }
        catch (OperationCanceledException) when (isShuttingDown)
        {
        }
        catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is InvalidDataException || ex is InvalidOperationException)
        {
            // Only I/O, access, invalid-data and invalid-operation errors reach here; their
            // message is shown after a looked-up prefix.
            if (IsHandleReady())
            {
                detailLabel.Text = EncryptedStrings.Lookup(10178) + ex.Message;
            }
        }
        finally
        {
            if (IsHandleReady())
            {
                CancelButton.Enabled = true;
            }
        }
    }

    /// <summary>
    /// Sets the window's big and small icons from appIcon by sending WM_SETICON directly to the
    /// form's window.
    /// </summary>
    private sealed class NativeMessageSender
    {
        /// <summary>
        /// Win32 message number; its wParam selects ICON_SMALL (0) or ICON_BIG (1) and its lParam
        /// carries the icon handle.
        /// </summary>
        private const int WM_SETICON = 0x0080;
        private const int ICON_SMALL = 0;
        private const int ICON_BIG = 1;

        private MainForm form;

        private NativeMessageSender()
        {
        }

        internal static NativeMessageSender Create(MainForm form)
        {
            return new NativeMessageSender { form = form };
        }

        internal static void SetForm(NativeMessageSender messageSender, MainForm form)
        {
            messageSender.form = form;
        }

        internal static MainForm GetForm(NativeMessageSender messageSender)
        {
            return messageSender.form;
        }

        private static bool CheckHandle(NativeMessageSender messageSender)
        {
            // Order matters: reading form.Handle before the handle exists would force WinForms to
            // create it, so IsHandleCreated is checked first, and appIcon must be set before its
            // Handle is read.
            return !messageSender.form.IsDisposed && messageSender.form.IsHandleCreated && messageSender.form.appIcon != null;
        }

        private static void SendMessages(NativeMessageSender messageSender)
        {
            // The big icon is used by Alt+Tab and the taskbar, and the small one by the title bar,
            // so both are sent.
            SendMessage(messageSender.form.Handle, WM_SETICON, (IntPtr)ICON_BIG, messageSender.form.appIcon.Handle);
            SendMessage(messageSender.form.Handle, WM_SETICON, (IntPtr)ICON_SMALL, messageSender.form.appIcon.Handle);
        }

        internal static void Run(NativeMessageSender messageSender)
        {
            if (CheckHandle(messageSender))
            {
                SendMessages(messageSender);
            }
        }
    }

    /// <summary>
    /// Holds the settings for one command-rail button; Run wires a fresh ClickState and adds the
    /// button only if the form's layout exists.
    /// </summary>
    private sealed class ButtonBuilder
    {
        private ButtonAction kind;
        private string label;
        private IconStyle iconStyle;
        private ClickState clickState;
        private ButtonPayload payload;
        private MainForm owner;

        private ButtonBuilder()
        {
        }

        internal static ButtonBuilder Create(MainForm owner, string label, ButtonPayload payload, ButtonAction kind, IconStyle iconStyle)
        {
            return new ButtonBuilder
            {
                owner = owner,
                label = label,
                payload = payload,
                kind = kind,
                iconStyle = iconStyle
            };
        }

        internal static void SetKind(ButtonBuilder builder, ButtonAction kind)
        {
            builder.kind = kind;
        }

        internal static ButtonAction GetKind(ButtonBuilder builder)
        {
            return builder.kind;
        }

        internal static void SetLabel(ButtonBuilder builder, string label)
        {
            builder.label = label;
        }

        internal static string GetLabel(ButtonBuilder builder)
        {
            return builder.label;
        }

        internal static void SetIconStyle(ButtonBuilder builder, IconStyle iconStyle)
        {
            builder.iconStyle = iconStyle;
        }

        internal static IconStyle GetIconStyle(ButtonBuilder builder)
        {
            return builder.iconStyle;
        }

        internal static void SetClickState(ButtonBuilder builder, ClickState clickState)
        {
            builder.clickState = clickState;
        }

        internal static ClickState GetClickState(ButtonBuilder builder)
        {
            return builder.clickState;
        }

        internal static void SetPayload(ButtonBuilder builder, ButtonPayload payload)
        {
            builder.payload = payload;
        }

        internal static ButtonPayload GetPayload(ButtonBuilder builder)
        {
            return builder.payload;
        }

        internal static void SetOwner(ButtonBuilder builder, MainForm owner)
        {
            builder.owner = owner;
        }

        internal static MainForm GetOwner(ButtonBuilder builder)
        {
            return builder.owner;
        }

        /// <summary>
        /// Always replaces clickState, so a value set through SetClickState before Run is
        /// discarded; the new state is built even when the layout check then fails.
        /// </summary>
        private static bool PrepareClickState(ButtonBuilder builder)
        {
            builder.clickState = new ClickState();
            builder.clickState.Owner = builder.owner;
            builder.clickState.Target = builder.kind;
            return builder.owner.layout != null;
        }

        private static void BuildButton(ButtonBuilder builder)
        {
            MainForm owner = builder.owner;
            // The button shows only a 30-pixel icon and no text, so the label reaches users
            // through AccessibleName and the tooltip.
            Button button = new Button
            {
                AccessibleName = builder.label,
                BackColor = owner.Palette.CommandRail,
                FlatStyle = FlatStyle.Flat,
                ForeColor = owner.Palette.TextPrimary,
                Image = CreateIcon(30, owner.Palette.TextSecondary, builder.iconStyle),
                ImageAlign = ContentAlignment.MiddleCenter,
                Margin = new Padding(0, 0, 0, 8),
                Padding = Padding.Empty,
                Size = new Size(IntMath.InnerExtent(88, 10), 54),
                TabStop = true,
                Text = string.Empty,
                UseVisualStyleBackColor = false
            };
            button.FlatAppearance.BorderSize = 0;
            button.FlatAppearance.MouseOverBackColor = owner.Palette.SurfaceRaised;
            button.FlatAppearance.MouseDownBackColor = owner.Palette.Selection;
            // Clicks go to the ClickState made in PrepareClickState, which targets this builder's
            // kind and owner.
            button.Click += builder.clickState.OnEvent;
            ControlStyler.ApplyFlatButtonStyle(button, 10);
            // The button is recorded in footerButtons, linked to its payload in buttonGroups, and
            // only then placed on the command rail.
            owner.footerButtons.Add(button);
            owner.buttonGroups.Add(button, builder.payload);
            owner.layout.CommandRail.Controls.Add(button);
            owner.toolTip.SetToolTip(button, builder.label);
        }

        internal static void Run(ButtonBuilder builder)
        {
            if (PrepareClickState(builder))
            {
                BuildButton(builder);
            }
        }
    }

    /// <summary>
    /// Toggles the owner between maximized and normal, then lets the form refresh its window-toggle
    /// display.
    /// </summary>
    private sealed class WindowStateToggler
    {
        private MainForm owner;

        private WindowStateToggler()
        {
        }

        internal static WindowStateToggler Create(MainForm owner)
        {
            return new WindowStateToggler { owner = owner };
        }

        internal static void SetOwner(WindowStateToggler toggler, MainForm owner)
        {
            toggler.owner = owner;
        }

        internal static MainForm GetOwner(WindowStateToggler toggler)
        {
            return toggler.owner;
        }

        private static void ToggleMaximize(WindowStateToggler toggler)
        {
            if (toggler.owner.WindowState == FormWindowState.Maximized)
            {
                toggler.owner.WindowState = FormWindowState.Normal;
                return;
            }

            // Recomputed on each maximize from the monitor the form is on, so the window fills
            // that screen's working area without covering the taskbar. The bounds are taken
            // relative to that monitor's origin, which the system adds itself.
            Screen screen = Screen.FromControl(toggler.owner);
            Rectangle workingArea = screen.WorkingArea;
            // Example: a monitor at Bounds (1920,0,2560,1440) with a 48-pixel bottom taskbar has
            // WorkingArea (1920,0,2560,1392), giving MaximizedBounds (0,0,2560,1392).
            toggler.owner.MaximizedBounds = new Rectangle(workingArea.Location - (Size)screen.Bounds.Location, workingArea.Size);
            toggler.owner.WindowState = FormWindowState.Maximized;
        }

        private static void RefreshLayout(WindowStateToggler toggler)
        {
            toggler.owner.UpdateWindowToggle();
        }

        internal static void Run(WindowStateToggler toggler)
        {
            // UpdateWindowToggle runs after both directions of the toggle, so its display follows
            // the new state.
            ToggleMaximize(toggler);
            RefreshLayout(toggler);
        }
    }

    /// <summary>
    /// Enables or disables the form's action buttons from the selected category tab and the
    /// selected entry.
    /// </summary>
    private sealed class ControlStateUpdater
    {
        private MainForm form;

        private ControlStateUpdater()
        {
        }

        internal static ControlStateUpdater Create(MainForm form)
        {
            return new ControlStateUpdater { form = form };
        }

        internal static void SetOwner(ControlStateUpdater updater, MainForm form)
        {
            updater.form = form;
        }

        internal static MainForm GetOwner(ControlStateUpdater updater)
        {
            return updater.form;
        }

        private static bool CanUpdate(ControlStateUpdater updater)
        {
            // Skips the update while categoryTabs has not been created yet.
            return updater.form.categoryTabs != null;
        }

        private static void UpdateControls(ControlStateUpdater updater)
        {
            MainForm form = updater.form;
            int index = form.categoryTabs.SelectedIndex;
            // Only tabs 0, 3 and 4 count as editable; for example index 7 disables OK, Cancel and
            // Apply but still enables Refresh.
            bool editable = index == 0 || index == 3 || index == 4;
            bool onSecondTab = form.categoryTabs.SelectedIndex == 1;
            bool onEighthTab = form.categoryTabs.SelectedIndex == 7;
            FileEntry entry = form.GetSelectedEntry();
            form.okButton.Enabled = editable;
            form.cancelButton.Enabled = editable;
            form.applyButton.Enabled = editable;
            // Delete depends on the selected entry alone, not the tab: it must exist, be mutable
            // and not be a folder.
            form.deleteButton.Enabled = entry != null && entry.IsMutable && !entry.IsFolder;
            // Refresh also works on tabs 1 and 7, where editing is off.
            form.refreshButton.Enabled = editable || onSecondTab || onEighthTab;
        }

        internal static void Run(ControlStateUpdater updater)
        {
            if (CanUpdate(updater))
            {
                UpdateControls(updater);
            }
        }
    }

    private sealed partial class CleanupHelper
    {
        private MainForm form;

        private CleanupHelper()
        {
        }

        internal static CleanupHelper Create(MainForm form)
        {
            return new CleanupHelper { form = form };
        }

        internal static void SetForm(CleanupHelper helper, MainForm form)
        {
            helper.form = form;
        }

        internal static MainForm GetForm(CleanupHelper helper)
        {
            return helper.form;
        }

        /// <summary>
        /// Runs once: returns -1 if shutdown has already started, otherwise releases shared
        /// resources and returns 1.
        /// </summary>
        private static int DisposeResources(CleanupHelper helper)
        {
            MainForm owner = helper.form;
            if (owner.isShuttingDown)
            {
                return -1;
            }

            // Set before Cancel so that, when the pending upload observes cancellation, the
            // isShuttingDown filter in SubmitFileForAnalysis already sees true and swallows it.
            owner.isShuttingDown = true;
            owner.cancelSource.Cancel();
            owner.cancelSource.Dispose();
            owner.trayIcon?.Dispose();
            // Fields are nulled after disposal so later null-conditional calls skip the disposed
            // tray objects.
            owner.trayIcon = null;
            owner.trayIconImage?.Dispose();
            owner.trayIconImage = null;
            owner.trayMenu?.Dispose();
            owner.trayMenu = null;
            if (owner.RevealButton != null)
            {
                // Detaches the form's handler so RevealButton no longer calls OnActivateClick
                // after cleanup.
                owner.RevealButton.Click -= owner.OnActivateClick;
            }

            return 1;
        }
    }
}
