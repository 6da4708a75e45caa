using System;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Office.Interop.Word;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;
using log4net;
using Newtonsoft.Json;

namespace BrameTec.AddIn
{
    /// <summary>
    /// The Soltarex pane of one document: the product's web page in a WebView2, with an
    /// AddInHelper of the document as host object. What is the page's work is handed to it as a
    /// script call with JSON-encoded arguments.
    /// </summary>
    public class TaskpaneUserControl : UserControl
    {
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        private readonly WebView2 webView;

        public WordDocumentHelper DocumentHelper { get; private set; }
        public Uri CheckURL { get; set; }
        public bool IsLoaded { get; private set; }

        public TaskpaneUserControl(Document document, CoreWebView2Environment environment)
        {
            DocumentHelper = new WordDocumentHelper(document);
            CheckURL = new Uri((string)Utils.ReadSetting("linkStorageURL"));
            Size = new System.Drawing.Size(400, 600);
            webView = new WebView2 { Dock = DockStyle.Fill };
            Controls.Add(webView);
            webView.NavigationCompleted += (sender, e) => IsLoaded = e.IsSuccess;
            _ = Utils.LoadWebView(webView, environment, new AddInHelper(document), CheckURL);
        }

        private void ExecuteScript(string function, params object[] args)
        {
            log.Info("Page call: " + function);
            _ = webView.ExecuteScriptAsync(function + "(" + string.Join(", ", args.Select(arg => JsonConvert.SerializeObject(arg))) + ");");
        }

        public void ShowSoltarex() => ExecuteScript("showSoltarex");

        public void Logout() => ExecuteScript("logout");

        public void CheckDocument() => ExecuteScript("checkDocument");

        public void CheckParagraph() => ExecuteScript("checkParagraph");

        public void Paraphrase(string paraphraseLevel) => ExecuteScript("paraphrase", paraphraseLevel);

        public void GoToMenuOption(string option) => ExecuteScript("goToMenuOption", option);

        public void SendMetric(string eventType, string eventParams, string userParams) => ExecuteScript("sendMetric", eventType, eventParams, userParams);

        public void SetUserIsPremium(bool isPremium) => ExecuteScript("setUserIsPremium", isPremium);

        public void LoadCache(bool isPremium) => ExecuteScript("loadCache", isPremium);

        public void TrackSignIn(string origin, string userEmail, ThisAddIn.PremiumStatus accountStatus) => ExecuteScript("trackSignIn", origin, userEmail, accountStatus);

        public void UpdateLanguageFeedback(string languageFeedback) => ExecuteScript("updateLanguageFeedback", languageFeedback);

        public void UpdateSpellingMode(string spellingMode) => ExecuteScript("updateSpellingMode", spellingMode);

        public void TrackChangesStart()
        {
            DocumentHelper.ActivateTrackChanges();
            Globals.ThisAddIn.IsRunningTrackChanges = true;
            ExecuteScript("trackChangesStart");
        }

        /// <summary>
        /// Hands the next paragraph (1-based, as Word counts them) to the page; past the last one
        /// the page gets an empty list.
        /// </summary>
        public void TrackChangesNextParagraph()
        {
            Globals.ThisAddIn.TrackChangesCurrentParagraph++;
            ExecuteScript("trackChangesNextParagraph", DocumentHelper.GetParagraph(Globals.ThisAddIn.TrackChangesCurrentParagraph));
        }

        /// <summary>
        /// Stores the development URL, which startup keeps, and moves the page there.
        /// </summary>
        public void DevelopmentMode()
        {
            Utils.SaveSetting("linkStorageURL", CheckURL.ToString());
            webView.Source = CheckURL;
        }

        public void SaveLastSkippedVersion(string lastSkippedVersion)
        {
            Utils.SaveSetting("lastSkippedVersion", lastSkippedVersion);
            ExecuteScript("saveLastSkippedVersion", lastSkippedVersion);
        }
    }
}
