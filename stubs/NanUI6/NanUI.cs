// Stand-in for NanUI 0.6 (NetDimension.NanUI): Bootstrap, the Formium window and its extensions. Draws no page:
// the window shows the URL it loads and records what it is told (also on the console), with hooks for a test, or
// the console, to act as the page.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Chromium;
using Chromium.Event;
using Chromium.Remote;
using Chromium.Remote.Event;
using Chromium.WebBrowser;

namespace NetDimension.NanUI
{
    public static class Bootstrap
    {
        /// <summary>The settings of the last Load.</summary>
        public static CfxSettings Settings { get; private set; }

        /// <summary>Registered folders by domain.</summary>
        public static readonly Dictionary<string, string> FolderResources = new Dictionary<string, string>();

        /// <summary>Starts the runtime with the given settings; true when it could.</summary>
        public static bool Load(Action<CfxSettings> settingsBuilder)
        {
            var settings = new CfxSettings();
            settingsBuilder(settings);
            Settings = settings;
            new System.Threading.Thread(ReadPageCalls) { IsBackground = true }.Start();
            return true;
        }

        /// <summary>
        /// The console acts as the page of the main window: each input line "&lt;function path&gt; &lt;arg&gt; [&lt;arg&gt;]",
        /// e.g. "CefObject.CSharpInvokeAsync ElectronInvoice_GetContextInfo-1 {}", calls a registered function; "?" prints
        /// the window's state.
        /// </summary>
        private static void ReadPageCalls()
        {
            string line;
            while ((line = Console.In.ReadLine()) != null)
            {
                var parts = line.Trim().Split(new[] { ' ' }, 3);
                try
                {
                    if (parts[0] == "?")
                    {
                        var main = Formium.Main;
                        main.Invoke(new Action(() => Console.WriteLine(string.Format("[page] window visible={0} state={1} taskbar={2} size={3}x{4}", main.Visible, main.WindowState, main.ShowInTaskbar, main.Width, main.Height))));
                        continue;
                    }
                    Formium.Main?.InvokeFromPage(parts[0], Array.ConvertAll(parts, p => (object)p).Skip(1).ToArray());
                }
                catch (Exception ex)
                {
                    Console.WriteLine("[page] error " + ex.Message);
                }
            }
        }

        public static void RegisterFolderResources(string path, string domain)
        {
            lock (FolderResources)
            {
                FolderResources[domain] = path;
            }
        }
    }

    public static class FormiumExtensions
    {
        /// <summary>Runs the action on the control's UI thread (BeginInvoke when called from another).</summary>
        public static void RequireUIThread(this Control control, Action action)
        {
            if (control.InvokeRequired)
            {
                control.BeginInvoke(action);
            }
            else
            {
                action();
            }
        }

        /// <summary>Puts a .NET object into the page under its type name.</summary>
        public static void RegisterJSObject(this JSObject jsObject, object obj)
        {
            jsObject[obj.GetType().Name] = obj;
        }
    }

    /// <summary>
    /// The browser window: a Form showing the loaded URL as its text.
    /// </summary>
    public class Formium : Form
    {
        private readonly Label page = new Label { Dock = DockStyle.Fill };
        public readonly List<string> LoadedUrls = new List<string>();
        public readonly List<string> ExecutedScripts = new List<string>();

        /// <summary>The first window, whose page the console plays.</summary>
        public static Formium Main { get; private set; }

        public Formium()
        {
            Controls.Add(page);
            if (Main == null)
            {
                Main = this;
            }
        }

        public bool EnableFormShadow { get; set; }
        public int BorderWidth { get; set; }
        public JSObject GlobalObject { get; } = new JSObject();
        public CfxLifeSpanHandler LifeSpanHandler { get; } = new CfxLifeSpanHandler();
        public CfxLoadHandler LoadHandler { get; } = new CfxLoadHandler();
        public CfxDownloadHandler DownloadHandler { get; } = new CfxDownloadHandler();
        public CfxKeyboardHandler KeyboardHandler { get; } = new CfxKeyboardHandler();
        public ChromiumWebBrowser Chromium { get; } = new ChromiumWebBrowser();

        public void LoadUrl(string url)
        {
            Console.WriteLine("[page] load " + url);
            lock (LoadedUrls)
            {
                LoadedUrls.Add(url);
            }
            if (IsHandleCreated)
            {
                BeginInvoke(new Action(() => page.Text = url));
            }
            else
            {
                page.Text = url;
            }
        }

        public bool ExecuteJavascript(string code, string scriptUrl = null, int startLine = 0)
        {
            Console.WriteLine("[page] script " + code);
            lock (ExecutedScripts)
            {
                ExecutedScripts.Add(code);
            }
            return true;
        }

        /// <summary>Test hook: the page calls a registered function by its path, e.g. "CefObject.CSharpInvokeAsync".</summary>
        public void InvokeFromPage(string path, params object[] args)
        {
            object target = GlobalObject;
            foreach (var name in path.Split('.'))
            {
                target = ((JSObject)target)[name];
            }
            ((JSFunction)target).Execute(this, new CfrV8HandlerExecuteEventArgs(Array.ConvertAll(args, a => new CfrV8Value(a))));
        }

        /// <summary>Test hook: a key event with its Windows key code (a key press unless another type is given).</summary>
        public void RaiseKeyEvent(int windowsKeyCode, CfxKeyEventType type = CfxKeyEventType.RawKeyDown)
        {
            var e = new CfxOnKeyEventEventArgs();
            e.Event.Type = type;
            e.Event.WindowsKeyCode = windowsKeyCode;
            KeyboardHandler.OnKeyEvent?.Invoke(this, e);
        }

        /// <summary>Test hook: a popup; answers the handler's return value (true = handled, no CEF popup).</summary>
        public bool? RaiseBeforePopup(string url)
        {
            var e = new CfxOnBeforePopupEventArgs { TargetUrl = url };
            LifeSpanHandler.OnBeforePopup?.Invoke(this, e);
            return e.ReturnValue;
        }

        /// <summary>Test hook: a download; answers the path the handler gave.</summary>
        public string RaiseBeforeDownload(string suggestedName)
        {
            var e = new CfxOnBeforeDownloadEventArgs { SuggestedName = suggestedName };
            DownloadHandler.OnBeforeDownload?.Invoke(this, e);
            return e.Callback.Path;
        }
    }
}
