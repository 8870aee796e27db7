// Stand-in for NanUI 0.7's browser types (namespace NetDimension.NanUI.Browser): BrowserCore records the URLs it
// loads (shown as a label) and the scripts it runs, and hands a page's call of a registered function to its handler.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Chromium;
using Chromium.Remote;
using Chromium.Remote.Event;
using Newtonsoft.Json.Linq;

namespace NetDimension.NanUI.Browser
{
    public interface IWebBrowserHandler
    {
        CfxLifeSpanHandler LifeSpanHandler { get; }
        CfxDownloadHandler DownloadHandler { get; }
        CfxLoadHandler LoadHandler { get; }
        CfxDisplayHandler DisplayHandler { get; }
        CfxKeyboardHandler KeyboardHandler { get; }
    }

    /// <summary>A JavaScript object: its members (objects, functions, registered objects) by name.</summary>
    public class JSObject : Dictionary<string, object>
    {
        public JSObject AddObject(string name)
        {
            var obj = new JSObject();
            this[name] = obj;
            return obj;
        }

        public JSFunction AddFunction(string name)
        {
            var function = new JSFunction();
            this[name] = function;
            return function;
        }
    }

    public class JSFunction
    {
        public event CfrV8HandlerExecuteEventHandler Execute;

        internal void Invoke(CfrV8Value[] args)
        {
            Execute?.Invoke(this, new CfrV8HandlerExecuteEventArgs(args));
        }
    }

    public class BrowserCore : IWebBrowserHandler
    {
        private readonly Label page = new Label { Dock = DockStyle.Fill };

        public BrowserCore(Form form)
        {
            form.Controls.Add(page);
        }

        public CfxLifeSpanHandler LifeSpanHandler { get; } = new CfxLifeSpanHandler();
        public CfxDownloadHandler DownloadHandler { get; } = new CfxDownloadHandler();
        public CfxLoadHandler LoadHandler { get; } = new CfxLoadHandler();
        public CfxDisplayHandler DisplayHandler { get; } = new CfxDisplayHandler();
        public CfxKeyboardHandler KeyboardHandler { get; } = new CfxKeyboardHandler();

        public JSObject GlobalObject { get; } = new JSObject();
        public ConcurrentQueue<string> LoadedUrls { get; } = new ConcurrentQueue<string>();
        public ConcurrentQueue<string> ExecutedScripts { get; } = new ConcurrentQueue<string>();
        public int DevToolsShown { get; private set; }

        /// <summary>
        /// The page is only a label showing the URL and nothing is fetched or rendered, unlike
        /// NanUI, whose browser navigates to it.
        /// </summary>
        public void LoadUrl(string url)
        {
            Console.WriteLine("[page] load " + url);
            LoadedUrls.Enqueue(url);
            if (page.InvokeRequired)
            {
                page.BeginInvoke(new Action(() => page.Text = url));
            }
            else
            {
                page.Text = url;
            }
        }

        public bool ExecuteJavascript(string code)
        {
            return ExecuteJavascript(code, null, 0);
        }

        /// <summary>Records the script; a plain "window.location.href='url';" loads url.</summary>
        public bool ExecuteJavascript(string code, string scriptUrl, int startLine)
        {
            // No script runs in this stub and true is always returned, unlike NanUI, which runs
            // the code in the page.
            ExecutedScripts.Enqueue(code);
            var navigation = Regex.Match(code, @"^window\.location\.href='(.*)';$");
            if (navigation.Success)
            {
                LoadUrl(navigation.Groups[1].Value);
            }
            return true;
        }

        /// <summary>
        /// Only counts calls in this stub, unlike NanUI, which opens DevTools.
        /// </summary>
        public void ShowDevTools()
        {
            DevToolsShown++;
        }

        /// <summary>Test hook: the page calls a registered function, e.g. "CefObject.CSharpInvokeAsync"; each argument is passed as its JSON value.</summary>
        public void InvokeFromPage(string function, params object[] args)
        {
            object target = GlobalObject;
            foreach (var name in function.Split('.'))
            {
                target = ((JSObject)target)[name];
            }
            ((JSFunction)target).Invoke(args.Select(a => new CfrV8Value(JToken.FromObject(a))).ToArray());
        }
    }
}
