using System;
using System.Linq;
using Xunit;

namespace BrameTec.Tests
{
    public class UpdateTests : Session
    {
        private static string LastSkipped => (string)BrameTec.AddIn.Utils.ReadSetting("lastSkippedVersion");

        private static void PendingUpdate(bool forced)
        {
            Open("A paragraph.");
            AddIn.LastVersion = "1.3.0";
            AddIn.IsThereAnUpdate = true;
            AddIn.ForceUpdate = forced;
        }

        [Fact]
        public void StartupFindsTheUpdateAndTheNoticeComesBeforeTheNextCommand()
        {
            // Checked before PendingUpdate overwrites the state found at startup.
            Assert.True(StartupFoundAnUpdate);
            PendingUpdate(false);

            Assert.Contains("dialog \"Soltarex update\": A new version", Run("click signInBtn"));
            var printed = Run("press Yes");

            // Answering Yes keeps the notice and does not run the command.
            Assert.DoesNotContain("showSoltarex();", printed);
            Assert.True(AddIn.IsThereAnUpdate);
        }

        [Fact]
        public void NoLetsTheCommandRunAndKeepsTheNoticeAwayForTheSession()
        {
            PendingUpdate(false);

            var printed = Run("click signInBtn");
            Assert.Contains("dialog \"Soltarex update\"", printed);
            Run("press No");

            // Only output after pressing No is searched, since the command runs once the dialog is
            // answered.
            Assert.Contains("showSoltarex();", Output.Substring(Output.LastIndexOf("pressed \"No\"")));
            Assert.False(AddIn.IsThereAnUpdate);
            Assert.DoesNotContain("Soltarex update", Run("click signInBtn"));
        }

        [Fact]
        public void SkippingThisVersionSavesItAndClearsTheNotice()
        {
            PendingUpdate(false);
            Run("click signInBtn");

            Run("press Skip this version");
            Run("press No");

            Assert.Equal("1.3.0", LastSkipped);
            Assert.Contains("script: saveLastSkippedVersion(\"1.3.0\");", Output);
            Assert.False(AddIn.IsThereAnUpdate);
            // The skipped version is a persisted setting, so it is reset to keep other tests
            // unaffected.
            BrameTec.AddIn.Utils.SaveSetting("lastSkippedVersion", "");
        }

        [Fact]
        public void AForcedUpdateOffersNoSkipAndBlocksEveryCommand()
        {
            PendingUpdate(true);

            // Repeated to show a forced notice is never cleared by pressing No.
            for (int i = 0; i < 2; i++)
            {
                Assert.Contains("dialog \"Soltarex update\": A required update", Run("click signInBtn"));
                Assert.Contains("no \"Skip this version\"", Run("press Skip this version"));
                Run("press No");
            }

            Assert.True(AddIn.IsThereAnUpdate);
            Assert.DoesNotContain("showSoltarex();", Output.Substring(Output.LastIndexOf("dialog \"Soltarex update\": A required update")));
        }

        [Fact]
        public void TheSkippedVersionFromThePageClearsOnlyANoticeThatIsNotNewer()
        {
            PendingUpdate(false);

            // An older or unparsable skipped version keeps the notice; only one not older than the
            // offered version clears it.
            Run("page SetLastSkippedVersion \"1.2.9\"");
            Assert.True(AddIn.IsThereAnUpdate);
            Run("page SetLastSkippedVersion \"not a version\"");
            Assert.True(AddIn.IsThereAnUpdate);
            Run("page SetLastSkippedVersion \"1.3.0\"");
            Assert.False(AddIn.IsThereAnUpdate);
        }
    }
}
