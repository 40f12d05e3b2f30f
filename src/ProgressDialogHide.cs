/*
 * Shows the progress of an operation in a small fixed dialog. The constructor lays out an icon and
 * three labels at fixed pixel positions, and Show sets the topmost and taskbar options before
 * showing the dialog with its owner. The three report methods all pass through Report, which fills
 * the labels and the icon and repaints at once.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Braranex.VisualizzaDoc.WinApp
{
    /// <summary>
    /// Small modeless dialog that shows the progress of an operation: a title, a message, a detail
    /// and, at the end, an icon with the result.
    /// </summary>
    public class ProgressDialogHide : Form
    {
        public enum IconResult
        {
            Information
        }

        private readonly Label _Title = new Label();
        private readonly Label _Message = new Label();
        private readonly Label _Detail = new Label();
        private readonly PictureBox _Icon = new PictureBox();

        public ProgressDialogHide()
        {
            _Icon.SetBounds(12, 12, 32, 32);
            _Title.SetBounds(56, 12, 300, 20);
            _Title.Font = new Font(Font, FontStyle.Bold);
            _Message.SetBounds(56, 36, 300, 20);
            _Detail.SetBounds(56, 60, 300, 20);
            Controls.AddRange(new Control[] { _Icon, _Title, _Message, _Detail });
            // A client area of 370 by 92 leaves a margin past the labels, which end at x 356 and y
            // 80.
            ClientSize = new Size(370, 92);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            ControlBox = false;
            StartPosition = FormStartPosition.CenterScreen;
        }

        public void Show(IWin32Window owner, bool topMost, bool showInTaskbar)
        {
            TopMost = topMost;
            ShowInTaskbar = showInTaskbar;
            Show(owner);
        }

        public void ReportProgress(string title, string message, string detail)
        {
            Report(title, message, detail, null);
        }

        public void ReportProgress(string title, string message, string detail, IconResult icon)
        {
            // IconResult holds only Information, which is shown as the system information icon.
            Report(title, message, detail, SystemIcons.Information);
        }

        public void ReportError(string title, string message)
        {
            Report(title, message, string.Empty, SystemIcons.Error);
        }

        private void Report(string title, string message, string detail, Icon icon)
        {
            // A null title leaves the caption and the title label unchanged, so a call can update
            // just the message and the detail.
            if (title != null)
                Text = _Title.Text = title;
            _Message.Text = message;
            _Detail.Text = detail;
            _Icon.Image = icon == null ? null : icon.ToBitmap();
            // Refresh repaints at once, so the new text shows even while the caller keeps the UI
            // thread busy.
            Refresh();
        }
    }
}
