/*
 * Writes per-user registry entries that register the BrameTec Word add-in from a versioned folder
 * under local app data, give its uninstall entry an icon and turn on the 96-DPI pixel feature for
 * Word, and removes the add-in registration again. AddRegistryEntries trims the package version to
 * three parts, builds the install folder from it and hands that to the key writers; the DPI
 * setting needs no version.
 */
using System;
using Microsoft.Win32;

namespace BrameTec.Helper
{
    public static class RegistryHelper
    {
        private static readonly string wordAddinRegistryKey = @"Software\Microsoft\Office\Word\AddIns\BrameTec";
        private static readonly string hdpiSupportRegistryKey = @"Software\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_96DPI_PIXEL";
        private static readonly string uninstallIconRegistryKey = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\BrameTec";
        /// <summary>
        /// The "|vstolocal" suffix is part of the stored manifest value, so it is appended after
        /// the folder path.
        /// </summary>
        private static readonly string brameTecVSTOFilename = "BrameTec.AddIn.vsto|vstolocal";

        private static string getBrameTecPath(string version)
        {
            // Ends with a backslash so callers can append a file name directly, e.g. version
            // "1.2.3" gives %LOCALAPPDATA%\BrameTec\app-1.2.3\.
            return Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\BrameTec\app-" + version + @"\";
        }

        private static string getVersionFromPackageVersion(Version v)
        {
            // VSTO HAVE AN 4TH NUMBER IN THE INSTALL DIR URL e.g. 1.0.0.0 so we need to match it and we need the actual first 3 numbers for them to install correcly 
            return $"{v.Major}.{v.Minor}.{v.Build}";
        }

        private static void addWordAddinRegistryKeys(string version)
        {
            var manifestPath = "file:\\\\" + getBrameTecPath(version) + brameTecVSTOFilename;
            // Opening writable returns null when the key is missing, so the key is created then;
            // existing values are overwritten.
            RegistryKey key = Registry.CurrentUser.OpenSubKey(wordAddinRegistryKey, true);

            if (key == null)
                key = Registry.CurrentUser.CreateSubKey(wordAddinRegistryKey);

            key.SetValue("FriendlyName", "BrameTec");
            key.SetValue("Description", "BrameTec");
            key.SetValue("Manifest", manifestPath);
            // 3 is the Office value for loading the add-in at startup.
            key.SetValue("LoadBehavior", 3);
            key.SetValue("Version", version);
            key.Close();
        }

        private static void addRegistryKeyToSupportHDPIDisplays()
        {
            RegistryKey key = Registry.CurrentUser.OpenSubKey(hdpiSupportRegistryKey, true);
            if (key == null)
                key = Registry.CurrentUser.CreateSubKey(hdpiSupportRegistryKey);
            key.SetValue("WINWORD.EXE", 1);
            key.Close();
        }

        private static void addUninstallIconRegistryKey(string version)
        {
            var iconPath = getBrameTecPath(version) + "app.ico";
            RegistryKey key = Registry.CurrentUser.OpenSubKey(uninstallIconRegistryKey, true);

            if (key == null)
                key = Registry.CurrentUser.CreateSubKey(uninstallIconRegistryKey);

            key.SetValue("DisplayIcon", iconPath);
            key.Close();
        }

        public static void AddRegistryEntries(Version v)
        {
            var version = getVersionFromPackageVersion(v);
            addWordAddinRegistryKeys(version);
            addUninstallIconRegistryKey(version);
            addRegistryKeyToSupportHDPIDisplays();
        }

        public static void RemoveRegistryEntries()
        {
            // Only the Word add-in key is deleted; the uninstall icon and DPI values stay.
            Registry.CurrentUser.DeleteSubKeyTree(wordAddinRegistryKey);
        }

    }
}
