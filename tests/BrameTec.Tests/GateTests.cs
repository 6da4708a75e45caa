/*
 * Checks the guards that ribbon commands pass before they run, the language-feedback and
 * spelling-mode buttons, and that an unknown command name is ignored. A blocked command prints a
 * dialog and hands no script to the page. The tests press OK after each dialog before the next
 * command. Mode tests read single lines of the printed ribbon to see labels, visibility and images
 * change.
 */
using System.Linq;
using Xunit;

namespace BrameTec.Tests
{
    public class GateTests : Session
    {
        [Fact]
        public void OnAReadOnlyDocumentEveryCommandOnlyShowsTheReadOnlyMessage()
        {
            // A one-line temp file is opened read-only after an editable document, so the
            // read-only one is active when the buttons are clicked.
            var file = System.IO.Path.GetTempFileName();
            System.IO.File.WriteAllLines(file, new[] { "Read only text." });
            Open("Editable first.");
            SignIn();
            Run("open " + file + " readonly");

            // A checking command and sign-out are both stopped by the same read-only message.
            foreach (var command in new[] { "runCheckDocumentBtn", "signOutBtn" })
            {
                var printed = Run("click " + command);
                Run("press OK");
                Assert.Contains("dialog \"BrameTec\": Document is opened in Read-Only mode.", printed);
                Assert.Empty(Scripts(printed));
            }
        }

        [Fact]
        public void WithoutTheBrowserEnvironmentEveryCommandShowsThePermissionMessage()
        {
            Open("Some text.");
            // The flag is process state shared by every test, so finally restores it even when an
            // assertion fails.
            AddIn.IsBrowserEnviromentLoaded = false;
            try
            {
                var printed = Run("click signInBtn");
                Run("press OK");
                // The permission message names the user data folder that needs write access.
                Assert.Contains("dialog \"Error - Insufficient permissions\": Soltarex needs write permissions on the folder: " + AddIn.UserDataFolderPath, printed);
                Assert.Empty(Scripts(printed));
            }
            finally
            {
                AddIn.IsBrowserEnviromentLoaded = true;
            }
        }

        [Fact]
        public void AnUnknownCommandDoesNothing()
        {
            Open("Some text.");
            var start = Output.Length;

            // Called directly rather than through the host. The name matches no command, so
            // IsRunningACommand stays false and nothing is printed.
            AddIn.RunCommand("NoSuchCommand");

            Assert.False(AddIn.IsRunningACommand);
            Assert.Equal("", Output.Substring(start));
        }

        [Fact]
        public void LanguageFeedbackModesChangeTheMenuAndTheSpellingButton()
        {
            Open("Some text.");
            SignIn();
            string Control(string id) => Run("ribbon").Split('\n').First(line => line.StartsWith(id + " "));

            Assert.Contains("updateLanguageFeedback(\"proofread\");", Scripts(Run("click proofreadBtn")));
            Assert.Contains("\"Proofread Mode\"", Control("languageFeedbackMenu"));
            // In proofread mode the spelling switch is hidden. Full edit mode shows it again at
            // 357.
            Assert.Contains("hidden", Control("runSwitchSpellingModeBtn"));

            Assert.Contains("updateLanguageFeedback(\"full\");", Scripts(Run("click fullEditBtn")));
            Assert.Contains("\"Full Edit Mode\"", Control("languageFeedbackMenu"));
            Assert.Contains("visible", Control("runSwitchSpellingModeBtn"));
        }

        [Fact]
        public void SpellingModeSwitchesAndTheButtonFollows()
        {
            Open("Some text.");
            SignIn();
            // Full edit mode comes first because the spelling button is hidden in proofread mode.
            Run("click fullEditBtn");
            string Button() => Run("ribbon").Split('\n').First(line => line.StartsWith("runSwitchSpellingModeBtn "));
            // Starting from British gives the first toggle a known direction.
            Run("click runSwitchToBritishSpellingModeBtn");
            var british = Button();

            Assert.Contains("updateSpellingMode(\"american\");", Scripts(Run("click runSwitchSpellingModeBtn")));
            var american = Button();
            Assert.Contains("screentip=\"American Spelling\" supertip=\"Using American English, click to change to British.\"", american);
            // The switch to American changes the image token as well as the tips.
            Assert.NotEqual(british.Split(' ').First(p => p.StartsWith("image=")), american.Split(' ').First(p => p.StartsWith("image=")));

            Assert.Contains("updateSpellingMode(\"british\");", Scripts(Run("click runSwitchSpellingModeBtn")));
            Assert.Equal(british, Button());
            Assert.Contains("updateSpellingMode(\"american\");", Scripts(Run("click runSwitchToAmericanSpellingModeBtn")));
            // A SetSpellingMode call from the page brings the button back to the same British line
            // as a click does.
            Run("page SetSpellingMode \"british\"");
            Assert.Equal(british, Button());
        }
    }
}
