// Stand-in for NanUI 0.7 (namespaces NetDimension.NanUI, .HostWindow, .LocalFileResource): the bootstrap runs the
// main form in a WinForms message loop and records its settings; a Formium's window is a plain Form.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Chromium;
using NetDimension.NanUI.Browser;
using NetDimension.NanUI.HostWindow;

namespace NetDimension.NanUI
{
    public enum HostWindowType
    {
        Standard,
        Borderless
    }

    public enum ResourceHandlerScheme
    {
        Http
    }

    public interface IStandardHostWindowStyle
    {
        Size MinimumSize { set; }
        Size Size { set; }
        FormStartPosition StartPosition { set; }
    }

    public interface IBorderlessHostWindowStyle
    {
        Size Size { set; }
        Size MaximumSize { set; }
        FormStartPosition StartPosition { set; }
        bool ShowInTaskbar { set; }
    }

    /// <summary>Starts the browser runtime and runs the main window.</summary>
    public class Bootstrap
    {
        /// <summary>The bootstrap initialised last, whose settings a test reads.</summary>
        public static Bootstrap Current { get; private set; }

        public CfxSettings Settings { get; } = new CfxSettings();

        /// <summary>Served folders by address ("http://host/").</summary>
        public Dictionary<string, string> LocalFileResources { get; } = new Dictionary<string, string>();

        public static Bootstrap Initialize()
        {
            return Current = new Bootstrap();
        }

        /// <summary>
        /// The callback is ignored in this stub, unlike NanUI, which calls it to add Chromium
        /// command-line switches.
        /// </summary>
        public Bootstrap WithChromiumCommandLineArguments(Action<string, object> callback)
        {
            return this;
        }

        public Bootstrap WithChromiumSettings(Action<CfxSettings> callback)
        {
            callback(Settings);
            return this;
        }

        /// <summary>
        /// The callback is never called in this stub, unlike NanUI, which calls it when the CEF
        /// runtime files are missing.
        /// </summary>
        public Bootstrap WhenLibCefNotFound(Action<EventArgs> callback)
        {
            return this;
        }

        /// <summary>
        /// No browser runtime starts in this stub and only the WinForms loop runs, unlike NanUI,
        /// which initialises CEF first.
        /// </summary>
        public void Run(Func<Form> getMainForm)
        {
            Application.Run(getMainForm());
        }
    }

    /// <summary>A browser window: its Form is ContainerForm; before the form first shows, the hooks run and StartUrl loads.</summary>
    public class Formium
    {
        public Formium()
        {
            ContainerForm = new HostForm(this);
            WebBrowser = new BrowserCore(ContainerForm);
        }

        public Form ContainerForm { get; }

        public BrowserCore WebBrowser { get; }

        public virtual string StartUrl { get { return null; } }

        public virtual HostWindowType WindowType { get { return HostWindowType.Standard; } }

        protected virtual Control LaunchScreen { get { return null; } }

        protected virtual string GetWindowTitle()
        {
            return null;
        }

        protected virtual void OnWindowReady(IWebBrowserHandler browserClient)
        {
        }

        protected virtual void OnRegisterGlobalObject(JSObject global)
        {
        }

        protected virtual void OnStandardFormStyle(IStandardHostWindowStyle style)
        {
        }

        protected virtual void OnBorderlessFormStyle(IBorderlessHostWindowStyle style)
        {
        }

        public void LoadUrl(string url)
        {
            WebBrowser.LoadUrl(url);
        }

        public void Show()
        {
            ContainerForm.Invoke(new Action(ContainerForm.Show));
        }

        public void Hide()
        {
            ContainerForm.Invoke(new Action(ContainerForm.Hide));
        }

        public void Close()
        {
            ContainerForm.Invoke(new Action(ContainerForm.Close));
        }

        private void Prepare()
        {
            var style = new HostWindowStyle(ContainerForm);
            if (WindowType == HostWindowType.Borderless)
            {
                OnBorderlessFormStyle(style);
            }
            else
            {
                OnStandardFormStyle(style);
            }
            OnWindowReady(WebBrowser);
            OnRegisterGlobalObject(WebBrowser.GlobalObject);
            var url = StartUrl;
            if (url != null)
            {
                WebBrowser.LoadUrl(url);
            }
        }

        private class HostForm : Form
        {
            private Formium owner;

            public HostForm(Formium owner)
            {
                this.owner = owner;
            }

            protected override void SetVisibleCore(bool value)
            {
                if (value && owner != null)
                {
                    var formium = owner;
                    owner = null;
                    formium.Prepare();
                }
                base.SetVisibleCore(value);
            }
        }
    }

    public static class JSObjectExtensions
    {
        /// <summary>Keeps the object in the page's global object under its type name.</summary>
        public static void RegisterJSObject(this JSObject target, object obj)
        {
            target[obj.GetType().Name] = obj;
        }
    }
}

namespace NetDimension.NanUI.HostWindow
{
    /// <summary>Window style hooks' values, put straight onto the form.</summary>
    public class HostWindowStyle : IStandardHostWindowStyle, IBorderlessHostWindowStyle
    {
        private readonly Form form;

        public HostWindowStyle(Form form)
        {
            this.form = form;
        }

        public Size MinimumSize { set { form.MinimumSize = value; } }
        public Size Size { set { form.Size = value; } }
        public Size MaximumSize { set { form.MaximumSize = value; } }
        public FormStartPosition StartPosition { set { form.StartPosition = value; } }
        public bool ShowInTaskbar { set { form.ShowInTaskbar = value; } }
    }
}

namespace NetDimension.NanUI.LocalFileResource
{
    public static class LocalFileResourceExtensions
    {
        /// <summary>Records that http://domainName/ serves basePath.</summary>
        public static Bootstrap UseLocalFileResourceHandler(this Bootstrap bootstrap, ResourceHandlerScheme scheme, string domainName, string basePath, string defaultFileName)
        {
            // Nothing is served in this stub: defaultFileName is ignored and no request reaches
            // basePath, unlike NanUI, which answers requests for that address from the folder.
            bootstrap.LocalFileResources[scheme.ToString().ToLower() + "://" + domainName + "/"] = basePath;
            return bootstrap;
        }
    }
}
