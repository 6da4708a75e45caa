/*
 * Runs the Word add-in: it starts up, checks for updates, gives each Word document its own docked
 * task pane and routes ribbon commands to that pane. Startup prepares a WebView2 environment in a
 * user data folder, compares the running version with the update service, and then subscribes to
 * window activation and document change events. Window activation records the active document's
 * DocID, creates a pane for a new document and pushes login and cache state into an already loaded
 * pane. RunCommand gates every command on read-only state, browser readiness, pending updates and
 * a running command before it dispatches. Most command helpers reach the pane through
 * ActiveTaskPane and cast its control to TaskpaneUserControl.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Text;
using System.IO;
using System.IO.IsolatedStorage;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Office.Interop.Word;
using Microsoft.VisualStudio.Tools.Applications.Runtime;
using Microsoft.Office.Tools;
using Microsoft.Office.Tools.Ribbon;
using Microsoft.Web.WebView2.Core;
using Microsoft.Win32;
using log4net;
using Newtonsoft.Json;
using BrameTec.Helper;

namespace BrameTec.AddIn
{
    [StartupObject(0)]
    [System.Security.Permissions.PermissionSet(System.Security.Permissions.SecurityAction.Demand, Name = "FullTrust")]
    public sealed partial class ThisAddIn : Microsoft.Office.Tools.AddInBase
    {
        /// <summary>
        /// Read once per process from application settings, with a built-in fallback when the key
        /// is absent. IsTheUserPremium posts to it.
        /// </summary>
        private static readonly Uri IsPremiumURL = new Uri(System.Configuration.ConfigurationManager.AppSettings["IsPremiumURL"] ?? "https://api.textcheck.example/ispremium");
        private static readonly string InstallerURL = "https://downloads.textcheck.example/word/Installer.exe";
        private PrivateFontCollection fontCollection;
        private SoltarexRibbon ribbon;
        private FormSentencePaletteWebview sentencePalette;
        private FormTitleGeneratorWebview titleGenerator;
        private FormParaphraserWebview paraphraser;
        private FormUpdateSoltarex updateSoltarex;
        private FormCancelCommand cancelCommand;
        /// <summary>
        /// -1 means no document window has been activated yet; ActiveTaskPane then returns null.
        /// </summary>
        private int activeDocumentID = -1;
        /// <summary>
        /// One pane per Word document, keyed by Document.DocID. Created in Startup only after the
        /// update check finishes, and pruned by RemoveCustomTaskPanesWithoutWindow when a
        /// document's window goes away.
        /// </summary>
        private Dictionary<int, CustomTaskPane> taskpanes;
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        internal Microsoft.Office.Tools.CustomTaskPaneCollection CustomTaskPanes;
        internal Microsoft.Office.Tools.SmartTagCollection VstoSmartTags;

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "17.0.0.0")]
        internal Microsoft.Office.Interop.Word.Application Application;

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "17.0.0.0")]
        private object missing = System.Type.Missing;

        private CoreWebView2Environment WebViewEnvironment { get; set; }

        public CustomTaskPane ActiveTaskPane
        {
            // Returns null before the first activation and when pane creation failed for the
            // active document, so callers that dereference it need a pane to exist.
            get => (activeDocumentID != -1 && taskpanes.ContainsKey(activeDocumentID)) ? taskpanes[activeDocumentID] : null;
            // Writes under whatever activeDocumentID currently holds, replacing any existing entry
            // for that key.
            set => taskpanes[activeDocumentID] = value;
        }
        public int NumberOfPremiumSuggestions { get; set; }
        public System.Drawing.Font BadgeFont { get; set; }
        public bool IsLogged { get; set; }
        public PremiumStatus AccountStatus { get; set; }
        public UserConfig Config { get; set; }

        /// <summary>
        /// RunCommand refuses to dispatch while this is true and shows a wait message instead.
        /// </summary>
        public bool IsRunningACommand { get; set; }
        public bool IsRunningTrackChanges { get; set; }
        public int TrackChangesCurrentParagraph { get; set; }
        public bool ForceUpdate { get; set; }
        public bool IsThereAnUpdate { get; set; }
        public bool IsReadOnlyDoc { get; set; }
        public bool IsBrowserEnviromentLoaded { get; set; }
        public string IDToken { get; set; }
        public string VSTOVersion { get; set; }
        public string LastVersion { get; set; }
        public bool IsDevelopmentMode { get; set; }
        public bool IsTrackChangesCancelled { get; set; }
        public string UserEmail { get; set; }
        public string LanguageFeedback { get; set; }
        public string SpellingMode { get; set; }
        public string ParaphraseLevel { get; set; }
        public string UserDataFolderPath { get; set; }

        /// <summary>
        /// Runs as the Startup handler, which FinishInitialization raises through OnStartup.
        /// Because it is async void, the host regains control at the first await that does not
        /// finish at once, so work after that await, including the event subscriptions, happens
        /// later.
        /// </summary>
        private async void ThisAddIn_Startup(object sender, System.EventArgs e)
        {
            Assembly assembly = Assembly.GetExecutingAssembly();

            string version = FileVersionInfo.GetVersionInfo(assembly.Location).FileVersion;
            VSTOVersion = version.Substring(0, 5) + "1";

            log.Info("--------------- SOLTAREX: OPENING NEW WORD INSTANCE ---------------");
            log.Info("Version: " + VSTOVersion);

            // When the process command line contains the marker phrase checked below, none of the
            // startup work runs. Fields such as taskpanes and the forms then stay null.
            string defaultCommandLine = Environment.CommandLine;
            // For power BI capture
            if (!string.IsNullOrEmpty(defaultCommandLine) && defaultCommandLine.ToLower().Contains("power bi capture"))
            {
                // Don't execute BrameTec startup
            }
            else
            {
                string installationDate = Utils.GetInstallationDate();
                string lastSkippedVersionSaved = Utils.GetSkippedVersionNumber();

                log.Info("installationDate: " + installationDate);
                log.Info("lastSkippedVersionSaved: " + lastSkippedVersionSaved);

                log.Info("Platform: " + (Environment.OSVersion.Platform == PlatformID.Win32NT ? "Windows" : "Other"));

                UserDataFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                log.Info("UserDataFolderPath: " + UserDataFolderPath);

                // When this returns false, no environment is created and IsBrowserEnviromentLoaded
                // stays false, so RunCommand shows the permission dialog for every command.
                if (HasWriteAccessToFolder(UserDataFolderPath) == true)
                {
                    log.Info("HasWriteAccessToFolder: " + UserDataFolderPath);
                    // Stays false while the environment is being created, so commands issued
                    // during that await are refused rather than given a null environment.
                    IsBrowserEnviromentLoaded = false;

                    var OAuthFolderPath = UserDataFolderPath + "\\Soltarex\\Soltarex OAuth";

                    // A null browser folder makes WebView2 use the installed runtime, and the
                    // OAuth subfolder of local application data becomes its user data folder.
                    // Every task pane created later shares this one environment.
                    WebViewEnvironment = await CoreWebView2Environment.CreateAsync(null, OAuthFolderPath, null);

                    IsBrowserEnviromentLoaded = true;
                }

                // The stored value is replaced with the resource default on each startup unless it
                // carries the dev query marker, so only a development override survives restarts.
                var linkStorageURL = (string)Utils.ReadSetting("linkStorageURL");
                if (!(linkStorageURL.Contains("?dev=1")))
                {
                    Utils.SaveSetting("linkStorageURL", BrameTec.AddIn.Properties.Resources.WebStorageUrl);
                }

                // Awaited before taskpanes exists and before WindowActivate is subscribed, so a
                // slow update service delays pane creation for documents already open.
                await CheckForUpdates();

                // Created here, after the await. Document_Change tolerates a null dictionary
                // because of this ordering.
                taskpanes = new Dictionary<int, CustomTaskPane>();

                // Document changes prune panes whose windows have closed.
                this.Application.DocumentChange += new ApplicationEvents4_DocumentChangeEventHandler(this.Document_Change);

                try
                {
                    // Subscription failures are logged. Without this handler no panes are ever
                    // created, and every command that dereferences ActiveTaskPane would fail.
                    this.Application.WindowActivate += new ApplicationEvents4_WindowActivateEventHandler(this.Application_WindowActive);
                }
                catch (ArgumentNullException ex)
                {
                    CaptureEvent(ex);
                }
                catch (ArgumentException ex)
                {
                    CaptureEvent(ex);
                }
                catch (ObjectDisposedException ex)
                {
                    CaptureEvent(ex);
                }
                // The Styles are read reading the resources file
                // They are embedded in the VSTO in the Project properties
                // These fonts are used to display the statistics in the taskpane desing or when the taskpane is not active
                fontCollection = BrameTec.AddIn.Properties.FontResource.Fonts;
                // Uses the first embedded family, so the font collection must contain at least one
                // family. The size comes from resources and is measured in points.
                BadgeFont = new System.Drawing.Font(fontCollection.Families[0], BrameTec.AddIn.Properties.Resources.BadgeFontReducedSize, System.Drawing.FontStyle.Regular, GraphicsUnit.Point);

                // Login state starts false each session and must be set elsewhere before
                // IsTheUserPremium makes any request.
                IsLogged = false;

                // Initialize forms used in commands
                sentencePalette = new FormSentencePaletteWebview();
                // These form instances are created once and reused, so each Open/Close pair
                // toggles the same window. The cancel-command form is instead created per use in
                // ShowCancelCommandDialog.
                paraphraser = new FormParaphraserWebview();
                titleGenerator = new FormTitleGeneratorWebview();
                updateSoltarex = new FormUpdateSoltarex();
            }

            return;
        }

        /// <summary>
        /// Returns true whenever the folder's access control list can be read, or the platform has
        /// no access control list to read; no write is attempted. Any other exception yields false.
        /// </summary>
        private bool HasWriteAccessToFolder(string path)
        {
            // Only reads the ACL, which serves as a proxy for write access. The catch order
            // matters: the two specific exceptions must come before the general Exception handler.
            try
            {
                Directory.GetAccessControl(path);
                return true;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
            catch (PlatformNotSupportedException)
            {
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Word raises DocumentChange when documents open, close or switch. Here it is used only to
        /// dispose panes left without a window.
        /// </summary>
        private void Document_Change()
        {
            RemoveCustomTaskPanesWithoutWindow();

        }

        private void ThisAddIn_Shutdown(object sender, System.EventArgs e)
        { }

        protected override Microsoft.Office.Core.IRibbonExtensibility CreateRibbonExtensibilityObject()
        {
            // The host calls this once while loading the add-in. RenderSoltarexRibbon later relies
            // on this field, so it must run before any window activation.
            ribbon = new SoltarexRibbon();
            return ribbon;
        }

        private void RemoveCustomTaskPanesWithoutWindow()
        {
            if (taskpanes != null)
            {
                // Iterates over a copy because removing entries from a Dictionary while
                // enumerating it throws InvalidOperationException.
                foreach (var item in new List<KeyValuePair<int, CustomTaskPane>>(taskpanes))
                {
                    var customTaskPane = item.Value;

                    // A null Window means the document that owned the pane has been closed. The
                    // user control is hidden and disposed before the pane itself, and then the
                    // DocID entry is dropped.
                    if (customTaskPane.Window == null)
                    {
                        var taskpaneUserControl = (TaskpaneUserControl)customTaskPane.Control;

                        taskpaneUserControl.Hide();
                        taskpaneUserControl.Dispose();
                        customTaskPane.Dispose();

                        taskpanes.Remove(item.Key);
                    }
                }
            }
        }

        /*
         * Check if there's an update for the plugin
         */
        private async System.Threading.Tasks.Task CheckForUpdates()
        {
            log.Info("Checking for updates");
            // A null result leaves both flags at their defaults. A null latest value passes the
            // empty-string test below and then throws ArgumentNullException in the Version
            // constructor, which is caught and logged.
            var update = await UpdaterHelper.CheckForUpdates(VSTOVersion);
            log.Info(update);
            if (update != null)
            {

                if (update.latest != "")
                {
                    try
                    {
                        LastVersion = update.latest;
                        // Comparison is component by component. With VSTOVersion "2.3.41" and
                        // latest "2.4.0", minor 4 > 3, so an update exists. ForceUpdate is set
                        // only when an update exists and the service marks it required.
                        System.Version currentVersion = new System.Version(VSTOVersion);
                        System.Version lastVersion = new System.Version(update.latest);

                        IsThereAnUpdate = lastVersion.CompareTo(currentVersion) > 0;
                        ForceUpdate = (IsThereAnUpdate && update.required);
                    }
                    catch (FormatException ex)
                    {
                        CaptureEvent(ex);
                    }
                    catch (ArgumentNullException ex)
                    {
                        CaptureEvent(ex);
                    }
                    catch (ArgumentOutOfRangeException ex)
                    {
                        CaptureEvent(ex);
                    }
                    catch (ArgumentException ex)
                    {
                        CaptureEvent(ex);
                    }
                    catch (OverflowException ex)
                    {
                        CaptureEvent(ex);
                    }
                }
            }

            log.Info($"Is There An Update?: {IsThereAnUpdate}");
            log.Info($"Force Update?: {ForceUpdate}");
        }

        private static HttpClient GetHttpClientWithProxy()
        {
            // Uses the system default proxy when there is one. Otherwise it returns a plain client
            // with no handler settings.
            IWebProxy proxy = System.Net.WebRequest.DefaultWebProxy;

            log.Info($"GetHttpClientWithProxy: {proxy}");

            if (proxy == null)
            {
                return new HttpClient();
            }

            log.Info($"GetHttpClientWithProxy: Using default Proxy");

            // Modifies the shared default proxy object, so the running user's credentials stay
            // attached to it for every later use in this process.
            proxy.Credentials = System.Net.CredentialCache.DefaultCredentials;
            HttpClientHandler httpClientHandler = new HttpClientHandler()
            {
                Proxy = proxy,
                PreAuthenticate = true,
                UseProxy = true,
                UseDefaultCredentials = true
            };

            return new HttpClient(httpClientHandler);
        }

        /// <summary>
        /// Returns the deserialized status, or null when the user is not logged in, the token is
        /// empty, the response is unsuccessful or deserializes to null, or an ArgumentNullException
        /// or HttpRequestException occurs. Other exceptions reach the awaiting caller. It does not
        /// assign AccountStatus; the caller must do that.
        /// </summary>
        public async System.Threading.Tasks.Task<PremiumStatus> IsTheUserPremium()
        {
            log.Info($"Checking if the user is premium");
            log.Info($"IDToken: {(string.IsNullOrEmpty(IDToken) ? "missing" : "present")}");
            PremiumStatus currentStatus = null;
            // A null IDToken passes this test, because only the empty string is excluded.
            if (IsLogged && IDToken != "")
            {
                var response = string.Empty;

                try
                {
                    // ServicePointManager is process-wide, so this forces TLS 1.2 for every later
                    // connection that goes through it, not just this request.
                    System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                    using (var client = GetHttpClientWithProxy())
                    {


                        // The token travels in a request header, and the POST carries no body.
                        client.DefaultRequestHeaders.Add("firebase-token", IDToken);

                        var result = await client.PostAsync(IsPremiumURL, null);

                        if (result.IsSuccessStatusCode == true)
                        {
                            response = await result.Content.ReadAsStringAsync();
                            log.Info($"response: {response}");
                            // Missing JSON fields deserialize to false. For example,
                            // {"isPremium":true} yields isPremium true and isPaid false.
                            PremiumStatus status = JsonConvert.DeserializeObject<PremiumStatus>(response);
                            if (status != null)
                            {
                                currentStatus = status;
                            }
                        }
                    }
                }
                catch (ArgumentNullException ex)
                {
                    CaptureEvent(ex);
                }
                catch (HttpRequestException ex)
                {
                    CaptureEvent(ex);
                }
            }
            if (currentStatus != null)
            {
                log.Info(currentStatus);
            }
            return currentStatus;
        }

        /*
         * Event when the user focuses on a new Word document
         * Creates a custom taskpane if the document doesn't have a taskpane yet
         * Renders the Soltarex ribbon
         * Loads the active taskpane and update the data
         */
        private void Application_WindowActive(Microsoft.Office.Interop.Word.Document doc, Microsoft.Office.Interop.Word.Window wnd)
        {
            log.Info("Application_WindowActive");
            // Recomputed on every activation, so switching to a protected or read-only document
            // makes RunCommand refuse commands until an editable document is activated.
            IsReadOnlyDoc = doc.ReadOnly || (doc.ProtectionType != WdProtectionType.wdNoProtection);
            log.Info("The active doc is read - only: " + IsReadOnlyDoc);
            activeDocumentID = doc.DocID;

            // Check if is a new document
            if (taskpanes.ContainsKey(activeDocumentID) == false)
            {
                TaskpaneUserControl taskpane = new TaskpaneUserControl(doc, WebViewEnvironment);

                // The pane width is taken from the control's designed size before the control is
                // handed to the collection.
                int taskpaneWidth = taskpane.Size.Width;

                try
                {
                    log.Info("Trying to add Soltarex Taskpane");
                    CustomTaskPane ctp = CustomTaskPanes.Add(taskpane, "Soltarex");
                    ctp.Width = taskpaneWidth;
                    ctp.DockPosition = Microsoft.Office.Core.MsoCTPDockPosition.msoCTPDockPositionRight;
                    // Fixes the pane to the right edge. Users cannot dock it elsewhere.
                    ctp.DockPositionRestrict = Microsoft.Office.Core.MsoCTPDockPositionRestrict.msoCTPDockPositionRestrictNoChange;
                    taskpanes.Add((doc.DocID), ctp);
                    log.Info("Soltarex taskpane added");
                }
                catch (ArgumentNullException ex)
                {
                    CaptureEvent(ex);
                }
                catch (ArgumentException ex)
                {
                    CaptureEvent(ex);
                }
                catch (ObjectDisposedException ex)
                {
                    CaptureEvent(ex);
                }
            }
            else
            {
                log.Info("There is a custom taskpane already for this document");
            }

            // Re-renders on every activation, so ribbon state follows the document that is now
            // active.
            RenderSoltarexRibbon();

            CustomTaskPane activeTaskpane = ActiveTaskPane;
            if (activeTaskpane != null)
            {
                log.Info("Loading the active taskpane");
                TaskpaneUserControl taskpaneUserControl = (TaskpaneUserControl)activeTaskpane.Control;
                // Before the control reports loaded, no user or cache state is pushed. Only a
                // later activation after loading delivers it.
                if (taskpaneUserControl.IsLoaded)
                {
                    log.Info("Initializing the cache & user");
                    // Premium state is applied only when logged in with a known status. The
                    // language feedback setting is pushed regardless of login.
                    if (IsLogged && AccountStatus != null)
                    {
                        taskpaneUserControl.SetUserIsPremium(AccountStatus.isPremium);
                        taskpaneUserControl.LoadCache(AccountStatus.isPremium);
                    }
                    taskpaneUserControl.UpdateLanguageFeedback(LanguageFeedback);
                }
                else
                {
                    log.Info("Taskpane is not loaded");
                }
            }
            else
            {
                log.Info("There is no active taskpane");
            }

            if (IsDevelopmentMode)
            {
                ActivateDevelopmentMode();
            }
        }

        /// <summary>
        /// Clears the update flags when the latest version is not newer than the skipped one. For
        /// example, with latest "2.4.0", skipping "2.4.0" compares equal, so both flags go false,
        /// while skipping "2.3.9" leaves the update pending. Forced updates and empty or null input
        /// are left untouched.
        /// </summary>
        public void CheckLastSkippedVersion(string lastSkippedVersionSaved)
        {
            if (IsThereAnUpdate == true && ForceUpdate == false && lastSkippedVersionSaved != null && lastSkippedVersionSaved != "")
            {
                try
                {
                    System.Version skipVersion = new System.Version(lastSkippedVersionSaved);
                    System.Version lastVersion = new System.Version(LastVersion);

                    // Verify if the new lastVersion is > skippedVersion
                    var stillThereVersion = lastVersion.CompareTo(skipVersion) > 0;

                    if (!stillThereVersion)
                    {
                        IsThereAnUpdate = false;
                        ForceUpdate = false;
                    }

                }
                catch (FormatException ex)
                {
                    CaptureEvent(ex);
                }
                catch (ArgumentNullException ex)
                {
                    CaptureEvent(ex);
                }
                catch (ArgumentOutOfRangeException ex)
                {
                    CaptureEvent(ex);
                }
                catch (ArgumentException ex)
                {
                    CaptureEvent(ex);
                }
                catch (OverflowException ex)
                {
                    CaptureEvent(ex);
                }
            }
        }

        /// <summary>
        /// Works only on the active document's pane. Other documents' panes keep their visibility.
        /// </summary>
        public void OpenTaskPane()
        {
            log.Info("Opening taskpane");
            if (ActiveTaskPane != null)
            {
                ActiveTaskPane.Visible = true;
            }
            else
            {
                log.Info("There is no active taskpane to open");
            }
        }

        public void CloseTaskPane()
        {
            log.Info("Closing taskpane");
            if (ActiveTaskPane != null)
            {
                ActiveTaskPane.Visible = false;
            }
            else
            {
                log.Info("There is no active taskpane to close");
            }
        }

        public void RenderSoltarexRibbon()
        {
            log.Info("Rendering the ribbon");
            ribbon.RenderRibbon();
        }

        /// <summary>
        /// Closes the other two tool windows first, so at most one of the three is visible after
        /// any Open call. The metric is sent with empty JSON attributes, and the call needs an
        /// active pane.
        /// </summary>
        public void OpenSentencePalette()
        {
            CloseTitleGenerator();
            CloseParaphraser();
            sentencePalette.Show();
            var reportAttrs = "{}";
            var reportCustom = "{}";
            ((TaskpaneUserControl)ActiveTaskPane.Control).SendMetric("open_sentence_palette", reportAttrs, reportCustom);
        }

        public void CloseSentencePalette()
        {
            sentencePalette.Hide();
        }

        public void OpenTitleGenerator()
        {
            // Same exclusivity as OpenSentencePalette, but this window opens through its own
            // OpenDialog method instead of Show.
            CloseSentencePalette();
            CloseParaphraser();
            titleGenerator.OpenDialog();

            var reportAttrs = "{}";
            var reportCustom = "{}";
            ((TaskpaneUserControl)ActiveTaskPane.Control).SendMetric("open_title_generator", reportAttrs, reportCustom);
        }

        public void CloseTitleGenerator()
        {
            titleGenerator.CloseDialog();
        }

        public void OpenParaphraser()
        {
            CloseTitleGenerator();
            CloseSentencePalette();
            paraphraser.Show();
            var reportAttrs = "{}";
            var reportCustom = "{}";
            ((TaskpaneUserControl)ActiveTaskPane.Control).SendMetric("open_paraphraser", reportAttrs, reportCustom);
        }

        public void CloseParaphraser()
        {
            paraphraser.Hide();
        }

        public void SetLanguageFeedback(string languageFeedback)
        {
            LanguageFeedback = languageFeedback;
            ((TaskpaneUserControl)ActiveTaskPane.Control).UpdateLanguageFeedback(languageFeedback);
        }

        public void SwitchSpellingMode()
        {
            // Any value other than "british", including null or an empty string, switches to
            // "british". Only "british" switches to "american".
            string newSpellingMode = SpellingMode == "british" ? "american" : "british";
            SetSpellingMode(newSpellingMode);
        }

        public void SetSpellingMode(string spellingMode)
        {
            SpellingMode = spellingMode;
            ((TaskpaneUserControl)ActiveTaskPane.Control).UpdateSpellingMode(spellingMode);
        }

        public void SetParaphraseLevel(string paraphraseLevel)
        {
            // Only stored here. Paraphrase passes it to the pane when that command runs.
            this.ParaphraseLevel = paraphraseLevel;
        }

        public void ShowPremium()
        {
            if (AccountStatus != null && AccountStatus.isPremium)
            {
                MessageBox.Show("You're already a premium user.");
            }
            else
            {
                TaskpaneUserControl taskpane = (TaskpaneUserControl)ActiveTaskPane.Control;
                taskpane.GoToMenuOption("upgrade");
                // Builds the JSON by concatenation. With 3 premium suggestions it yields
                // {"premium_suggestions": 3, "ui_origin": "ribbon"}.
                var reportAttrs = "{\"premium_suggestions\": " + NumberOfPremiumSuggestions + ", \"ui_origin\": \"ribbon\"}";
                var reportCustom = "{}";
                ((TaskpaneUserControl)ActiveTaskPane.Control).SendMetric("click_premium", reportAttrs, reportCustom);
            }
        }

        /// <summary>
        /// These Show helpers only switch the active pane's menu page. They do not make a hidden
        /// pane visible.
        /// </summary>
        public void ShowStats()
        {
            TaskpaneUserControl taskpane = (TaskpaneUserControl)ActiveTaskPane.Control;
            taskpane.GoToMenuOption("stats");
        }

        public void ShowAbout()
        {
            TaskpaneUserControl taskpane = (TaskpaneUserControl)ActiveTaskPane.Control;
            taskpane.GoToMenuOption("home");
        }

        public void ShowGuide()
        {
            TaskpaneUserControl taskpane = (TaskpaneUserControl)ActiveTaskPane.Control;
            taskpane.GoToMenuOption("guide");
        }

        public void ShowMyAccount()
        {
            TaskpaneUserControl taskpane = (TaskpaneUserControl)ActiveTaskPane.Control;
            taskpane.GoToMenuOption("account");
        }

        public void OpenWeb(string url)
        {
            Process.Start(url);
        }

        public void ActivateDevelopmentMode()
        {
            TaskpaneUserControl taskpane = (TaskpaneUserControl)ActiveTaskPane.Control;
            // Appends the current Unix time in seconds as a query value, so each activation within
            // a different second produces a different URL. Runs on every window activation while
            // IsDevelopmentMode is true.
            taskpane.CheckURL = new Uri("https://word-vsto.textcheck.example/index.html?dev=1&t=" + DateTimeOffset.Now.ToUnixTimeSeconds().ToString());
            taskpane.DevelopmentMode();
        }

        public void CaptureEvent(Exception ex)
        {
            log.Error(ex);
        }

        /// <summary>
        /// Applies its checks in order: read-only document, browser environment, pending update,
        /// running command, and then dispatch. An earlier check that fails stops all later ones.
        /// </summary>
        public void RunCommand(string cmd)
        {
            log.Info("Running a command: " + cmd);
            if (IsReadOnlyDoc)
            {
                log.Info("Document is opened in Read-Only mode");
                MessageBox.Show("Document is opened in Read-Only mode.", "BrameTec");
            }
            else if (!IsBrowserEnviromentLoaded)
            {
                ShowHasNoRightPermissionDialog(UserDataFolderPath);
            }
            else
            {
                if (IsThereAnUpdate)
                {
                    log.Info("There is an update");
                    DialogResult updateDialogResult = ShowUpdateSoltarexDialog();
                    // Compares enum names as text, which is equivalent to testing for
                    // DialogResult.Yes and DialogResult.No. Any other result, such as Cancel,
                    // falls through without changing the flags, so the dialog appears again on the
                    // next command.
                    if (updateDialogResult.ToString() == "Yes")
                    {
                        Process.Start(InstallerURL);
                        return; // Prevent the command from running
                    }

                    else if (updateDialogResult.ToString() == "No" && ForceUpdate == false)
                    {
                        // When the skip option is ticked, LastVersion is passed as the skipped
                        // version. CheckLastSkippedVersion then compares LastVersion with itself,
                        // finds them equal and clears both flags, and the pane stores the skipped
                        // version.
                        if (updateSoltarex.GetSkippedVersion())
                        {
                            CheckLastSkippedVersion(LastVersion);
                            ((TaskpaneUserControl)ActiveTaskPane.Control).SaveLastSkippedVersion(LastVersion);
                        }
                        else
                        {
                            IsThereAnUpdate = false; // Prevent the dialog once per session
                        }
                    }

                    // With a forced update, every command stops after the dialog, whatever the
                    // user answered.
                    if (ForceUpdate)
                    {
                        return;
                    }
                }
                // Only TrackChanges sets this flag in the switch below, and it stays true until
                // something assigns false. Every other command is dispatched without setting it.
                if (IsRunningACommand)
                {
                    log.Info("There is a command already running");
                    ShowCommandIsRunningDialog();
                }
                else
                {
                    // Matching is exact and case-sensitive. Unrecognized names reach
                    // UnknownOperation, which does nothing.
                    switch (cmd)
                    {
                        case "SignIn":
                            SignIn();
                            break;
                        case "SignOut":
                            SignOut();
                            break;
                        case "SentencePalette":
                            OpenSentencePalette();
                            break;
                        case "CheckDocument":
                            CheckDocument();
                            break;
                        case "CheckParagraph":
                            CheckParagraph();
                            break;
                        case "TrackChanges":
                            this.IsRunningACommand = true;
                            TrackChanges();
                            break;
                        case "Paraphrase":
                            Paraphrase();
                            break;
                        case "TitleGenerator":
                            OpenTitleGenerator();
                            break;
                        case "Paraphraser":
                            OpenParaphraser();
                            break;
                        default:
                            UnknownOperation();
                            break;
                    }
                    log.Info("Command ran successfully");
                }
            }
        }

        /*
         * The command Sign In
         * Opens the Soltarex Taskpane and 
         * shows Soltarex in it
         */
        private void SignIn()
        {
            // Shows the pane before asking the control to show its content.
            ActiveTaskPane.Visible = true;
            ((TaskpaneUserControl)ActiveTaskPane.Control).ShowSoltarex();
        }

        /*
         * The command Sign Out
         * Logs the user out through the Taskpane
         */
        private void SignOut()
        {
            ((TaskpaneUserControl)ActiveTaskPane.Control).Logout();
        }

        /*
         * The command Check Document
         * This command calls the action to check the document in the Taskpane
         * and opens it
         */
        private void CheckDocument()
        {
            // The pane is hidden, the check is started and the pane is shown again, in that order.
            // Each step needs an active pane.
            CloseTaskPane();
            ((TaskpaneUserControl)ActiveTaskPane.Control).CheckDocument();
            ActiveTaskPane.Visible = true;
        }

        /*
         * The command Check Current Paragraph
         * This command checks the current paragraph selected in word,
         * by default its the paragraph where the cursor is
         */
        private void CheckParagraph()
        {
            CloseTaskPane();
            ((TaskpaneUserControl)ActiveTaskPane.Control).CheckParagraph();
            ActiveTaskPane.Visible = true;
        }

        /*
         * The command Track Changes
         * Starts tracking changes in the Taskpane
         * and shows the dialog to cancel the command
         */
        private void TrackChanges()
        {
            // ShowCancelCommandDialog is modal, so this method and RunCommand block until that
            // dialog is closed, for example through CloseCommandDialog.
            CloseTaskPane();
            ((TaskpaneUserControl)ActiveTaskPane.Control).TrackChangesStart();

            this.ShowCancelCommandDialog();

        }

        /*
         * The command Paraphrase Sentence
         */
        private void Paraphrase()
        {
            CloseTaskPane();
            ((TaskpaneUserControl)ActiveTaskPane.Control).Paraphrase(ParaphraseLevel);
        }

        /*
         * MessageBx shown when there's an Update available
         */
        private DialogResult ShowUpdateSoltarexDialog()
        {
            // Reuses one form across calls. Reset passes the current forced state before each
            // modal display.
            this.updateSoltarex.Reset(ForceUpdate);
            return this.updateSoltarex.ShowDialog();
        }

        /*
         * MessageBox shown when the Track Changes is running
         */
        public void ShowCancelCommandDialog()
        {
            // A new form is made each time and the field keeps only the latest, so
            // CloseCommandDialog closes only the most recent dialog.
            this.cancelCommand = new FormCancelCommand();
            this.cancelCommand.ShowDialog();
        }

        /*
        * The command is close
        */
        public void CloseCommandDialog()
        {
            if (this.cancelCommand != null)
            {
                this.cancelCommand.Close();
            }
        }

        /*
         * MessageBox shown when a command is running already in word
         */
        private void ShowCommandIsRunningDialog()
        {
            MessageBox.Show("Please wait one moment as Soltarex finishes processing your text.");
        }

        /*
         * Show quota is exceeded dialog
         */
        public void ShowQuotaIsExceedDialog()
        {
            MessageBox.Show("This account has exceeded the maximum number of requests per day. Request an increase at help@textcheck.example.");
        }

        /*
         * MessageBox shown when there's an unexpected error
         */
        public void ShowUnexpectedErrorDialog()
        {
            MessageBox.Show("An unexpected error has occurred. Please contact us at help@textcheck.example.");
        }

        /*
         * MessageBox shown when Browser Environment is not loaded
         */
        private void ShowHasNoRightPermissionDialog(string path)
        {
            MessageBox.Show("Soltarex needs write permissions on the folder: " + path + " \n\n Please check the folder security settings and restart Word.", "Error - Insufficient permissions");
        }

        /// <summary>
        /// The limits only appear in the message text. With the defaults the message says between
        /// 40 and 200 characters.
        /// </summary>
        public void ShowParaphraserInstructionsDialog(int minLength = 40, int maxLength = 200)
        {
            MessageBox.Show("Something went wrong.\nPlease make sure you have selected one sentence, which is between " +
                minLength + " and " + maxLength + " characters long and in English.");
        }

        private void UnknownOperation()
        {
        }

        public void Log(string text)
        {
            log.Info(text);
        }

        /*
         * User configuration
         * Whether the stats button should be shown or not
         */
        public class UserConfig
        {
            /// <summary>
            /// ToString serializes the object to JSON, for example {"ShowStatsButton":false}.
            /// </summary>
            public bool ShowStatsButton { get; set; }

            public override string ToString() => JsonConvert.SerializeObject(this);
        }

        public class PremiumStatus
        {
            public bool isPremium { get; set; }
            public bool isPaid { get; set; }

            /// <summary>
            /// log.Info(currentStatus) in IsTheUserPremium relies on this override to write the
            /// status as JSON, for example {"isPremium":true,"isPaid":false}.
            /// </summary>
            public override string ToString() => JsonConvert.SerializeObject(this);
        }

        #region VSTO generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InternalStartup()
        {
            // Wires the handlers before OnStartup raises Startup. FinishInitialization calls these
            // two methods in that order.
            this.Startup += new System.EventHandler(ThisAddIn_Startup);
            this.Shutdown += new System.EventHandler(ThisAddIn_Shutdown);
        }

        #endregion

        [System.Diagnostics.DebuggerNonUserCode()]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        public ThisAddIn(Microsoft.Office.Tools.Word.ApplicationFactory factory, System.IServiceProvider serviceProvider) : 
                base(factory, serviceProvider, "AddIn", "ThisAddIn")
        {
            // Runs before Initialize. InitializeControls depends on Globals.Factory already being
            // set here, and a second instance would throw from the Globals setter.
            Globals.Factory = factory;
        }

        [System.Diagnostics.DebuggerNonUserCode()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "17.0.0.0")]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        protected override void Initialize() {
            base.Initialize();
            // Application is obtained before the add-in registers itself globally and before
            // controls and data are initialized.
            this.Application = this.GetHostItem<Microsoft.Office.Interop.Word.Application>(typeof(Microsoft.Office.Interop.Word.Application), "Application");
            Globals.ThisAddIn = this;
            global::System.Windows.Forms.Application.EnableVisualStyles();
            // Cached data is filled first, and then InitializeControls creates the pane and tag
            // collections through the factory.
            this.InitializeCachedData();
            this.InitializeControls();
            this.InitializeComponents();
            this.InitializeData();
        }

        [System.Diagnostics.DebuggerNonUserCode()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "17.0.0.0")]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        protected override void FinishInitialization()
        {
            // Events must be hooked before OnStartup runs. Otherwise ThisAddIn_Startup would not
            // run.
            this.InternalStartup();
            this.OnStartup();
        }

        [System.Diagnostics.DebuggerNonUserCode()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "17.0.0.0")]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        protected override void InitializeDataBindings()
        {
            // Begin and End bracket data binding. BindToData has an empty body.
            this.BeginInitialization();
            this.BindToData();
            this.EndInitialization();
        }

        [System.Diagnostics.DebuggerNonUserCode()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "17.0.0.0")]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        private void InitializeCachedData()
        {
            // A null DataHost means there is no cached data to fill. Filling also requires the
            // host's cache to be initialized.
            if ((this.DataHost == null))
            {
                return;
            }
            if (this.DataHost.IsCacheInitialized)
            {
                this.DataHost.FillCachedData(this);
            }
        }

        [System.Diagnostics.DebuggerNonUserCode()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "17.0.0.0")]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        private void InitializeData()
        {
        }

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "17.0.0.0")]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        [System.Diagnostics.DebuggerNonUserCode()]
        private void BindToData()
        {
        }

        [System.Diagnostics.DebuggerNonUserCode()]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        private void StartCaching(string MemberName)
        {
            // These helpers all go through DataHost and assume it is not null, unlike
            // InitializeCachedData.
            this.DataHost.StartCaching(this, MemberName);
        }

        [System.Diagnostics.DebuggerNonUserCode()]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        private void StopCaching(string MemberName)
        {
            this.DataHost.StopCaching(this, MemberName);
        }

        [System.Diagnostics.DebuggerNonUserCode()]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        private bool IsCached(string MemberName)
        {
            return this.DataHost.IsCached(this, MemberName);
        }

        [System.Diagnostics.DebuggerNonUserCode()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "17.0.0.0")]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        private void BeginInitialization()
        {
            // Starts initialization on the add-in and both collections. EndInitialization ends
            // them in reverse order.
            this.BeginInit();
            this.CustomTaskPanes.BeginInit();
            this.VstoSmartTags.BeginInit();
        }

        [System.Diagnostics.DebuggerNonUserCode()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "17.0.0.0")]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        private void EndInitialization()
        {
            this.VstoSmartTags.EndInit();
            this.CustomTaskPanes.EndInit();
            this.EndInit();
        }

        [System.Diagnostics.DebuggerNonUserCode()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "17.0.0.0")]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        private void InitializeControls()
        {
            // Both collections belong to this add-in. OnShutdown disposes them before base
            // shutdown runs.
            this.CustomTaskPanes = Globals.Factory.CreateCustomTaskPaneCollection(null, null, "CustomTaskPanes", "CustomTaskPanes", this);
            this.VstoSmartTags = Globals.Factory.CreateSmartTagCollection(null, null, "VstoSmartTags", "VstoSmartTags", this);
        }

        [System.Diagnostics.DebuggerNonUserCode()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "17.0.0.0")]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        private void InitializeComponents()
        {
        }

        [System.Diagnostics.DebuggerNonUserCode()]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        private bool NeedsFill(string MemberName)
        {
            return this.DataHost.NeedsFill(this, MemberName);
        }

        [System.Diagnostics.DebuggerNonUserCode()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "17.0.0.0")]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        protected override void OnShutdown()
        {
            ((System.IDisposable)(this.VstoSmartTags)).Dispose();
            ((System.IDisposable)(this.CustomTaskPanes)).Dispose();
            // The task pane and tag collections are disposed first, and then the base shutdown
            // runs.
            base.OnShutdown();
        }
    }
}
