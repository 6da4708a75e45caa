/*
 * Drives sign-in, sign-out, account navigation, the upgrade button and development mode through
 * the shared Session host. Each test then checks the add-in's account fields, the scripts handed
 * to the page and the printed ribbon. Every test first opens a document so that a task pane and
 * its page exist. Most then sign in through Session.SignIn, which answers through the account
 * server stub. Control pulls one control's line out of the ribbon dump, and the asserts look for
 * visibility, enabled state or label words inside that line.
 */
using System.Linq;
using Xunit;

namespace BrameTec.Tests
{
    public class AccountTests : Session
    {
        /// <summary>
        /// Matches the id followed by a space, so an id that is only the start of a longer id
        /// cannot match. First throws if the control is missing, which fails the test.
        /// </summary>
        private static string Control(string ribbon, string id) => ribbon.Split('\n').First(line => line.StartsWith(id + " "));

        [Fact]
        public void SigningInFetchesTheUnpaidStatusAndTurnsTheRibbonToTheSignedInView()
        {
            Open("A paragraph.");
            // Before any sign-in, the button only shows the pane and asks the page for its sign-in
            // view. The account changes come from the page calls made inside SignIn.
            var printed = Run("click signInBtn");
            Assert.True(AddIn.ActiveTaskPane.Visible);
            Assert.Contains("showSoltarex();", Scripts(printed));

            SignIn("me@example.com", "token-unpaid");

            // This token is never passed to MarkPremium, so the stub's status is unpaid. That
            // status reaches the page as loadCache(false) and as the isPremium and isPaid flags of
            // trackSignIn.
            Assert.False(AddIn.AccountStatus.isPremium);
            Assert.Contains("loadCache(false);", Output);
            Assert.Contains("trackSignIn(\"ribbon\", \"me@example.com\", {\"isPremium\":false,\"isPaid\":false});", Output);
            var ribbon = Run("ribbon");
            Assert.Contains("hidden", Control(ribbon, "signInBtn"));
            Assert.Contains("visible", Control(ribbon, "signOutBtn"));
            Assert.Contains("\"Upgrade to Premium\" visible", Control(ribbon, "premiumSoltarexBtn"));
            Assert.Contains("enabled", Control(ribbon, "runCheckDocumentBtn"));
        }

        [Fact]
        public void WithoutATokenTheServerRefusesAndTheStatusStaysAsItWas()
        {
            Open("A paragraph.");
            // Each UserSignedIn call ends in one updateLanguageFeedback script. The waits below
            // watch this count rise instead of sleeping a fixed time.
            int Refreshes() => Output.Split('\n').Count(line => line.StartsWith("script: updateLanguageFeedback"));
            var before = Refreshes();
            var start = Output.Length;
            // No token has been saved yet, so this status request is refused.
            Run("page UserSignedIn \"ribbon\"");
            WaitFor(() => Refreshes() > before);
            Run("page SaveToken \"token-unpaid\"");
            // The second call has an extra false argument after a token is saved. Neither call
            // sets AccountStatus or sends trackSignIn, yet IsLogged still ends up true.
            Run("page UserSignedIn \"ribbon\" false");
            WaitFor(() => Refreshes() > before + 1);

            Assert.True(AddIn.IsLogged);
            Assert.Null(AddIn.AccountStatus);
            Assert.DoesNotContain("trackSignIn", Output.Substring(start));
            // With IsLogged true and AccountStatus still null, the track-changes button is
            // enabled.
            Assert.Contains("enabled", Control(Run("ribbon"), "runTrackChangesBtn"));
        }

        [Fact]
        public void SigningOutAsksThePageAndResetsTheUserAndTheRibbon()
        {
            Open("A paragraph.");
            SignIn();
            // Non-default values are set here so the asserts below show that UserSignedOut puts
            // the count back to 0 and the spelling back to british.
            Run("page SetNumberOfPremiumSuggestions 4");
            Run("page SetSpellingMode \"american\"");

            // The sign-out button only asks the page to log out. The reset happens when the page
            // answers with UserSignedOut.
            Assert.Contains("logout();", Scripts(Run("click signOutBtn")));
            Run("page UserSignedOut");

            Assert.False(AddIn.IsLogged);
            // After sign-out AccountStatus is a non-premium status, not null.
            Assert.False(AddIn.AccountStatus.isPremium);
            Assert.Equal("", AddIn.UserEmail);
            Assert.Equal(0, AddIn.NumberOfPremiumSuggestions);
            Assert.Equal("british", AddIn.SpellingMode);
            Assert.False(AddIn.ActiveTaskPane.Visible);
            var ribbon = Run("ribbon");
            Assert.Contains("visible", Control(ribbon, "signInBtn"));
            Assert.Contains("disabled", Control(ribbon, "runCheckDocumentBtn"));
        }

        [Fact]
        public void AccountPagesMoveThePanesPageToTheirMenuOption()
        {
            Open("A paragraph.");
            SignIn();

            Assert.Contains("goToMenuOption(\"account\");", Scripts(Run("click manageAccountBtn")));
            Assert.Contains("goToMenuOption(\"home\");", Scripts(Run("click aboutSoltarexBtn")));
            Assert.Contains("goToMenuOption(\"guide\");", Scripts(Run("page GoToGuide")));
            Assert.Contains("goToMenuOption(\"home\");", Scripts(Run("page GoToHome")));
            Assert.Contains("goToMenuOption(\"account\");", Scripts(Run("page GoToMySoltarex")));
            Assert.Contains("goToMenuOption(\"upgrade\");", Scripts(Run("page GoToPremium")));

            // The stats button cannot be clicked until the page sends SetUserConfig true.
            Assert.Contains("can't be clicked", Run("click viewStatsBtn"));
            Run("page SetUserConfig true");
            Assert.Contains("goToMenuOption(\"stats\");", Scripts(Run("click viewStatsBtn")));
        }

        [Fact]
        public void UpgradeSendsTheClickMetricWithTheCountForAnUnpaidUser()
        {
            Open("A paragraph.");
            SignIn();
            Run("page SetNumberOfPremiumSuggestions 3");

            var scripts = Scripts(Run("click premiumSoltarexBtn"));

            Assert.Contains("goToMenuOption(\"upgrade\");", scripts);
            // The count 3 set above appears as premium_suggestions in the click_premium metric,
            // together with ui_origin ribbon. The payload goes as an escaped JSON string argument.
            Assert.Contains("sendMetric(\"click_premium\", \"{\\\"premium_suggestions\\\": 3, \\\"ui_origin\\\": \\\"ribbon\\\"}\", \"{}\");", scripts);
        }

        [Fact]
        public void APremiumUserGetsAMessageAndNoUpgradeButton()
        {
            // This must come before sign-in so that the stub answers premium for this token.
            AccountServer.MarkPremium("token-premium");
            Open("A paragraph.");
            SignIn("premium@example.com", "token-premium");

            Assert.True(AddIn.AccountStatus.isPremium);
            Assert.Contains("hidden", Control(Run("ribbon"), "premiumSoltarexBtn"));
            // For a premium user GoToPremium shows a dialog instead of moving the page, and press
            // OK dismisses it.
            Assert.Contains("You're already a premium user.", Run("page GoToPremium"));
            Run("press OK");

            // SetAccountStatus false false downgrades the status from the page side, and the
            // upgrade button shows again.
            Run("page SetAccountStatus false false");
            Assert.Contains("visible", Control(Run("ribbon"), "premiumSoltarexBtn"));
        }

        [Fact]
        public void TheBadgeCarriesTheCountOnlyWhenSignedInAndAboveZero()
        {
            Open("A paragraph.");
            // Only the image= token of the upgrade button is compared, since that is the part the
            // suggestion count changes.
            string Badge() => Control(Run("ribbon"), "premiumSoltarexBtn").Split(' ').First(part => part.StartsWith("image="));
            var plain = Badge();
            Run("page SetNumberOfPremiumSuggestions 5");
            // While signed out, a count of 5 leaves the image plain.
            Assert.Equal(plain, Badge());

            SignIn();
            var five = Badge();
            Run("page SetNumberOfPremiumSuggestions 150");
            var many = Badge();
            Run("page SetNumberOfPremiumSuggestions 0");

            // Signed in, 5 and 150 give different images, and 0 returns to the plain one, so the
            // badge appears only for a positive count while signed in.
            Assert.NotEqual(plain, five);
            Assert.NotEqual(five, many);
            Assert.Equal(plain, Badge());
        }

        [Fact]
        public void DevelopmentModeIsOfferedToSoltarexUsersOnlyAndMovesThePaneToTheStoredDevURL()
        {
            Open("A paragraph.");
            SignIn("someone@example.com");
            // For an email outside the matching domain the button is hidden. UserSignedOut clears
            // the email before the next sign-in.
            Assert.Contains("hidden", Control(Run("ribbon"), "developmentModeBtn"));
            Run("page UserSignedOut");

            SignIn("dev@soltarex.com");
            Assert.Contains("visible", Control(Run("ribbon"), "developmentModeBtn"));
            Run("click developmentModeBtn");

            // The click moves the pane to the stored dev URL with dev=1 and a t= value. The same
            // URL is saved under linkStorageURL, and the button hides again.
            Assert.StartsWith("https://word-vsto.textcheck.example/index.html?dev=1&t=", PanePage.Source);
            Assert.Equal(PanePage.Source, BrameTec.AddIn.Utils.ReadSetting("linkStorageURL"));
            Assert.Contains("hidden", Control(Run("ribbon"), "developmentModeBtn"));
            // Session.Dispose resets neither linkStorageURL nor IsDevelopmentMode, and every test
            // shares one host, so both are put back here.
            BrameTec.AddIn.Utils.SaveSetting("linkStorageURL", "https://word-vsto.textcheck.example/index.html");
            AddIn.IsDevelopmentMode = false;
        }
    }
}
