using System.Linq;
using Microsoft.Office.Interop.Word;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BrameTec.Tests
{
    public class CheckingTests : Session
    {
        private const string First = "The quick brown fox jumps over the lazy dog. It was a sunny day.";
        private const string WithFootnote = "A footnote sits here\u0002 in this sentence about cats\u0002 and dogs.";
        private const string Last = "Last paragraph with some words.";

        /// <summary>
        /// The flag chooses between every paragraph and only those under the selection. The answer
        /// is parsed as a JSON array of objects.
        /// </summary>
        private static JArray Paragraphs(bool selected) => JArray.Parse(Page("GetParagrahps " + (selected ? "true" : "false")));

        /// <summary>
        /// Quotes the uuid so the host's command parser takes it as one argument.
        /// </summary>
        private static string Uuid(JArray paragraphs, int index) => "\"" + (string)paragraphs[index]["uuid"] + "\"";

        private static string Selected => Host.Word.Selection.Text;

        private Document OpenSignedIn()
        {
            // The empty second paragraph lets the tests check that empty paragraphs are left out
            // of the list.
            var document = Open(First, "", WithFootnote, Last);
            SignIn();
            return document;
        }

        [Fact]
        public void CheckDocumentAsksThePageWhichGetsEveryNonEmptyParagraphWithoutFootnoteMarks()
        {
            var document = OpenSignedIn();
            var view = document.ActiveWindow.View;
            // Snapshot of the revision view settings, compared after the read to show that
            // collecting paragraphs leaves them as they were.
            var before = new object[] { view.ShowInsertionsAndDeletions, view.ShowRevisionsAndComments, view.RevisionsMode, view.MarkupMode, view.RevisionsView };

            Assert.Contains("checkDocument();", Scripts(Run("click runCheckDocumentBtn")));
            Assert.True(AddIn.ActiveTaskPane.Visible);
            var paragraphs = Paragraphs(false);

            // The footnote marks are gone from the text, each entry ends in \r, and the empty
            // paragraph is absent.
            Assert.Equal(new[] { First + "\r", "A footnote sits here in this sentence about cats and dogs.\r", Last + "\r" }, paragraphs.Select(p => (string)p["text"]));
            // Each entry has exactly the text and uuid properties, in that order.
            Assert.All(paragraphs, p => Assert.Equal(new[] { "text", "uuid" }, ((JObject)p).Properties().Select(property => property.Name)));
            Assert.Equal(before, new object[] { view.ShowInsertionsAndDeletions, view.ShowRevisionsAndComments, view.RevisionsMode, view.MarkupMode, view.RevisionsView });
        }

        [Fact]
        public void CheckParagraphAsksThePageWhichGetsOnlyTheParagraphsThatTheSelectionTouches()
        {
            OpenSignedIn();
            // The first paragraph is 64 characters plus \r (offsets 0 to 64), and the empty one
            // takes offset 65. So the range 60 to 70 runs from the first paragraph into the
            // footnote paragraph.
            Run("select 60 70");

            Assert.Contains("checkParagraph();", Scripts(Run("click runCheckParagraphBtn")));

            Assert.Equal(new[] { First + "\r", "A footnote sits here in this sentence about cats and dogs.\r" }, Paragraphs(true).Select(p => (string)p["text"]));
            // A collapsed selection at 70 still touches one paragraph.
            Run("select 70 70");
            Assert.Single(Paragraphs(true));
        }

        [Fact]
        public void ASuggestionIsFoundByItsSentenceAndContextThenReplaced()
        {
            var document = OpenSignedIn();
            var paragraph = Uuid(Paragraphs(false), 0);

            Run("page SearchSentenceInParagraph " + paragraph + " \"It was a sunny day.\"");
            Assert.Equal("It was a sunny day.", Selected);
            // Both context ids are taken before any edit. Each is quoted so it can be passed back
            // as an argument.
            var context = "\"" + Page("SearchSuggestionContextInParagraph " + paragraph + " \"\" \"the lazy dog\"") + "\"";
            var later = "\"" + Page("SearchSuggestionContextInParagraph " + paragraph + " \"\" \"a sunny day\"") + "\"";
            Run("page SearchSuggestionInContext " + context + " \"lazy\"");
            Assert.Equal("lazy", Selected);

            // Replacing lazy with longer text shifts the rest of the paragraph. The later context
            // still finds sunny at 230, so an id stays usable after an earlier edit in the same
            // paragraph.
            Run("page ReplaceText " + context + " \"lazy\" \"very sleepy\"");
            Assert.Equal("very sleepy", Selected);
            Run("page ReplaceText " + later + " \"sunny\" \"rainy\"");

            Assert.StartsWith("The quick brown fox jumps over the very sleepy dog. It was a rainy day.\r", document.Content.Text);
            Assert.Equal("rainy", Selected);
            // A phrase that is not in the paragraph gives an empty context id.
            Assert.Equal("", Page("SearchSuggestionContextInParagraph " + paragraph + " \"\" \"a purple cow\""));
        }

        [Fact]
        public void SearchesMatchCaseAndWholeWordsAndCutLongSentences()
        {
            // 25 repeats of a 13-character sentence make 325 characters, more than the 254 the
            // search keeps.
            var longSentence = string.Concat(Enumerable.Repeat("Words go on. ", 25));
            Open("It was a sunny day, sunny indeed.", longSentence);
            var paragraphs = Paragraphs(false);
            // The selection starts on It, so a search that finds nothing leaves it there.
            Run("select 0 2");

            // Lowercase it fails the case match and sunn is not a whole word, so neither search
            // moves the selection.
            Run("page SearchSentenceInParagraph " + Uuid(paragraphs, 0) + " \"it was a sunny day\"");
            Run("page SearchSentenceInParagraph " + Uuid(paragraphs, 0) + " \"sunn\"");
            Assert.Equal("It", Selected);

            Run("page SearchSentenceInParagraph " + Uuid(paragraphs, 1) + " \"" + longSentence.Trim() + "\"");
            // Only the first 254 characters of the long sentence end up selected.
            Assert.Equal(longSentence.Substring(0, 254), Selected);
        }

        [Fact]
        public void AnUnknownOrStaleContextChangesNothing()
        {
            var document = OpenSignedIn();
            var paragraph = Uuid(Paragraphs(false), 0);
            var context = "\"" + Page("SearchSuggestionContextInParagraph " + paragraph + " \"\" \"lazy dog\"") + "\"";
            // Reading the list again after the context was taken makes that context stale. Neither
            // this context nor an unknown uuid changes the first paragraph.
            Paragraphs(false);

            Run("page ReplaceText " + context + " \"lazy\" \"sleepy\"");
            Run("page ReplaceText \"no-such-uuid\" \"lazy\" \"sleepy\"");

            Assert.StartsWith(First + "\r", document.Content.Text);
        }

        [Fact]
        public void AFootnoteMarkInsideTheTextIsFoundByTheFallBackAndTakenIntoTheRange()
        {
            var document = OpenSignedIn();
            var paragraph = Uuid(Paragraphs(false), 1);

            Run("page SearchSentenceInParagraph " + paragraph + " \"A footnote sits here in this sentence\"");
            Assert.Equal("A footnote sits here\u0002 in this sentence", Selected);

            // This context phrase also spans the mark, so the replace must keep it in place.
            var context = "\"" + Page("SearchSuggestionContextInParagraph " + paragraph + " \"\" \"sits here in\"") + "\"";
            Run("page ReplaceText " + context + " \"sits\" \"stands\"");

            Run("page SearchSentenceInParagraph " + paragraph + " \"cats and\"");
            Assert.Equal("cats\u0002 and", Selected);
            var later = "\"" + Page("SearchSuggestionContextInParagraph " + paragraph + " \"\" \"cats and\"") + "\"";
            Run("page ReplaceText " + later + " \"and\" \"or\"");

            // Both marks survive the two replacements.
            Assert.Contains("A footnote stands here\u0002 in this sentence about cats\u0002 or dogs.\r", document.Content.Text);
        }
    }
}
