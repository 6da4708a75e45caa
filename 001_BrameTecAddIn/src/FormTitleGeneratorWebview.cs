using System;
using System.Windows.Forms;
using Microsoft.Web.WebView2.WinForms;

namespace BrameTec.AddIn
{
    /// <summary>
    /// The title generator's tool window, opened and closed as a dialog.
    /// </summary>
    public class FormTitleGeneratorWebview : Form
    {
        private readonly WebView2 webView = new WebView2 { Dock = DockStyle.Fill };

        public FormTitleGeneratorWebview()
        {
            Text = "Soltarex - Title Generator";
            Size = new System.Drawing.Size(420, 600);
            Controls.Add(webView);
            _ = Utils.LoadWebView(webView, null, new AddInHelper(null), new Uri((string)Utils.ReadSetting("linkStorageURL")));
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
