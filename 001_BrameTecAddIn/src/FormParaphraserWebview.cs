using System;
using System.Windows.Forms;
using Microsoft.Web.WebView2.WinForms;

namespace BrameTec.AddIn
{
    /// <summary>
    /// The paraphraser's tool window. Its page replaces the selected sentence through its own
    /// AddInHelper, which has no document and works on the active one.
    /// </summary>
    public class FormParaphraserWebview : Form
    {
        private readonly WebView2 webView = new WebView2 { Dock = DockStyle.Fill };

        public FormParaphraserWebview()
        {
            Text = "Soltarex - Paraphraser";
            Size = new System.Drawing.Size(420, 600);
            Controls.Add(webView);
            _ = Utils.LoadWebView(webView, null, new AddInHelper(null), new Uri((string)Utils.ReadSetting("linkStorageURL")));
        }
    }
}
