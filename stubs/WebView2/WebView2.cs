// Stand-in for the WebView2 runtime (Microsoft.Web.WebView2.Core and .WinForms), whose Windows
// loader doesn't run under Mono. No page is rendered: navigation completes at once as loaded, host
// objects are kept by name for the host to call as the page would, and every executed script is
// recorded and handed to the host.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Microsoft.Web.WebView2.Core
{
    public class CoreWebView2EnvironmentOptions
    {
    }

    public class CoreWebView2Environment
    {
        public static Task<CoreWebView2Environment> CreateAsync(string browserExecutableFolder = null, string userDataFolder = null, CoreWebView2EnvironmentOptions options = null)
        {
            if (userDataFolder != null)
            {
                Directory.CreateDirectory(userDataFolder);
            }
            return Task.FromResult(new CoreWebView2Environment());
        }
    }

    public class CoreWebView2NavigationCompletedEventArgs : EventArgs
    {
        internal CoreWebView2NavigationCompletedEventArgs(bool isSuccess)
        {
            IsSuccess = isSuccess;
        }

        public bool IsSuccess { get; }
    }

    public class CoreWebView2
    {
        /// <summary>Raised for every script a page is asked to run, so the host can show it.</summary>
        public static event Action<CoreWebView2, string> ScriptExecuted;

        public string Source { get; private set; } = "about:blank";
        public Dictionary<string, object> HostObjects { get; } = new Dictionary<string, object>();

        public event EventHandler<CoreWebView2NavigationCompletedEventArgs> NavigationCompleted;

        public void AddHostObjectToScript(string name, object rawObject) => HostObjects[name] = rawObject;

        public void Navigate(string uri)
        {
            Source = new Uri(uri).AbsoluteUri;
            NavigationCompleted?.Invoke(this, new CoreWebView2NavigationCompletedEventArgs(true));
        }

        /// <summary>The page's answer is JSON; with no page to run the script it is null.</summary>
        public Task<string> ExecuteScriptAsync(string javaScript)
        {
            ScriptExecuted?.Invoke(this, javaScript);
            return Task.FromResult("null");
        }
    }
}

namespace Microsoft.Web.WebView2.WinForms
{
    using Microsoft.Web.WebView2.Core;

    public class WebView2 : Control
    {
        private Uri source;

        public CoreWebView2 CoreWebView2 { get; private set; }

        public event EventHandler<CoreWebView2NavigationCompletedEventArgs> NavigationCompleted;

        /// <summary>Setting it navigates once the control is ready.</summary>
        public Uri Source
        {
            get => source;
            set
            {
                source = value;
                CoreWebView2?.Navigate(value.AbsoluteUri);
            }
        }

        public Task EnsureCoreWebView2Async(CoreWebView2Environment environment = null)
        {
            if (CoreWebView2 == null)
            {
                CoreWebView2 = new CoreWebView2();
                CoreWebView2.NavigationCompleted += (sender, e) => NavigationCompleted?.Invoke(this, e);
                if (source != null)
                {
                    CoreWebView2.Navigate(source.AbsoluteUri);
                }
            }
            return Task.CompletedTask;
        }

        public Task<string> ExecuteScriptAsync(string script) => CoreWebView2.ExecuteScriptAsync(script);
    }
}
