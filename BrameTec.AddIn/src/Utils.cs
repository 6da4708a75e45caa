using System;
using System.IO;
using System.Reflection;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;

namespace BrameTec.AddIn
{
    public static class Utils
    {
        /// <summary>
        /// Reads a user setting of Properties.Settings; an unknown name throws.
        /// </summary>
        public static object ReadSetting(string name)
        {
            return Properties.Settings.Default[name];
        }

        /// <summary>
        /// Writes a user setting and saves it at once, so it survives a restart of Word.
        /// </summary>
        public static void SaveSetting(string name, object value)
        {
            Properties.Settings.Default[name] = value;
            Properties.Settings.Default.Save();
        }

        public static string GetSkippedVersionNumber()
        {
            return (string)ReadSetting("lastSkippedVersion");
        }

        /// <summary>
        /// The add-in is installed with its files, so its assembly's creation date is the
        /// installation date.
        /// </summary>
        public static string GetInstallationDate()
        {
            return File.GetCreationTime(Assembly.GetExecutingAssembly().Location).ToString("yyyy-MM-dd");
        }

        /// <summary>
        /// Registers the helper as the page's host object before the page at the URL loads.
        /// </summary>
        public static async System.Threading.Tasks.Task LoadWebView(WebView2 webView, CoreWebView2Environment environment, AddInHelper helper, Uri url)
        {
            await webView.EnsureCoreWebView2Async(environment);
            webView.CoreWebView2.AddHostObjectToScript("addInHelper", helper);
            webView.Source = url;
        }

        /// <summary>
        /// A tool window's page: the stored page URL filling the window, with a helper of no
        /// document, which works on the active one.
        /// </summary>
        public static WebView2 CreateToolWebView()
        {
            var webView = new WebView2 { Dock = System.Windows.Forms.DockStyle.Fill };
            _ = LoadWebView(webView, null, new AddInHelper(null), new Uri((string)ReadSetting("linkStorageURL")));
            return webView;
        }
    }
}
