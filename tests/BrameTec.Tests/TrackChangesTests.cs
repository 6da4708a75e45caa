/*
 * Runs the track-changes pass, in which the page asks for paragraphs one at a time and replaces
 * text while Word tracks revisions. The tests check how the pass is cancelled, cut short by quota
 * and ended. StartPass sets a user name, signs in and starts the pass, which shows a dialog and
 * turns tracking on. Each test ends with EndTrackChanges so the flags and the document go back to
 * how they were.
 */
using System.Linq;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BrameTec.Tests
{
    public class TrackChangesTests : Session
    {
        private static JToken NextParagraph()
        {
            var script = Scripts(Run("page TrackChangesNextParagraph")).Single();
            // The answer is one script whose argument is a JSON string holding a JSON array. The
            // prefix and closing ); are stripped and the string decoded, then the array is parsed.
            // Its first element, or null when the array is empty, is the paragraph.
            return JArray.Parse(JToken.Parse(script.Substring("trackChangesNextParagraph(".Length).TrimEnd(';', ')')).Value<string>()).FirstOrDefault();
        }

        private static bool CancelDialogOpen => Application.OpenForms.OfType<BrameTec.AddIn.FormCancelCommand>().Any(form => form.Visible);

        private static Microsoft.Office.Interop.Word.Document StartPass(params string[] paragraphs)
        {
            // Known user info: revisions show another author, while these values must be back
            // after each replace.
            Host.Word.UserName = "Alice Smith";
            Host.Word.UserInitials = "AS";
            var document = Open(paragraphs);
            SignIn();
            var printed = Run("click runTrackChangesBtn");
            Assert.Contains("trackChangesStart();", Scripts(printed));
            Assert.Contains("dialog \"Soltarex\": Soltarex is tracking changes in your document.", printed);
            return document;
        }

        [Fact]
        public void APassHandsEveryParagraphToThePageRecordsSoltarexEditsAndEndsAsItBegan()
        {
            var document = StartPass("First line here.", "Second line here.", "Third line here.");
            Assert.True(AddIn.IsRunningACommand && AddIn.IsRunningTrackChanges && document.TrackRevisions);

            var first = NextParagraph();
            Assert.Equal("First line here.\r", (string)first["text"]);
            var context = Page("SearchSuggestionContextInParagraph \"" + first["uuid"] + "\" \"\" \"line here\"");
            // With the trailing true argument the replace shows up below as a tracked deletion and
            // insertion.
            Run("page ReplaceText \"" + context + "\" \"here\" \"there\" true");
            // A 256-character replacement makes Word throw a COMException, which is printed as an
            // error. The user info is still restored after the failure.
            Assert.Contains("error: COMException", Run("page ReplaceText \"" + context + "\" \"there\" \"" + new string('x', 256) + "\" true"));
            Assert.Equal(new[] { "Alice Smith", "AS" }, new[] { Host.Word.UserName, Host.Word.UserInitials });
            Assert.False(Host.Word.Options.UseLocalUserInfo);
            var text = Run("text");
            Assert.Contains("First line there.\nSecond line here.", text);
            Assert.Contains("revision by Soltarex: deleted \"here\"", text);
            Assert.Contains("revision by Soltarex: inserted \"there\"", text);

            Assert.Equal("Second line here.\r", (string)NextParagraph()["text"]);
            Assert.Equal("Third line here.\r", (string)NextParagraph()["text"]);
            // After the third paragraph the array is empty, so NextParagraph gives null.
            Assert.Null(NextParagraph());

            // Ending turns tracking off, clears the three flags, resets the paragraph counter to 0
            // and closes the cancel dialog.
            Run("page EndTrackChanges");
            Assert.False(AddIn.IsRunningACommand || AddIn.IsRunningTrackChanges || AddIn.IsTrackChangesCancelled || document.TrackRevisions);
            Assert.Equal(0, AddIn.TrackChangesCurrentParagraph);
            Assert.False(CancelDialogOpen);
            Assert.Equal("Alice Smith", Host.Word.UserName);
        }

        [Fact]
        public void CancellingFromTheDialogIsAnsweredOnceAndStopsThePass()
        {
            StartPass("Only line.");

            // IsTrackChangesCancelled answers true once and then false, so the page sees the
            // cancel a single time.
            Assert.Contains("pressed \"Cancel\"", Run("press Cancel"));

            Assert.Equal("true", Page("IsTrackChangesCancelled"));
            Assert.False(AddIn.IsRunningTrackChanges);
            Assert.Equal("false", Page("IsTrackChangesCancelled"));
            Run("page EndTrackChanges");
        }

        [Fact]
        public void QuotaExceededDuringAPassCancelsItAndTellsAnUnpaidUserOfTheQuota()
        {
            StartPass("Only line.");

            // An unpaid user gets the quota message and the pass is marked cancelled.
            Assert.Contains("exceeded the maximum number of requests", Run("page QuotaExceeded"));
            Run("press OK");
            Assert.True(AddIn.IsTrackChangesCancelled);

            // Setting isPremium directly changes the message without a new status from the server.
            AddIn.AccountStatus.isPremium = true;
            Assert.Contains("An unexpected error has occurred", Run("page QuotaExceeded"));
            Run("press OK");
            Run("page EndTrackChanges");
        }

        [Fact]
        public void AnyOtherCommandDuringAPassOnlyAsksToWait()
        {
            StartPass("Only line.");

            // While a pass runs, another command only shows the wait dialog and sends no script.
            var printed = Run("click runCheckDocumentBtn");
            Run("press OK");

            Assert.Contains("Please wait one moment", printed);
            Assert.DoesNotContain("checkDocument();", Scripts(printed));
            Run("page EndTrackChanges");
        }
    }
}
