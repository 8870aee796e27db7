extern alias NanUI6;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using GALDALIA.Basic.Util;
using GALDALIA.Main.Startup;
using GALDALIA.NanUI.Core;
using GALDALIA.Plugin.Core;
using GALDALIA.Plugin.Entity.EInvoice;
using Formium = NanUI6::NetDimension.NanUI.Formium;

namespace Program.Tests
{
    /// <summary>
    /// The client run inside the test as Main runs it (config.ini's name and version, the Init plug-in, the master window in
    /// the default engine), over a copy of the install folder whose settings point at a gateway stand-in of its own.
    /// </summary>
    public sealed class ClientInProcess : IDisposable
    {
        public readonly ClientCopy Copy = new ClientCopy();
        public readonly string GatewayUrl;
        public readonly PluginService Host = new PluginService();
        public readonly Formium Page;
        private readonly Process gateway;
        private readonly Thread ui;
        private readonly string workingDirectory = Environment.CurrentDirectory;
        private readonly string configHome = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");

        /// <param name="userHome">The user's settings folder (XDG_CONFIG_HOME); by default one of the copy's own.</param>
        public ClientInProcess(bool consent, Action<PluginService> beforeWindow = null, string userHome = null)
        {
            gateway = Client.StartGateway(out GatewayUrl);
            foreach (var file in Directory.GetFiles(Copy.PathOf("Config"), "*.json", SearchOption.AllDirectories))
            {
                File.WriteAllText(file, File.ReadAllText(file).Replace("http://127.0.0.1:18080/", GatewayUrl));
            }
            Environment.CurrentDirectory = Copy.Dir;
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", userHome ?? Path.Combine(Copy.Home, ".config"));
            Host.AppInfo.ProductName = IniFileHelper.IniReadvalue(Copy.PathOf("config.ini"), "Version", "name", 100);
            Host.AppInfo.CurrentVersion = IniFileHelper.IniReadvalue(Copy.PathOf("config.ini"), "Version", "ver", 100);
            var init = (IInitializerPlugin)((dynamic)Host).Init;
            // Started "by plug-in", the IM plug-in leaves the robot alone: its shared-memory listener would outlive this
            // client in the test process and take the robot's data meant for the IM tests.
            init.InitProgramArg(new[] { "ByPlugin" });
            init.Init("");
            init.SetProtocolInfo(new EInvoiceProtocolInfo { IsEmpower = consent });
            beforeWindow?.Invoke(Host);
            var form = Host.GetStartCefForm(Host.StartupInfo.Master);
            ui = new Thread(() =>
            {
                // As Main does: a window's exception is logged, and the client goes on.
                Application.ThreadException += (sender, e) => Host.Logger.Error("Application系统级别错误:", e.Exception);
                new CefInitializer(Host).LoadCef(form);
            });
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            WaitUntil(() => Host.MainForm != null && Host.MainForm.IsHandleCreated && ((Formium)Host.MainForm).LoadedUrls.Count > 0);
            Page = (Formium)Host.MainForm;
        }

        public static bool WaitUntil(Func<bool> condition, int timeoutMs = 20000)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.ElapsedMilliseconds > timeoutMs)
                {
                    return false;
                }
                Thread.Sleep(50);
            }
            return true;
        }

        /// <summary>The newest script the page was given that starts with start, waiting for one.</summary>
        public string Script(string start, int timeoutMs = 20000)
        {
            string script = null;
            WaitUntil(() =>
            {
                lock (Page.ExecutedScripts)
                {
                    script = Page.ExecutedScripts.LastOrDefault(s => s.StartsWith(start));
                }
                return script != null;
            }, timeoutMs);
            return script;
        }

        /// <summary>A page call CefObject.CSharpInvoke(action, arg) on the master window; answers the getApiData it got.</summary>
        public string Call(string action, string arg = "")
        {
            lock (Page.ExecutedScripts)
            {
                Page.ExecutedScripts.RemoveAll(s => s.StartsWith("getApiData('" + action + "'"));
            }
            Page.InvokeFromPage("CefObject.CSharpInvoke", action, arg);
            return Script("getApiData('" + action + "'");
        }

        /// <summary>Runs the action on the master window's thread (waiting while Mono recreates the window's handle).</summary>
        public void OnUi(Action action)
        {
            WaitUntil(() => Host.MainForm.IsHandleCreated);
            Host.MainForm.Invoke(action);
        }

        /// <summary>The open windows with the given title.</summary>
        public Form[] Windows(string title)
        {
            return Windows(f => f.Text == title);
        }

        public Form[] Windows(Func<Form, bool> which)
        {
            Form[] forms = null;
            OnUi(() => forms = Application.OpenForms.Cast<Form>().Where(f => !f.IsDisposed && which(f)).ToArray());
            return forms;
        }

        public void Dispose()
        {
            try
            {
                OnUi(() => Application.OpenForms.Cast<Form>().ToList().ForEach(f => f.Close()));
                ui.Join(10000);
                // The floating windows are one per process (the client runs one host); the next client here gets new ones.
                var plugin = Host.GetPluginByName(Host.StartupInfo.Master).GetType().Assembly;
                foreach (var window in new[] { "SuspensionForm", "Frm_expand" })
                {
                    plugin.GetType("GALDALIA.ElectronInvoice.Plugin." + window).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
                }
            }
            finally
            {
                gateway.Kill();
                Environment.CurrentDirectory = workingDirectory;
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", configHome);
                Copy.Dispose();
            }
        }
    }
}
