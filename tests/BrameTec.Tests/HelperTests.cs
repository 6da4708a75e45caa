/*
 * Exercises the registry and update helpers directly, without the Word host. The registry test
 * writes the add-in's current-user keys for a four-part version, reads them back and then removes
 * them. The update test calls the update check with nothing listening and then with the services
 * stub on port 8766.
 */
using System;
using BrameTec.Helper;
using BrameTec.Services;
using Microsoft.Win32;
using Xunit;

namespace BrameTec.Tests
{
    public class HelperTests
    {
        /// <summary>
        /// Current-user key that Word reads to load the add-in; LoadBehavior 3 loads it at startup.
        /// </summary>
        private const string AddInKey = @"Software\Microsoft\Office\Word\AddIns\BrameTec";

        [Fact]
        public void AddRegistryEntriesWritesTheWordAddInKeysAndRemoveTakesTheAddInKeyAway()
        {
            // Only the first three parts, 2.5.7, reach the app folder name and the Version value;
            // the fourth part 9 is dropped.
            RegistryHelper.AddRegistryEntries(new Version(2, 5, 7, 9));

            using (var key = Registry.CurrentUser.OpenSubKey(AddInKey))
            {
                Assert.Equal("BrameTec", key.GetValue("FriendlyName"));
                Assert.Equal("BrameTec", key.GetValue("Description"));
                // Manifest is a file: URL to the .vsto in the versioned app folder, ending in
                // |vstolocal.
                Assert.EndsWith(@"\BrameTec\app-2.5.7\BrameTec.AddIn.vsto|vstolocal", (string)key.GetValue("Manifest"));
                Assert.StartsWith("file:\\\\", (string)key.GetValue("Manifest"));
                Assert.Equal(3, key.GetValue("LoadBehavior"));
                Assert.Equal("2.5.7", key.GetValue("Version"));
            }
            using (var key = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Uninstall\BrameTec"))
            {
                Assert.EndsWith(@"\BrameTec\app-2.5.7\app.ico", (string)key.GetValue("DisplayIcon"));
            }
            // Registration also sets the 96-DPI feature-control value for WINWORD.EXE.
            using (var key = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_96DPI_PIXEL"))
            {
                Assert.Equal(1, key.GetValue("WINWORD.EXE"));
            }

            // Removal deletes only the add-in key and keeps the uninstall entry. A second removal
            // finds no key and throws an ArgumentException.
            RegistryHelper.RemoveRegistryEntries();

            Assert.Null(Registry.CurrentUser.OpenSubKey(AddInKey));
            Assert.NotNull(Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Uninstall\BrameTec"));
            Assert.ThrowsAny<ArgumentException>(() => RegistryHelper.RemoveRegistryEntries());
        }

        [Fact]
        public async System.Threading.Tasks.Task CheckForUpdatesReadsTheServersAnswerAndGivesNullOnAnErrorOrWhenNothingListens()
        {
            // Nothing listens on 8766 at this point, so the check gives null instead of throwing.
            Assert.Null(await UpdaterHelper.CheckForUpdates("1.2.31"));

            // The stub answers latest 1.3.0 with 1.2.0 as its second value. 1.2.31 comes back
            // optional with its own version echoed, while 1.1.5 comes back required.
            using (new ServicesServer(8766, "1.3.0", "1.2.0"))
            {
                var optional = await UpdaterHelper.CheckForUpdates("1.2.31");
                Assert.Equal("1.3.0", optional.latest);
                Assert.Equal("1.2.31", optional.version);
                Assert.False(optional.required);

                Assert.True((await UpdaterHelper.CheckForUpdates("1.1.5")).required);
                // A string that does not parse as a version gives null.
                Assert.Null(await UpdaterHelper.CheckForUpdates("not a version"));
            }
        }
    }
}
