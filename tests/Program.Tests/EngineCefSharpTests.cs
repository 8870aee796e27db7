/*
 * Drives the CefSharp engine's CefWindow through its public calls and through events raised on its
 * browser object, then checks what the browser recorded: loaded URLs, executed scripts, dev tools
 * openings and log lines. Each test builds its own window on a fresh TestHost. The window reads
 * that host's settings and plugin table while it runs, so a test can change them after the window
 * exists. Page calls into C# may answer on another thread, so scripts are read under a lock and
 * waited for by polling.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using CefSharp.WinForms;
using GALDALIA.Cef.CefSharp7;
using GALDALIA.Cef.Core.Interface;
using GALDALIA.Plugin.Entity;
using GALDALIA.Plugin.Entity.CefModel;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// The CefSharp79 engine (GALDALIA.Cef.CefSharp7) on the CefSharp stand-in, created as GALDALIA.NanUI.Core creates it.
    /// </summary>
    public class EngineCefSharpTests
    {
        /// <summary>
        /// xUnit builds a new class instance for every test, so each test gets its own host, plugin
        /// table and log.
        /// </summary>
        private readonly TestHost host = new TestHost();

        private static string[] Scripts(ChromiumWebBrowser browser)
        {
            // Async bridge answers append to this list from another thread; locking and copying
            // gives a stable snapshot to search.
            lock (browser.ExecutedScripts)
            {
                return browser.ExecutedScripts.ToArray();
            }
        }

        /// <summary>The first script run that starts so, waiting up to five seconds for it.</summary>
        private static string WaitScript(ChromiumWebBrowser browser, string start)
        {
            // 100 tries 50 ms apart give the five seconds; an answer that is already there returns
            // on the first try.
            for (var i = 0; i < 100; i++)
            {
                var script = Scripts(browser).FirstOrDefault(s => s.StartsWith(start));
                if (script != null)
                {
                    return script;
                }
                Thread.Sleep(50);
            }
            // On timeout an empty string comes back, so the caller's Assert.Contains fails on the
            // missing text.
            return string.Empty;
        }

        [Fact]
        public void InitCef_RunsTheMainWindow_WithTheRemoteDebuggingPortAndCachePath()
        {
            using (var window = new CefWindow(host))
            {
                var shown = false;
                // The handler records that InitCef showed the window and then queues its close,
                // which ends the run InitCef started; BeginInvoke lets Shown finish before the
                // form closes.
                window.Shown += (s, e) =>
                {
                    shown = true;
                    window.BeginInvoke(new Action(window.Close));
                };
                // Enabling remote debugging on 9222 must reach CefSharp's global settings, and the
                // cache path must be CefCache under the application's base directory.
                new CefInitializer().InitCef(new MainWin(window), new RemoteDebuggingInfo { RemoteDebuggEnable = true, RemoteDebuggingPort = 9222 });
                Assert.True(shown);
                Assert.Equal(9222, CefSharp.Cef.Settings.RemoteDebuggingPort);
                Assert.Equal(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CefCache"), CefSharp.Cef.Settings.CachePath);
            }
        }

        [Fact]
        public void Window_IsABorderlessFormFilledByTheBrowser_AndLoadsTheStartPage()
        {
            using (var window = new CefWindow(host))
            {
                // The window is its own container form, so GetCefContainerForm hands back the same
                // object.
                Assert.Same(window, window.GetCefContainerForm());
                Assert.Equal(FormBorderStyle.None, window.FormBorderStyle);
                Assert.Equal(DockStyle.Fill, window.CefWebBrowser.Dock);
                // An empty resource name is accepted; only the following LoadCefUrl is checked, as
                // the browser's last load.
                window.InitAndRegesitedCefResources("");
                window.LoadCefUrl("http://appclient.pages.example/index.html");
                Assert.Equal("http://appclient.pages.example/index.html", window.CefWebBrowser.LoadedUrls.Last());
            }
        }

        [Fact]
        public void OpenSubWindow_OpensReshowsAndReloadsByWinId_AndThePageHidesOrClosesIt()
        {
            using (var window = new CefWindow(host))
            {
                var hidden = 0;
                var bounds = new Rectangle(10, 20, 300, 200);
                // Bounds at 10,20 sized 300x200 must give a 300x200 client area. The location
                // takes no part in the size check. HideCallback counts how often the page hides
                // the window.
                var info = new SubCefWindowInfo { WinId = "guide", Url = "http://a.example/1", NormalWinBounds = bounds, HideCallback = () => hidden++ };
                window.OpenSubWindow(info);
                var sub = window.SubWindowList["guide"];
                Assert.True(sub.Visible);
                Assert.Equal(bounds.Size, sub.ClientSize);
                Assert.Equal("http://a.example/1", sub.CefWebBrowser.LoadedUrls.Last());
                // Opening injects a script that gives the page window.hideSubWin, which forwards
                // to CefObject.HideSubWin.
                Assert.Contains(Scripts(sub.CefWebBrowser), s => s.Contains("window.hideSubWin=function(){CefObject.HideSubWin();}"));

                // A page call to CefObject.HideSubWin hides the window without disposing it and
                // runs HideCallback exactly once.
                sub.CefWebBrowser.InvokeFromPage("CefObject.HideSubWin");
                Assert.False(sub.Visible);
                Assert.Equal(1, hidden);

                // Same WinId with Reload set: the kept window is reused, shown again and sent to
                // the new URL, rather than a second window being made.
                window.OpenSubWindow(new SubCefWindowInfo { WinId = "guide", Url = "http://a.example/2", NormalWinBounds = bounds, Reload = true });
                Assert.Same(sub, window.SubWindowList["guide"]);
                Assert.True(sub.Visible);
                Assert.Equal("http://a.example/2", sub.CefWebBrowser.LoadedUrls.Last());
                // Events for a sub window reach its page as jsApi(name,data).
                window.InvokeSubWindowEvent("guide", "notice", "x");
                Assert.Contains("jsApi('notice','x');", Scripts(sub.CefWebBrowser));

                // CloseSubWin disposes the window, so reopening the same WinId builds a new one in
                // its place.
                sub.CefWebBrowser.InvokeFromPage("CefObject.CloseSubWin");
                Assert.True(sub.IsDisposed);
                window.OpenSubWindow(info);
                Assert.NotSame(sub, window.SubWindowList["guide"]);
                window.SubWindowList["guide"].Close();

                var screen = new Rectangle(0, 0, 900, 640);
                // With Maximized set, MaxWinBounds decides the client size, 900x640 here, not the
                // 300x200 normal bounds.
                window.OpenSubWindow(new SubCefWindowInfo { WinId = "tax", Url = "http://a.example/3", NormalWinBounds = bounds, Maximized = true, MaxWinBounds = screen });
                Assert.Equal(screen.Size, window.SubWindowList["tax"].ClientSize);
                window.SubWindowList["tax"].Close();
            }
        }

        [Fact]
        public void SendInfoToUIForm_PushesJsApiOrThePagesOwnFunction_ToTheMainWindowByDefault()
        {
            using (var window = new CefWindow(host))
            {
                // A null target in SendInfoToUIForm sends to the host's CefWindow, so it is set
                // first.
                host.CefWindow = window;
                // Flag false wraps the call as jsApi(name,data), and the single quote in O'Neil is
                // escaped to \' so the script string stays closed.
                window.SendInfoToUIForm("loginSuccess", false, "{\"name\":\"O'Neil\"}", null);
                // Flag true calls the page function of that name directly:
                // ReceiveClientMessages('{}').
                window.SendInfoToUIForm("ReceiveClientMessages", true, "{}", window);
                Assert.Contains("jsApi('loginSuccess','{\"name\":\"O\\'Neil\"}');", Scripts(window.CefWebBrowser));
                Assert.Contains("ReceiveClientMessages('{}');", Scripts(window.CefWebBrowser));

                window.Show();
                window.UpdateShowInTaskbar(false);
                Assert.False(window.ShowInTaskbar);
            }
        }

        [Fact]
        public void Handlers_SuppressPopups_SaveDownloadsToTheDesktop_F5Reloads_F12OnlyWhenAllowed_LogLoadErrors()
        {
            using (var window = new CefWindow(host))
            {
                var browser = window.CefWebBrowser;
                // RaiseBeforePopup answers true for both a web URL and a file URL, so neither
                // opens as a popup.
                Assert.True(browser.RaiseBeforePopup("http://example.com/help"));
                Assert.True(browser.RaiseBeforePopup("file:///etc/hosts"));
                // Downloads are saved to the Desktop under the suggested file name.
                Assert.Equal(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), "a.pdf"), browser.RaiseBeforeDownload("a.pdf"));

                // 116 is the F5 virtual-key code; it makes the page reload through
                // window.location.reload().
                browser.RaiseKeyEvent(116);
                Assert.Contains("window.location.reload();", Scripts(browser));
                // 123 is F12. Dev tools stay closed while IsShowDevTool is false. The setting is
                // read when the key arrives, so turning it on afterwards takes effect without a
                // new window.
                browser.RaiseKeyEvent(123);
                Assert.Equal(0, browser.DevToolsOpened);
                host.CefCustomSettingInfo.IsShowDevTool = true;
                browser.RaiseKeyEvent(123);
                Assert.Equal(1, browser.DevToolsOpened);

                // A failed load writes its error code, text and URL to the host log in this
                // comma-separated form.
                browser.RaiseLoadError(-105, "NAME_NOT_RESOLVED", "http://x.example/");
                Assert.Contains(host.Log, l => l.Contains("load error,errorcode:-105,errortext:NAME_NOT_RESOLVED,failurl:http://x.example/"));
            }
        }

        [Fact]
        public void Bridge_CallsAPluginsPublicMethod_AndAnswersThroughGetApiData()
        {
            // Registered before the window is built, under Echo, the prefix of the page's action
            // names.
            host.Plugins["Echo"] = new EchoPlugin();
            using (var window = new CefWindow(host))
            {
                var browser = window.CefWebBrowser;
                // Echo_Say-17 splits into plugin Echo, method Say and serial 17. The async answer
                // arrives later as getApiData('Echo_Say',json), with the serial in the JSON and
                // the quote in it's escaped to \'.
                browser.InvokeFromPage("CefObject.CSharpInvokeAsync", "Echo_Say-17", "it's");
                var answer = WaitScript(browser, "getApiData('Echo_Say',");
                Assert.Contains("\"SerialNo\":\"17\",\"Success\":true", answer);
                Assert.Contains("\"Data\":\"it\\'s\"", answer);

                // The sync call has no serial; the dictionary fills Sum's Numbers parameter by
                // property name, so A=2 and B=3 give Data 5.
                browser.InvokeFromPage("CefObject.CSharpInvoke", "Echo_Sum", new Dictionary<string, object> { { "A", 2 }, { "B", 3 } });
                Assert.Contains("\"Data\":5", WaitScript(browser, "getApiData('Echo_Sum',"));

                // An unknown method answers Success false with code 803, a throwing method with
                // 801, each keeping its serial.
                browser.InvokeFromPage("CefObject.CSharpInvokeAsync", "Echo_Nope-18");
                Assert.Contains("\"SerialNo\":\"18\",\"Success\":false,\"CustomMsg\":\"方法Echo_Nope执行失败：方法解析异常\",\"ErrorCode\":803", WaitScript(browser, "getApiData('Echo_Nope',"));
                browser.InvokeFromPage("CefObject.CSharpInvokeAsync", "Echo_Fail-19");
                Assert.Contains("\"SerialNo\":\"19\",\"Success\":false,\"CustomMsg\":\"方法Echo_Fail执行失败：方法执行异常\",\"ErrorCode\":801", WaitScript(browser, "getApiData('Echo_Fail',"));
            }
        }

        /// <summary>
        /// Public methods are found by the name after the plugin prefix; each CefResponseMsg
        /// becomes the JSON of the answer.
        /// </summary>
        public class EchoPlugin
        {
            public CefResponseMsg Say(string text)
            {
                return new CefResponseMsg { Success = true, Data = text };
            }

            public CefResponseMsg Sum(Numbers numbers)
            {
                return new CefResponseMsg { Success = true, Data = numbers.A + numbers.B };
            }

            /// <summary>
            /// Throws so that the bridge answers with its failure message and code.
            /// </summary>
            public CefResponseMsg Fail()
            {
                throw new InvalidOperationException("fails");
            }
        }

        /// <summary>
        /// Target type for Sum; the page's keys A and B fill these properties.
        /// </summary>
        public class Numbers
        {
            public int A { get; set; }
            public int B { get; set; }
        }

        /// <summary>
        /// Hands InitCef the already built window as both its form and its ICefWindow.
        /// </summary>
        private class MainWin : ICefForm
        {
            private readonly CefWindow window;

            public MainWin(CefWindow window)
            {
                this.window = window;
            }

            public Form GetCefForm()
            {
                return window;
            }

            public ICefWindow GetCefWindow()
            {
                return window;
            }
        }
    }
}
