using System.Windows.Forms;

namespace BrameTec.AddIn
{
    /// <summary>
    /// The sentence palette's tool window. Its page inserts the chosen sentence through its own
    /// AddInHelper, which has no document and works on the active one.
    /// </summary>
    public class FormSentencePaletteWebview : Form
    {
        public FormSentencePaletteWebview()
        {
            Text = "Soltarex - Sentence Palette";
            Size = new System.Drawing.Size(420, 600);
            Controls.Add(Utils.CreateToolWebView());
        }
    }
}
