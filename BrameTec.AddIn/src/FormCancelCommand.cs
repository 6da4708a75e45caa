using System;
using System.Windows.Forms;

namespace BrameTec.AddIn
{
    /// <summary>
    /// Shown while a Track Changes pass runs. Closing it while the pass still runs cancels the
    /// pass; once EndTrackChanges has cleared the running flag, closing it cancels nothing.
    /// </summary>
    public class FormCancelCommand : Form
    {
        public FormCancelCommand()
        {
            Text = "Soltarex";
            Size = new System.Drawing.Size(340, 140);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            var message = new Label { Text = "Soltarex is tracking changes in your document.", Dock = DockStyle.Top, Height = 50 };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Dock = DockStyle.Bottom };
            Controls.AddRange(new Control[] { cancel, message });
            CancelButton = cancel;
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            if (Globals.ThisAddIn.IsRunningTrackChanges)
            {
                Globals.ThisAddIn.IsTrackChangesCancelled = true;
            }
            base.OnFormClosed(e);
        }
    }
}
