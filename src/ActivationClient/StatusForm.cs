/*
 * Shows a fixed-size progress dialog with a status line and a Cancel button that only code can
 * close. Callers update the text with SetStatus, listen for CancelRequested and end the dialog
 * with CloseForm; every other close attempt, and Escape through CancelButton, becomes a single
 * cancel request instead.
 */
using System.Drawing;
using System.Windows.Forms;
using App.Controls;

namespace ActivationClient;

internal sealed class StatusForm : Form
{
    private readonly Label statusLabel = new Label();
    private readonly Button cancelButton = new Button();
    private bool closeAllowed;
    internal event EventHandler CancelRequested;

    internal StatusForm(ThemeDefinition owner, string title)
    {
        ArgumentNullException.ThrowIfNull(owner, "owner");
        base.Text = title;
        base.StartPosition = FormStartPosition.CenterParent;
        base.FormBorderStyle = FormBorderStyle.FixedDialog;
        base.MaximizeBox = false;
        base.MinimizeBox = false;
        // Hides the title-bar buttons; any close attempt is still routed through OnFormClosing.
        base.ControlBox = false;
        base.ShowInTaskbar = false;
        base.ClientSize = new Size(720, 155);
        Font = new Font("Segoe UI", 10f);
        Label label = new Label
        {
            Text = "Scanning file",
            Font = new Font("Segoe UI", 11f, FontStyle.Bold),
            AutoSize = true,
            Location = new Point(20, 18)
        };
        statusLabel.AutoEllipsis = true;
        statusLabel.Location = new Point(20, 56);
        statusLabel.Size = new Size(680, 32);
        statusLabel.Text = "Preparing scan operation.";
        cancelButton.Text = "Cancel";
        cancelButton.Location = new Point(600, 104);
        cancelButton.Size = new Size(100, 34);
        ButtonStyler.ApplyStyle(cancelButton, owner, ButtonRole.Default, 100);
        cancelButton.Click += new EventHandler(OnCancelButtonClick);
        base.Controls.AddRange(new Control[3] { label, statusLabel, cancelButton });
        ThemeApplier.ApplyTheme(this, owner, 1);
        base.CancelButton = cancelButton;
        base.FormClosing += new FormClosingEventHandler(OnFormClosing);
    }

    internal void SetStatus(string status)
    {
        if (!base.IsDisposed)
        {
            statusLabel.Text = status;
            // Refresh repaints the label immediately rather than waiting for the next paint
            // message.
            statusLabel.Refresh();
        }
    }

    internal void CloseForm()
    {
        // Set before Close so that OnFormClosing lets this close through.
        closeAllowed = true;
        if (!base.IsDisposed)
        {
            Close();
        }
    }

    private void RequestCancel()
    {
        // The disabled button marks a request already made, so CancelRequested fires at most once
        // per form.
        if (!cancelButton.Enabled)
        {
            return;
        }
        cancelButton.Enabled = false;
        statusLabel.Text = "Cancellation requested. Waiting for the current operation to stop.";
        this.CancelRequested?.Invoke(this, EventArgs.Empty);
    }

    private void OnCancelButtonClick(object sender, EventArgs e)
    {
        RequestCancel();
    }

    private void OnFormClosing(object sender, FormClosingEventArgs e)
    {
        if (!closeAllowed)
        {
            // Any close not started by CloseForm is cancelled and treated as a cancel request; the
            // dialog stays open until the caller calls CloseForm.
            e.Cancel = true;
            RequestCancel();
        }
    }
}
