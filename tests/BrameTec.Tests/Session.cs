using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using BrameTec.AddIn;
using BrameTec.Services;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;
using Xunit;

// The add-in's Globals take one value per process: one WordHost for every test, one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BrameTec.Tests
{
    /// <summary>
    /// The program as a user starts it (stubs/WordHost with the add-in), shared by the tests; each
    /// test closes its tool windows and documents when it ends and leaves the user signed out.
    /// </summary>
    public abstract class Session : IDisposable
    {
        protected static readonly ServicesServer AccountServer;
        private static readonly StringWriter output = new StringWriter();
        protected static readonly WordHost.Host Host;

        static Session()
        {
            Utils.SaveSetting("linkStorageURL", "");
            Utils.SaveSetting("lastSkippedVersion", "");
            AccountServer = new ServicesServer(8767, "1.2.31", "1.0.0");
            using (new ServicesServer(8766, "1.3.0", "1.0.0"))
            {
                Host = new WordHost.Host(output);
                WaitFor(() => AddIn.LastVersion != null);
                StartupFoundAnUpdate = AddIn.IsThereAnUpdate;
                AddIn.IsThereAnUpdate = false;
            }
        }

        /// <summary>Startup's update check, against stubs/Services offering 1.3.0.</summary>
        protected static readonly bool StartupFoundAnUpdate;

        protected static ThisAddIn AddIn => Host.AddIn;

        /// <summary>Runs a WordHost command; returns what it printed.</summary>
        protected static string Run(string command)
        {
            int start;
            lock (output)
            {
                start = output.GetStringBuilder().Length;
            }
            Host.Run(command);
            lock (output)
            {
                return output.ToString().Substring(start);
            }
        }

        /// <summary>Calls the page's host object; returns its answer.</summary>
        protected static string Page(string call) => Run("page " + call).Split(new[] { " => " }, 2, StringSplitOptions.None)[1].Trim();

        protected static string Output
        {
            get
            {
                lock (output)
                {
                    return output.ToString();
                }
            }
        }

        protected static void WaitFor(Func<bool> condition)
        {
            var until = DateTime.Now.AddSeconds(15);
            while (!condition())
            {
                Assert.True(DateTime.Now < until, "timed out");
                Thread.Sleep(20);
            }
        }

        /// <summary>Opens a document of these paragraphs; activates it again until startup has given it a pane.</summary>
        protected static Microsoft.Office.Interop.Word.Document Open(params string[] paragraphs)
        {
            var file = Path.GetTempFileName();
            File.WriteAllLines(file, paragraphs);
            Run("open " + file);
            WaitFor(() => AddIn.ActiveTaskPane != null || Run("activate") == null);
            return Host.Word.ActiveDocument;
        }

        protected static CoreWebView2 PanePage => ((TaskpaneUserControl)AddIn.ActiveTaskPane.Control).Controls.OfType<WebView2>().First().CoreWebView2;

        /// <summary>The scripts that a command hands to the page.</summary>
        protected static string[] Scripts(string printed) => printed.Split('\n').Where(l => l.StartsWith("script: ")).Select(l => l.Substring(8).Trim()).ToArray();

        protected static void SignIn(string email = "user@example.com", string token = "token-of-user")
        {
            Run("click signInBtn");
            Run("page SaveToken \"" + token + "\"");
            Run("page SetUserEmail \"" + email + "\"");
            Run("page UserSignedIn \"ribbon\"");
            WaitFor(() => AddIn.AccountStatus != null && Output.Contains("trackSignIn(\"ribbon\", \"" + email + "\""));
        }

        /// <summary>Closes the test's tool windows and documents and puts the user's state back as at startup.</summary>
        public void Dispose()
        {
            foreach (var toolWindow in Application.OpenForms.Cast<Form>().Where(form => form.Controls.OfType<WebView2>().Any()).ToList())
            {
                toolWindow.Invoke((MethodInvoker)toolWindow.Hide);
            }
            while (Host.Word.ActiveDocument != null)
            {
                Run("close");
            }
            AddIn.IsLogged = false;
            AddIn.AccountStatus = null;
            AddIn.IDToken = null;
            AddIn.IsRunningACommand = false;
            AddIn.IsThereAnUpdate = false;
            AddIn.ForceUpdate = false;
        }
    }
}
