using System;
using System.Windows.Forms;
using Microsoft.Web.WebView2.WinForms;

namespace BrameTec.AddIn
{
    /// <summary>
    /// The sentence palette's tool window. Its page inserts the chosen sentence through its own
    /// AddInHelper, which has no document and works on the active one.
    /// </summary>
    public class FormSentencePaletteWebview : Form
    {
        private readonly WebView2 webView = new WebView2 { Dock = DockStyle.Fill };

        public FormSentencePaletteWebview()
        {
            Text = "Soltarex - Sentence Palette";
            Size = new System.Drawing.Size(420, 600);
            Controls.Add(webView);
            _ = Utils.LoadWebView(webView, null, new AddInHelper(null), new Uri((string)Utils.ReadSetting("linkStorageURL")));
        }
    }
}
