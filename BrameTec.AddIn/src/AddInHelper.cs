/*
 * Exposes a set of short entry points to COM callers and forwards each one to the add-in's shared
 * state on Globals.ThisAddIn or to the DocumentHelper of the active task pane's
 * TaskpaneUserControl. Many setters change a field on ThisAddIn and then call RenderSoltarexRibbon
 * so the ribbon shows the new value. Document calls cast ActiveTaskPane.Control to
 * TaskpaneUserControl on every call, so they need an active pane that holds that control. Cache
 * calls pass the held Document to CacheHelper under the fixed keys "Suggestions" and
 * "UserChoices". Track-changes runs are coordinated through ThisAddIn flags: QuotaExceeded sets
 * them, IsTrackChangesCancelled consumes and resets them, and EndTrackChanges clears them.
 */
using System;
using Microsoft.Office.Interop.Word;
using Microsoft.Office.Tools.Ribbon;
using System.Windows.Forms;
using log4net;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using BrameTec.Helper;
using System.Security.Permissions;


namespace BrameTec.AddIn
{
    /// <summary>
    /// ComVisible makes the public members reachable from COM, and the FullTrust demand requires
    /// every caller in the stack to hold full trust.
    /// </summary>
    [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
    [ComVisible(true)]
    public class AddInHelper
    {

        /// <summary>
        /// // We need to wrap Word APP events beacuse we can't send COM objects from Word Events on TaskPane
        ///// https://support.microsoft.com/en-au/help/302902/how-to-raise-events-from-an-addin-to-an-excel-application-with-visual-studio-.net-in-visual-c
        /// </summary>
        public Document Document { get; set; }

        public AddInHelper(Document wordDocument)
        {
            // A null document leaves Document unset, so the cache methods below would pass null on
            // to CacheHelper.
            if (wordDocument != null)
            {
                Document = wordDocument;
            }
        }

        public void Log(string text)
        {


        }

        public void LogFile(string text) => Globals.ThisAddIn.Log(text);

        public void SetUserEmail(string userEmail)
        {
            Globals.ThisAddIn.UserEmail = userEmail;
        }

        public void SetLastSkippedVersion(string lastSkippedVersion)
        {
            // The version string is not stored here; ThisAddIn decides what to do with it.
            Globals.ThisAddIn.CheckLastSkippedVersion(lastSkippedVersion);
        }

        /// <summary>
        /// Because this is async void, the COM caller gets control back at the first await and can
        /// neither await completion nor catch exceptions thrown after it.
        /// </summary>
        public async void UserSignedIn(string origin = "", bool checkAccountStatus = true)
        {
            Globals.ThisAddIn.IsLogged = true;
            Globals.ThisAddIn.CloseTaskPane();
            var userControl = (TaskpaneUserControl)Globals.ThisAddIn.ActiveTaskPane.Control;
            // With checkAccountStatus false, the premium lookup, cache load and sign-in tracking
            // are skipped, but the ribbon and language feedback are still refreshed.
            if (checkAccountStatus)
            {
                var accountStatus = await Globals.ThisAddIn.IsTheUserPremium();
                // A null result leaves the previous AccountStatus in place and skips both the
                // cache load and the tracking.
                if (accountStatus != null)
                {
                    Globals.ThisAddIn.AccountStatus = accountStatus;
                    userControl.LoadCache(Globals.ThisAddIn.AccountStatus.isPremium);
                    userControl.TrackSignIn(origin, Globals.ThisAddIn.UserEmail, Globals.ThisAddIn.AccountStatus);
                }
            }
            // The ribbon is rendered after AccountStatus has been updated, so it already reflects
            // the new premium state.
            Globals.ThisAddIn.RenderSoltarexRibbon();
            var languageFeedback = Globals.ThisAddIn.LanguageFeedback;
            userControl.UpdateLanguageFeedback(languageFeedback);
        }

        public void SetAccountStatus(bool isPremium = false, bool isPaid = false)
        {
            // The existing AccountStatus object is changed in place, so it must already be
            // non-null when this runs.
            Globals.ThisAddIn.AccountStatus.isPremium = isPremium;
            Globals.ThisAddIn.AccountStatus.isPaid = isPaid;
            Globals.ThisAddIn.RenderSoltarexRibbon();
        }

        public void SetUserConfig(bool showStatsButton)
        {
            // The whole Config is replaced, so any other UserConfig members fall back to their
            // defaults.
            Globals.ThisAddIn.Config = new ThisAddIn.UserConfig { ShowStatsButton = showStatsButton };
            Globals.ThisAddIn.RenderSoltarexRibbon();
        }


        public void SetSpellingMode(string spellingMode)
        {
            Globals.ThisAddIn.SpellingMode = spellingMode;
            Globals.ThisAddIn.RenderSoltarexRibbon();
        }


        public void UserSignedOut()
        {
            Globals.ThisAddIn.IsLogged = false;
            Globals.ThisAddIn.IsDevelopmentMode = false;
            // SetAccountStatus renders the ribbon once, and the later render sees the cleared
            // email, the zero suggestion count and the reset spelling mode.
            SetAccountStatus(false, false);
            Globals.ThisAddIn.UserEmail = "";
            Globals.ThisAddIn.NumberOfPremiumSuggestions = 0;
            Globals.ThisAddIn.SpellingMode = "british";
            Globals.ThisAddIn.RenderSoltarexRibbon();
            Globals.ThisAddIn.CloseTaskPane();
        }

        public void InsertSentence(string sentence)
        {
            var userControl = (TaskpaneUserControl)Globals.ThisAddIn.ActiveTaskPane.Control;
            // The sentence is inserted before the palette closes, so it is placed into the
            // document while the palette is still open.
            userControl.DocumentHelper.InsertSentenceFromSentencePalette(sentence);
            Globals.ThisAddIn.CloseSentencePalette();
        }

        /// <summary>
        /// Each key is a fixed string, and the entry is stored against the Document passed to the
        /// constructor.
        /// </summary>
        public void SetSuggestionsCache(string suggestions) => CacheHelper.SetCache(Document, "Suggestions", suggestions);
        public void SetUserChoicesCache(string userChoices) => CacheHelper.SetCache(Document, "UserChoices", userChoices);

        public string GetSuggestionsCache() => CacheHelper.GetCache(Document, "Suggestions");

        public string GetUserChoicesCache() => CacheHelper.GetCache(Document, "UserChoices");


        /// <summary>
        /// The selected flag is passed straight through, and the result is the string built by
        /// DocumentHelper.
        /// </summary>
        public string GetParagrahps(bool selected)
        {
            var userControl = (TaskpaneUserControl)Globals.ThisAddIn.ActiveTaskPane.Control;
            return userControl.DocumentHelper.GetParagraphs(selected);
        }

        public string SearchSuggestionContextInParagraph(string uuid, string sentence, string suggestionContext)
        {
            var userControl = (TaskpaneUserControl)Globals.ThisAddIn.ActiveTaskPane.Control;
            // The uuid names the paragraph, and the result is whatever string DocumentHelper
            // returns for the match.
            return userControl.DocumentHelper.SearchSuggestionContextInParagraph(uuid, sentence, suggestionContext);
        }

        public void SearchSentenceInParagraph(string uuid, string sentence)
        {
            var userControl = (TaskpaneUserControl)Globals.ThisAddIn.ActiveTaskPane.Control;
            userControl.DocumentHelper.SearchSentenceInParagraph(uuid, sentence);
        }

        /// <summary>
        /// Iterates through all the words in a selected paragraph and select the first one
        /// matching the word and current selection.
        /// </summary>
        /// <param name="uuid">A unique identifier of the paragraph.</param>
        /// <param name="word">The text of the suggestion.</param>
        public void SearchSuggestionInContext(string uuid, string word)
        {
            var userControl = (TaskpaneUserControl)Globals.ThisAddIn.ActiveTaskPane.Control;
            userControl.DocumentHelper.SearchSuggestionInContext(uuid, word);
        }

        /// <summary>
        /// Replaces inside the range of a word a target (the query to replace) by a text
        /// Only works if the query is selected.
        /// </summary>
        /// <param name="uuid">A unique identifier of the paragraph.</param>
        /// <param name="target">Text or HTML wrapped in a <to> tag.</param>
        /// <param name="word">Text or HTML wrapped in a <wordFeedback> tag.</param>
        public void ReplaceText(string uuid, string target, string word, bool withTrackChanges = false)
        {
            var userControl = (TaskpaneUserControl)Globals.ThisAddIn.ActiveTaskPane.Control;
            var helper = userControl.DocumentHelper;
            // withTrackChanges defaults to false, so a plain replacement is done unless the caller
            // asks for tracked changes.
            helper.ReplaceText(uuid, target, word, withTrackChanges);
        }

        /// <summary>
        /// Replaces the text with another text
        /// </summary>
        /// <param name="originalText">Text or HTML wrapped in a <originalText> tag.</param>
        /// <param name="newText">Text or HTML wrapped in a <newText> tag.</param>
        public void ReplaceSelectedText(string originalText, string newText)
        {
            // The command dialog closes first, and a false result from the replacement then opens
            // the unexpected-error dialog in its place.
            Globals.ThisAddIn.CloseCommandDialog();
            var helper = ((TaskpaneUserControl)Globals.ThisAddIn.ActiveTaskPane.Control).DocumentHelper;
            if (!helper.ReplaceSelectedText(originalText, newText))
            {
                Globals.ThisAddIn.ShowUnexpectedErrorDialog();
            }
        }

        public void ShowParaphraserInstructions()
        {
            Globals.ThisAddIn.CloseCommandDialog();
            // The shortest and longest sentence, in characters, that the message asks for.
            Globals.ThisAddIn.ShowParaphraserInstructionsDialog(40, 200);
        }

        public void EndTrackChanges()
        {
            // The run flags and the paragraph index go back to zero before the UI closes, so a new
            // run starts from the first paragraph.
            Globals.ThisAddIn.IsRunningTrackChanges = false;
            Globals.ThisAddIn.IsRunningACommand = false;
            Globals.ThisAddIn.TrackChangesCurrentParagraph = 0;
            Globals.ThisAddIn.CloseTaskPane();
            Globals.ThisAddIn.CloseCommandDialog();
            var helper = ((TaskpaneUserControl)Globals.ThisAddIn.ActiveTaskPane.Control).DocumentHelper;
            // DocumentHelper puts back the user name and the track-changes setting after the run
            // is over.
            helper.RestoreUsername();
            helper.RestoreTrackChangesEnable();
        }

        public void TrackChangesNextParagraph()
        {
            var userControl = (TaskpaneUserControl)Globals.ThisAddIn.ActiveTaskPane.Control;
            // Moving to the next paragraph is handled by the control itself, not by its
            // DocumentHelper.
            userControl.TrackChangesNextParagraph();
        }

        public string GetVSTOVersion() => Globals.ThisAddIn.VSTOVersion;

        public void SaveToken(string token)
        {
            Globals.ThisAddIn.IDToken = token;
            // The token is stored before the ribbon is rendered, so the render can read it.
            Globals.ThisAddIn.RenderSoltarexRibbon();
        }

        public void SetNumberOfPremiumSuggestions(int numberOfPremiumSuggestions)
        {
            Globals.ThisAddIn.NumberOfPremiumSuggestions = numberOfPremiumSuggestions;
            Globals.ThisAddIn.RenderSoltarexRibbon();
        }

        /// <summary>
        /// The "{}" defaults send empty JSON objects when no parameters are given.
        /// </summary>
        public void SendMetric(string eventType, string eventParams = "{}", string userParams = "{}")
        {
            var userControl = (TaskpaneUserControl)Globals.ThisAddIn.ActiveTaskPane.Control;
            userControl.SendMetric(eventType, eventParams, userParams);
        }

        public bool IsTrackChangesCancelled()
        {
            // This is a read-and-clear flag: after QuotaExceeded sets it during a run, the first
            // call returns true, closes the dialog and clears both flags, and a second call
            // returns false until the flag is set again.
            var isTrackChangesCancelled = Globals.ThisAddIn.IsTrackChangesCancelled;
            if (isTrackChangesCancelled)
            {
                Globals.ThisAddIn.CloseCommandDialog();
                Globals.ThisAddIn.IsTrackChangesCancelled = false;
                Globals.ThisAddIn.IsRunningTrackChanges = false;
            }
            return isTrackChangesCancelled;
        }

        public void QuotaExceeded()
        {
            // A cancellation is only requested while a track-changes run is active, and the run
            // sees it on its next IsTrackChangesCancelled poll.
            if (Globals.ThisAddIn.IsRunningTrackChanges)
            {
                Globals.ThisAddIn.IsTrackChangesCancelled = true;
            }
            // Premium accounts get the generic error dialog, and all other accounts get the quota
            // dialog.
            if (Globals.ThisAddIn.AccountStatus.isPremium)
            {
                Globals.ThisAddIn.ShowUnexpectedErrorDialog();
            } else
            {
                Globals.ThisAddIn.ShowQuotaIsExceedDialog();
            }
        }

        public void UnexpectedError()
        {
            Globals.ThisAddIn.CloseCommandDialog();
            Globals.ThisAddIn.ShowUnexpectedErrorDialog();
        }

        /// <summary>
        /// This and the GoTo methods below each forward one navigation request to ThisAddIn.
        /// </summary>
        public void GoToGuide()
        {
            Globals.ThisAddIn.ShowGuide();
        }

        public void GoToHome()
        {
            Globals.ThisAddIn.ShowAbout();
        }

        public void GoToPremium()
        {
            Globals.ThisAddIn.ShowPremium();
        }

        public void GoToMySoltarex()
        {
            Globals.ThisAddIn.ShowMyAccount();
        }

        public void GoToURL(string url)
        {
            Globals.ThisAddIn.OpenWeb(url);
        }
    }
}
