// Stand-in for the VSTO runtime (Microsoft.Office.Tools, Microsoft.Office.Tools.Word,
// Microsoft.Office.Tools.Ribbon, Microsoft.VisualStudio.Tools.Applications.Runtime): the add-in's
// lifecycle in the runtime's order, and custom task panes shown in plain windows.
using System;
using System.Windows.Forms;
using Microsoft.Office.Core;

namespace Microsoft.VisualStudio.Tools.Applications.Runtime
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class StartupObjectAttribute : Attribute
    {
        public StartupObjectAttribute(int index)
        {
        }
    }

    /// <summary>The document's cached data; an application-level add-in has none.</summary>
    public interface IDataHost
    {
        bool IsCacheInitialized { get; }
        void FillCachedData(object hostItem);
        void StartCaching(object hostItem, string memberName);
        void StopCaching(object hostItem, string memberName);
        bool IsCached(object hostItem, string memberName);
        bool NeedsFill(object hostItem, string memberName);
    }
}

namespace Microsoft.Office.Tools.Ribbon
{
    public class RibbonFactory
    {
    }

    public abstract class RibbonCollectionBase
    {
        protected RibbonCollectionBase(RibbonFactory factory)
        {
        }
    }
}

namespace Microsoft.Office.Tools.Word
{
    /// <summary>Hands the host's Word application and the runtime's collections to the add-in.</summary>
    public class ApplicationFactory
    {
        public ApplicationFactory(Microsoft.Office.Interop.Word.Application application)
        {
            Application = application;
        }

        internal Microsoft.Office.Interop.Word.Application Application { get; }

        public CustomTaskPaneCollection CreateCustomTaskPaneCollection(IServiceProvider serviceProvider, object container, string identifier, string name, object owner)
            => new CustomTaskPaneCollection(Application);

        public SmartTagCollection CreateSmartTagCollection(IServiceProvider serviceProvider, object container, string identifier, string name, object owner)
            => new SmartTagCollection();

        public Microsoft.Office.Tools.Ribbon.RibbonFactory GetRibbonFactory() => new Microsoft.Office.Tools.Ribbon.RibbonFactory();
    }
}

namespace Microsoft.Office.Tools
{
    public abstract class AddInBase
    {
        private readonly Microsoft.Office.Tools.Word.ApplicationFactory factory;

        protected AddInBase(Microsoft.Office.Tools.Word.ApplicationFactory factory, IServiceProvider serviceProvider, string primaryCookie, string identifier)
        {
            this.factory = factory;
        }

        public event EventHandler Startup;
        public event EventHandler Shutdown;

        protected Microsoft.VisualStudio.Tools.Applications.Runtime.IDataHost DataHost => null;

        /// <summary>
        /// The runtime's part when Word loads the add-in: Initialize, the ribbon, the data
        /// bindings, then FinishInitialization, which raises Startup. Returns the ribbon.
        /// </summary>
        public IRibbonExtensibility Load()
        {
            Initialize();
            var ribbon = CreateRibbonExtensibilityObject();
            InitializeDataBindings();
            FinishInitialization();
            return ribbon;
        }

        /// <summary>The runtime's part when Word quits.</summary>
        public void Unload() => OnShutdown();

        protected virtual void Initialize()
        {
        }

        protected virtual IRibbonExtensibility CreateRibbonExtensibilityObject() => null;

        protected virtual void InitializeDataBindings()
        {
        }

        protected virtual void FinishInitialization()
        {
        }

        protected virtual void OnStartup() => Startup?.Invoke(this, EventArgs.Empty);

        protected virtual void OnShutdown() => Shutdown?.Invoke(this, EventArgs.Empty);

        protected T GetHostItem<T>(Type type, string primaryCookie) => (T)(object)factory.Application;

        protected void BeginInit()
        {
        }

        protected void EndInit()
        {
        }
    }

    public class SmartTagCollection : IDisposable
    {
        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }

        public void Dispose()
        {
        }
    }

    public class CustomTaskPaneCollection : IDisposable
    {
        private readonly Microsoft.Office.Interop.Word.Application application;

        internal CustomTaskPaneCollection(Microsoft.Office.Interop.Word.Application application)
        {
            this.application = application;
        }

        /// <summary>The pane belongs to the window active at this time.</summary>
        public CustomTaskPane Add(UserControl control, string title) => new CustomTaskPane(control, title, application.ActiveWindow);

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }

        public void Dispose()
        {
        }
    }

    /// <summary>A task pane, shown here as a plain window that holds the control.</summary>
    public class CustomTaskPane : IDisposable
    {
        private readonly Microsoft.Office.Interop.Word.Window window;
        private Form frame;

        internal CustomTaskPane(UserControl control, string title, Microsoft.Office.Interop.Word.Window window)
        {
            Control = control;
            Title = title;
            this.window = window;
        }

        public UserControl Control { get; }
        public string Title { get; }
        public int Width { get; set; }
        /// <summary>
        /// The dock settings are only stored. This stub shows the pane as a separate window, 600
        /// high and at least 300 wide, whereas Office docks a custom task pane inside the document
        /// window and uses Width as its docked width.
        /// </summary>
        public MsoCTPDockPosition DockPosition { get; set; }
        public MsoCTPDockPositionRestrict DockPositionRestrict { get; set; }

        /// <summary>The document window of the pane; null once that window has closed.</summary>
        public object Window => window.Closed ? null : window;

        public bool Visible
        {
            get => frame != null && frame.Visible;
            set
            {
                if (value && frame == null)
                {
                    frame = new Form { Text = Title, Width = Math.Max(Width, 300), Height = 600, ShowInTaskbar = false };
                    Control.Dock = DockStyle.Fill;
                    frame.Controls.Add(Control);
                    // As in Office, closing the pane hides it.
                    frame.FormClosing += (sender, e) => { e.Cancel = true; frame.Hide(); };
                }
                if (frame != null)
                {
                    frame.Visible = value;
                }
            }
        }

        public void Dispose()
        {
            frame?.Dispose();
            frame = null;
        }
    }
}
