using System.Windows.Forms;

namespace BrameTec.AddIn
{
    /// <summary>
    /// The title generator's tool window, opened and closed as a dialog.
    /// </summary>
    public class FormTitleGeneratorWebview : Form
    {
        public FormTitleGeneratorWebview()
        {
            Text = "Soltarex - Title Generator";
            Size = new System.Drawing.Size(420, 600);
            Controls.Add(Utils.CreateToolWebView());
        }

        public void OpenDialog()
        {
            Show();
            Activate();
        }

        public void CloseDialog()
        {
            Hide();
        }
    }
}
