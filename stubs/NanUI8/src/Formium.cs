// Stand-in for NanUI 0.8's browser window (NetDimension.NanUI8.Formium and HostWindow): the host form shows the loaded URL as text and draws no page;
// it records loads and scripts, keeps registered JS objects, and has hooks that make calls as the page or the browser would.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using NetDimension.NanUI8.Browser;
using NetDimension.NanUI8.JavaScript;

namespace NetDimension.NanUI8
{
    public static class HostWindow
    {
        public enum HostWindowType
        {
            Borderless
        }
    }

    public class Formium
    {
        public readonly ConcurrentQueue<string> LoadedUrls = new ConcurrentQueue<string>();
        public readonly ConcurrentQueue<string> ExecutedScripts = new ConcurrentQueue<string>();
        public readonly Dictionary<string, JavaScriptValue> ExternalObjects = new Dictionary<string, JavaScriptValue>();
        private readonly Label page = new Label { Dock = DockStyle.Fill };

        public Formium()
        {
            HostWindowInternal = new Form();
            HostWindowInternal.Controls.Add(page);
            HostWindowInternal.FormBorderStyle = WindowType == HostWindow.HostWindowType.Borderless ? FormBorderStyle.None : FormBorderStyle.Sizable;
            HostWindowInternal.Load += (s, e) =>
            {
                OnReady();
                if (!string.IsNullOrEmpty(StartUrl))
                {
                    LoadUrl(StartUrl);
                }
            };
        }

        public virtual HostWindow.HostWindowType WindowType { get; }

        public virtual string StartUrl
        {
            get { return null; }
        }

        protected internal Form HostWindowInternal { get; }

        public FormStartPosition StartPosition
        {
            set { HostWindowInternal.StartPosition = value; }
        }

        public bool TopMost
        {
            set { HostWindowInternal.TopMost = value; }
        }

        public bool AutoShowMask { get; set; }

        public event EventHandler<LoadEndEventArgs> LoadEnd;

        public event EventHandler<BeforePopupEventArgs> BeforePopup;

        /// <summary>Called once the browser is ready, before the start page loads.</summary>
        protected virtual void OnReady()
        {
        }

        protected void InvokeIfRequired(Action action)
        {
            if (HostWindowInternal.InvokeRequired)
            {
                HostWindowInternal.Invoke(action);
            }
            else
            {
                action();
            }
        }

        public void LoadUrl(string url)
        {
            Console.WriteLine("[page] load " + url);
            LoadedUrls.Enqueue(url);
            InvokeIfRequired(() => page.Text = url);
            LoadEnd?.Invoke(this, new LoadEndEventArgs());
        }

        public void ExecuteJavaScript(string script)
        {
            ExecutedScripts.Enqueue(script);
        }

        public void RegisterExternalObjectValue(string name, JavaScriptValue value)
        {
            ExternalObjects[name] = value;
        }

        /// <summary>Test hook: calls a registered function ("CefObject.CSharpInvokeAsync") with string arguments, as the page would.</summary>
        public void InvokeFromPage(string path, params string[] args)
        {
            var names = path.Split('.');
            var value = ExternalObjects[names[0]];
            foreach (var name in names.Skip(1))
            {
                value = value.Values[name];
            }
            value.Function(args.Select(a => new JavaScriptValue(a)).ToArray());
        }

        /// <summary>Test hook: the page opens a popup; answers whether the handlers took it over.</summary>
        public bool RaiseBeforePopup(string url)
        {
            var e = new BeforePopupEventArgs(url);
            BeforePopup?.Invoke(this, e);
            return e.Handled;
        }
    }
}
