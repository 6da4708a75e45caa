using System.Windows.Forms;

namespace BrameTec.AddIn
{
    /// <summary>
    /// The paraphraser's tool window. Its page replaces the selected sentence through its own
    /// AddInHelper, which has no document and works on the active one.
    /// </summary>
    public class FormParaphraserWebview : Form
    {
        public FormParaphraserWebview()
        {
            Text = "Soltarex - Paraphraser";
            Size = new System.Drawing.Size(420, 600);
            Controls.Add(Utils.CreateToolWebView());
        }
    }
}
