/*
 * Asks the user whether to install a new version. Before each showing, Reset sets the message for
 * a forced or an optional update. The dialog then closes with Yes or No, and GetSkippedVersion
 * tells whether "Skip this version" was ticked. Reset unticks the box and hides it for a forced
 * update, so a forced update reports false.
 */
using System;
using System.Windows.Forms;

namespace BrameTec.AddIn
{
    /// <summary>
    /// Asks whether to install the new version. Yes and No close it with that result; a forced
    /// update offers no "skip this version".
    /// </summary>
    public class FormUpdateSoltarex : Form
    {
        private readonly Label message = new Label { Dock = DockStyle.Top, Height = 60 };
        private readonly CheckBox skipVersion = new CheckBox { Text = "Skip this version", Dock = DockStyle.Top };

        public FormUpdateSoltarex()
        {
            Text = "Soltarex update";
            Size = new System.Drawing.Size(380, 180);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 40 };
            var no = new Button { Text = "No", DialogResult = DialogResult.No };
            var yes = new Button { Text = "Yes", DialogResult = DialogResult.Yes };
            buttons.Controls.AddRange(new Control[] { no, yes });
            // Docked controls are laid out from the end of the collection, so the message takes
            // the top, the checkbox sits under it and the buttons fill the bottom.
            Controls.AddRange(new Control[] { buttons, skipVersion, message });
            AcceptButton = yes;
            CancelButton = no;
        }

        public void Reset(bool forced)
        {
            message.Text = forced
                ? "A required update of Soltarex is available. Please update to keep using Soltarex. Do you want to update now?"
                : "A new version of Soltarex is available. Do you want to update now?";
            skipVersion.Checked = false;
            skipVersion.Visible = !forced;
        }

        public bool GetSkippedVersion()
        {
            return skipVersion.Checked;
        }
    }
}
