// Stand-in for CefSharp.WinForms.ChromiumWebBrowser: a label that shows the URL it loads, records the
// URLs, scripts and dev-tools openings, and has test hooks that call a bound object as the page would
// and raise the handlers with the arguments given. It draws no page.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace CefSharp.WinForms
{
    public class ChromiumWebBrowser : Label, IWebBrowser
    {
        public readonly List<string> LoadedUrls = new List<string>();
        public readonly List<string> ExecutedScripts = new List<string>();
        public int DevToolsOpened;
        private readonly List<string> pageLoadScripts = new List<string>();

        public ChromiumWebBrowser(string address)
        {
            Load(address);
        }

        public ILifeSpanHandler LifeSpanHandler { get; set; }
        public IDownloadHandler DownloadHandler { get; set; }
        public IKeyboardHandler KeyboardHandler { get; set; }
        public JavascriptObjectRepository JavascriptObjectRepository { get; } = new JavascriptObjectRepository();
        public event EventHandler<LoadErrorEventArgs> LoadError;

        public void Load(string url)
        {
            Console.WriteLine("[page] load " + url);
            lock (LoadedUrls)
            {
                LoadedUrls.Add(url);
            }
            if (InvokeRequired)
            {
                BeginInvoke(new Action(() => Text = url));
            }
            else
            {
                Text = url;
            }
            pageLoadScripts.ForEach(ExecuteScriptAsync);
        }

        public void ExecuteScriptAsync(string script)
        {
            lock (ExecutedScripts)
            {
                ExecutedScripts.Add(script);
            }
        }

        /// <summary>Runs the script on each later Load.</summary>
        public void ExecuteScriptAsyncWhenPageLoaded(string script, bool oneTime = true)
        {
            pageLoadScripts.Add(script);
        }

        public void ShowDevTools()
        {
            DevToolsOpened++;
        }

        /// <summary>Test hook: calls "Object.method" of a bound object as the page would; missing arguments take their defaults.</summary>
        public object InvokeFromPage(string call, params object[] args)
        {
            var names = call.Split('.');
            var target = JavascriptObjectRepository.Objects[names[0]];
            var camel = JavascriptObjectRepository.CamelCase[names[0]];
            var method = target.GetType().GetMethods().First(m => (camel ? char.ToLower(m.Name[0]) + m.Name.Substring(1) : m.Name) == names[1]);
            return method.Invoke(target, method.GetParameters().Select((p, i) => i < args.Length ? args[i] : p.DefaultValue).ToArray());
        }

        /// <summary>Test hook: a popup to the URL; answers whether the handler cancelled it.</summary>
        public bool RaiseBeforePopup(string targetUrl)
        {
            bool noJavascriptAccess = false;
            IWebBrowser newBrowser;
            return LifeSpanHandler.OnBeforePopup(this, null, null, targetUrl, null, WindowOpenDisposition.NewForegroundTab, true, null, null, null, ref noJavascriptAccess, out newBrowser);
        }

        /// <summary>Test hook: a download; answers the path the handler continued with, or null.</summary>
        public string RaiseBeforeDownload(string suggestedName)
        {
            var callback = new Callback();
            DownloadHandler.OnBeforeDownload(this, null, new DownloadItem { SuggestedFileName = suggestedName }, callback);
            return callback.Path;
        }

        /// <summary>Test hook: a key pressed down; answers the handler's result.</summary>
        public bool RaiseKeyEvent(int windowsKeyCode)
        {
            return KeyboardHandler.OnKeyEvent(this, null, KeyType.RawKeyDown, windowsKeyCode, 0, CefEventFlags.None, false);
        }

        /// <summary>Test hook: the page failed to load.</summary>
        public void RaiseLoadError(int errorCode, string errorText, string failedUrl)
        {
            LoadError?.Invoke(this, new LoadErrorEventArgs { ErrorCode = errorCode, ErrorText = errorText, FailedUrl = failedUrl });
        }

        private class Callback : IBeforeDownloadCallback
        {
            public string Path;

            public void Continue(string downloadPath, bool showDialog)
            {
                Path = downloadPath;
            }
        }
    }
}
