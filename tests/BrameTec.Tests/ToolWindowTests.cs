/*
 * Opens the sentence palette, title generator and paraphraser tool windows from the ribbon and
 * calls their pages' host methods. Shown reports whether any open form of the given type is
 * visible. Opening one tool hides the others, and Session.Dispose hides every window holding a
 * WebView2 when a test ends.
 */
using System.Linq;
using System.Windows.Forms;
using BrameTec.AddIn;
using Xunit;

namespace BrameTec.Tests
{
    public class ToolWindowTests : Session
    {
        private static bool Shown<T>() where T : Form => Application.OpenForms.OfType<T>().Any(form => form.Visible);

        private static string Selected => Host.Word.Selection.Text;

        [Fact]
        public void ThePalettesPageInsertsASentenceAfterTheSelectionAndSelectsIt()
        {
            var document = Open("First sentence. Last sentence.");
            SignIn();
            // Offsets 0 to 15 select First sentence., so the insertion goes right after it.
            Run("select 0 15");

            Assert.Contains("sendMetric(\"open_sentence_palette\", \"{}\", \"{}\");", Scripts(Run("click openSentencePaletteBtn")));
            Assert.True(Shown<FormSentencePaletteWebview>());
            // The inserted text keeps its leading space, becomes the new selection, and the
            // palette hides.
            Run("page InsertSentence \" A new sentence.\"");

            Assert.Equal("First sentence. A new sentence. Last sentence.\r", document.Content.Text);
            Assert.Equal(" A new sentence.", Selected);
            Assert.False(Shown<FormSentencePaletteWebview>());
        }

        [Fact]
        public void OnlyOneToolWindowIsOpenAtATime()
        {
            Open("A paragraph.");
            SignIn();

            Assert.Contains("sendMetric(\"open_title_generator\", \"{}\", \"{}\");", Scripts(Run("click openTitleGeneratorBtn")));
            Assert.True(Shown<FormTitleGeneratorWebview>());
            Assert.Contains("sendMetric(\"open_paraphraser\", \"{}\", \"{}\");", Scripts(Run("click openParaphraserBtn")));
            Assert.True(Shown<FormParaphraserWebview>());
            Assert.False(Shown<FormTitleGeneratorWebview>());
            Run("click openSentencePaletteBtn");
            Assert.False(Shown<FormParaphraserWebview>());
            Run("click openTitleGeneratorBtn");
            Assert.False(Shown<FormSentencePaletteWebview>());
        }

        [Fact]
        public void TheParaphrasersPageReplacesTheSelectedSentenceOrSaysWhatWentWrong()
        {
            var document = Open("Keep this. The cat sat on the mat. Keep that.");
            SignIn();
            Run("click openParaphraserBtn");
            // Offsets 11 to 34 cover exactly The cat sat on the mat.; the page's old text still
            // matches though it carries surrounding spaces.
            Run("select 11 34");

            Run("page ReplaceSelectedText \" The cat sat on the mat. \" \"The cat rested on the rug.\"");
            Assert.Equal("Keep this. The cat rested on the rug. Keep that.\r", document.Content.Text);
            Assert.Equal("The cat rested on the rug.", Selected);

            // Old text that does not match the selection brings up the unexpected-error dialog.
            Assert.Contains("An unexpected error has occurred", Run("page ReplaceSelectedText \"A dog barked.\" \"A dog howled.\""));
            Run("press OK");
            // The instructions dialog states the 40 to 200 character range.
            Assert.Contains("between 40 and 200 characters", Run("page ShowParaphraserInstructions"));
            Run("press OK");
        }
    }
}
