/*
 * Exercises the NanUI7 engine the way the application starts it. InitCef runs on its own STA
 * thread and asks Shell for the main form, while each test's steps run on the test thread against
 * the shown window. Reads of form state go to the UI thread through OnUi. Sub windows and bridge
 * answers are polled for, since they finish on other threads. Run closes the window and joins the
 * thread afterwards.
 */
extern alias NanUI7;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using GALDALIA.Cef.Core.Interface;
using GALDALIA.Cef.NanUI7;
using GALDALIA.Plugin.Entity;
using GALDALIA.Plugin.Entity.CefModel;
using Newtonsoft.Json.Linq;
using Xunit;
using Bootstrap = NanUI7::NetDimension.NanUI.Bootstrap;
using Browser = NanUI7::NetDimension.NanUI.Browser.BrowserCore;
using CfxKeyEventType = NanUI7::Chromium.CfxKeyEventType;

namespace Program.Tests
{
    /// <summary>Mono's WinForms windows on their own threads: run alone, after the parallel tests.</summary>
    [CollectionDefinition("NanUI7 windows", DisableParallelization = true)]
    public class NanUI7Windows
    {
    }

    /// <summary>
    /// The NanUI7 engine (GALDALIA.Cef.NanUI7) on its stand-in, created as GALDALIA.NanUI.Core creates it, its main window run by InitCef.
    /// </summary>
    [Collection("NanUI7 windows")]
    public class EngineNanUI7Tests
    {
        /// <summary>
        /// Given to TestHost as the start page, which InitCef and an empty LoadCefUrl both load.
        /// </summary>
        private const string StartUrl = "http://client.pages.example/index.html";

        /// <summary>The master plug-in's side, as GALDALIA.ElectronInvoice.Plugin MainForm: its form is the engine window's ContainerForm.</summary>
        private class Shell : ICefForm
        {
            private readonly TestHost host;
            /// <summary>
            /// Set when the main form is shown, and also when InitCef fails, so Run's wait is
            /// released in both cases.
            /// </summary>
            public readonly ManualResetEventSlim Shown = new ManualResetEventSlim();
            public CefWindow Window;

            public Shell(TestHost host)
            {
                this.host = host;
            }

            public Form GetCefForm()
            {
                // The window is built only when InitCef asks for the form, so it is created on the
                // UI thread; the host then points at it as CefWindow and MainForm.
                Window = new CefWindow(host);
                host.CefWindow = Window;
                host.MainForm = Window.GetCefContainerForm();
                host.MainForm.Shown += (s, e) => Shown.Set();
                return host.MainForm;
            }

            public ICefWindow GetCefWindow()
            {
                return Window;
            }
        }

        public class DemoPlugin
        {
            public CefResponseMsg Echo(string text)
            {
                return new CefResponseMsg { Success = true, Data = text };
            }

            /// <summary>
            /// Parameters are named text and count, so page objects must use these keys.
            /// </summary>
            public CefResponseMsg Join(string text, int count)
            {
                return new CefResponseMsg { Success = true, Data = text + count };
            }

            /// <summary>
            /// Uses the NanUI6 tests' Filled type, so both engines are held to the same conversion.
            /// </summary>
            public CefResponseMsg Fill(EngineNanUI6Tests.Filled data)
            {
                return new CefResponseMsg { Success = true, Data = data };
            }
        }

        /// <summary>The page passes an object: lists, numbers, a date and an enum fill the parameter; the answer keeps backslashes and quotes.</summary>
        private static void AssertFilled(Browser browser, string function, string action)
        {
            // Filling is passed as the object itself, and the answer is picked by action name and
            // the text Path.
            browser.InvokeFromPage(function, action, EngineNanUI6Tests.Filling);
            Assert.True(JToken.DeepEquals(JObject.FromObject(EngineNanUI6Tests.Filling), ApiData(browser.ExecutedScripts, "Demo_Fill", "Path")["Data"]));
        }

        /// <summary>Runs InitCef on its own thread, gives the shown main window to the steps, then closes it.</summary>
        private static void Run(TestHost host, Action<CefWindow> steps, RemoteDebuggingInfo remote = null)
        {
            var shell = new Shell(host);
            Exception failure = null;
            // InitCef blocks while the main form is open, so it gets its own thread; a failure is
            // kept and Shown is set so the wait below ends.
            var ui = new Thread(() =>
            {
                try
                {
                    new CefInitializer().InitCef(shell, remote);
                }
                catch (Exception ex)
                {
                    failure = ex;
                    shell.Shown.Set();
                }
            });
            // WinForms forms and their message loop need a single-threaded apartment.
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            // Waits up to 20 seconds for the main form to appear; a captured failure then fails
            // the test.
            Assert.True(shell.Shown.Wait(20000));
            Assert.Null(failure);
            try
            {
                // Steps run on the test thread, not the UI thread, so form state must be read
                // through OnUi.
                steps(shell.Window);
            }
            finally
            {
                // The close is posted to the UI thread, ending InitCef's run; the join checks that
                // the thread finished within 20 seconds.
                shell.Window.CefForm.BeginInvoke(new Action(shell.Window.CefForm.Close));
                Assert.True(ui.Join(20000));
            }
        }

        private static T OnUi<T>(CefWindow win, Func<T> func)
        {
            // Control.Invoke runs func on the form's thread and returns its result as object,
            // which is cast back to T.
            return (T)win.CefForm.Invoke(func);
        }

        /// <summary>Waits until the UI thread keeps an open sub window under winId that has loaded url; under Mono a window's Show runs queued calls, so OpenSubWindow's work may finish late.</summary>
        private static SubCefWindow SubWindow(CefWindow win, string winId, string url)
        {
            SubCefWindow sub = null;
            // The list is read on the UI thread. A disposed window still kept under the id is
            // skipped, so a window the page closed is not taken for its replacement.
            Assert.True(ClientInProcess.WaitUntil(() => (sub = OnUi(win, () => win.SubWindowList.TryGetValue(winId, out var kept) && !kept.CefForm.IsDisposed ? kept : null)) != null
                && sub.WebBrowser.LoadedUrls.Contains(url)), winId + " " + url);
            return sub;
        }

        /// <summary>Waits for the page's getApiData call of actionName and answers its JSON.</summary>
        private static JObject ApiData(IEnumerable<string> scripts, string actionName, string contains)
        {
            // Answers are matched by prefix plus a text such as the quoted serial "5", because one
            // action can answer several times.
            var prefix = "getApiData('" + actionName + "','";
            // 200 tries 50 ms apart, about ten seconds, then a TimeoutException naming the prefix.
            for (var i = 0; i < 200; i++)
            {
                var script = scripts.FirstOrDefault(s => s.StartsWith(prefix) && s.Contains(contains));
                if (script != null)
                {
                    // Cuts the prefix and the three closing characters, then unescapes quotes and
                    // backslashes before parsing the JSON.
                    return JObject.Parse(Regex.Unescape(script.Substring(prefix.Length, script.Length - prefix.Length - 3)));
                }
                Thread.Sleep(50);
            }
            throw new TimeoutException(prefix);
        }

        [Fact]
        public void InitCef_RunsTheSizedMainWindowWithRemoteDebugging_AndLoadsTheStartPage()
        {
            var host = new TestHost(StartUrl);
            // MasterWinSize sets the form's outer size, 800x600, not its client area.
            host.AppInfo.MasterWinSize = new WinSize { Width = 800, Height = 600 };
            Run(host, win =>
            {
                var settings = Bootstrap.Current.Settings;
                Assert.Equal(9222, settings.RemoteDebuggingPort);
                Assert.EndsWith("CefCache", settings.CachePath);
                Assert.Equal(new Size(800, 600), OnUi(win, () => win.GetCefContainerForm().Size));
                Assert.Equal("Program", OnUi(win, () => win.GetCefContainerForm().Text));
                // InitCef has already loaded the start page once.
                Assert.Equal(new[] { StartUrl }, win.CefWebBrowser.LoadedUrls);

                win.InitAndRegesitedCefResources("");
                // An empty URL falls back to the start page, so it is loaded a second time.
                win.LoadCefUrl("");
                Assert.Equal(new[] { StartUrl, StartUrl }, win.CefWebBrowser.LoadedUrls);
            }, new RemoteDebuggingInfo { RemoteDebuggEnable = true, RemoteDebuggingPort = 9222 });
        }

        [Fact]
        public void OpenSubWindow_OpensReshowsAndReloadsByWinId_AndThePageHidesClosesAndCallsPlugins()
        {
            var host = new TestHost(StartUrl);
            host.Plugins["Demo"] = new DemoPlugin();
            var hidden = false;
            // No IsVisible here, yet the window still shows; HideCallback sets hidden.
            var info = new SubCefWindowInfo { WinId = "guide", Url = "http://x/guide", NormalWinBounds = new Rectangle(10, 10, 400, 300), HideCallback = () => hidden = true };
            Run(host, win =>
            {
                win.OpenSubWindow(info);
                var sub = SubWindow(win, "guide", "http://x/guide");
                Assert.True(OnUi(win, () => sub.CefForm.Visible));
                Assert.Equal(new Size(400, 300), OnUi(win, () => sub.CefForm.ClientSize));

                // Same WinId with Reload and no bounds: the kept window loads the new URL, and
                // SubWindow returns the same object.
                win.OpenSubWindow(new SubCefWindowInfo { WinId = "guide", Url = "http://x/again", Reload = true });
                Assert.Same(sub, SubWindow(win, "guide", "http://x/again"));

                // Serial 5. An anonymous object fills text and count, giving b3, and ApiData picks
                // this answer by the quoted serial.
                sub.WebBrowser.InvokeFromPage("CefObject.CSharpInvokeAsync", "Demo_Join-5", new { text = "b", count = 3 });
                Assert.Equal("b3", (string)ApiData(sub.WebBrowser.ExecutedScripts, "Demo_Join", "\"5\"")["Data"]);
                sub.WebBrowser.InvokeFromPage("CefObject.CSharpInvokeAsync", "Demo_Nope-6", "x");
                // An unknown method answers with code 801.
                Assert.Equal(801, (int)ApiData(sub.WebBrowser.ExecutedScripts, "Demo_Nope", "\"6\"")["ErrorCode"]);

                AssertFilled(sub.WebBrowser, "CefObject.CSharpInvokeAsync", "Demo_Fill-7");
                win.InvokeSubWindowEvent("guide", "notice", @"it's C:\new");
                Assert.Contains(@"jsApi('notice','it\'s C:\\new');", sub.WebBrowser.ExecutedScripts);
                // From a sub window to the main window, jsApi carries the same escaping of quote
                // and backslash.
                sub.SendInfoToUIForm("forward", false, @"it's C:\new", win);
                Assert.Contains(@"jsApi('forward','it\'s C:\\new');", win.CefWebBrowser.ExecutedScripts);

                // hideSubWin hides without disposing and runs HideCallback.
                sub.WebBrowser.InvokeFromPage("hideSubWin");
                Assert.False(OnUi(win, () => sub.CefForm.Visible));
                Assert.True(hidden);

                // closeSubWin disposes the window, so reopening the same info gives a new one.
                sub.WebBrowser.InvokeFromPage("closeSubWin");
                Assert.True(OnUi(win, () => sub.CefForm.IsDisposed));
                win.OpenSubWindow(info);
                Assert.NotSame(sub, SubWindow(win, "guide", "http://x/guide"));

                // Without a WinId the window is kept under the empty key, and a second such open
                // gives a different window instead of reusing it.
                win.OpenSubWindow(new SubCefWindowInfo { Url = "http://x/one" });
                var one = SubWindow(win, "", "http://x/one");
                win.OpenSubWindow(new SubCefWindowInfo { Url = "http://x/two" });
                Assert.NotSame(one, SubWindow(win, "", "http://x/two"));
            });
        }

        [Fact]
        public void SendInfoToUIForm_PushesJsApiOrThePagesOwnFunction()
        {
            Run(new TestHost(StartUrl), win =>
            {
                // A trailing CRLF on the data is dropped: {"a":1} followed by CRLF becomes
                // jsApi('loginSuccess','{"a":1}').
                win.SendInfoToUIForm("loginSuccess", false, "{\"a\":1}\r\n", win);
                win.SendInfoToUIForm("ReceiveClientMessages", true, "hello", win);
                // The data holds C:\\new with two backslashes; in the script each is doubled,
                // giving four, and it's becomes it\'s.
                win.SendInfoToUIForm("loginSuccess", false, "{\"a\":\"C:\\\\new it's\"}", win);
                Assert.Contains("jsApi('loginSuccess','{\"a\":\"C:\\\\\\\\new it\\'s\"}');", win.CefWebBrowser.ExecutedScripts);
                Assert.Contains("jsApi('loginSuccess','{\"a\":1}');", win.CefWebBrowser.ExecutedScripts);
                Assert.Contains("ReceiveClientMessages('hello');", win.CefWebBrowser.ExecutedScripts);
            });
        }

        [Fact]
        public void PopupsDownloadsAndKeys_FollowTheEngine()
        {
            var host = new TestHost(StartUrl);
            Run(host, win =>
            {
                var browser = win.CefWebBrowser;
                // A popup for a local http URL is claimed with true.
                Assert.True(browser.LifeSpanHandler.RaiseBeforePopup("http://127.0.0.1:9/help"));
                // This engine leaves the download path empty and asks for the save dialog.
                var download = browser.DownloadHandler.RaiseBeforeDownload();
                Assert.Equal("", download.Path);
                Assert.True(download.ShowDialog);

                // A Char event with code 116 (F5) does not reload; only the event raised without a
                // type does.
                browser.KeyboardHandler.RaiseKeyEvent(116, CfxKeyEventType.Char);
                Assert.DoesNotContain("window.location.reload();", browser.ExecutedScripts);
                browser.KeyboardHandler.RaiseKeyEvent(116);
                Assert.Contains("window.location.reload();", browser.ExecutedScripts);
                // F12 (123) opens no dev tools until IsShowDevTool is set, which is read when the
                // key arrives.
                browser.KeyboardHandler.RaiseKeyEvent(123);
                Assert.Equal(0, browser.DevToolsShown);
                host.CefCustomSettingInfo.IsShowDevTool = true;
                browser.KeyboardHandler.RaiseKeyEvent(123);
                Assert.Equal(1, browser.DevToolsShown);
            });
        }

        [Fact]
        public void PageBridge_CallsAPluginMethodAndAnswersThroughGetApiData()
        {
            var host = new TestHost(StartUrl);
            host.Plugins["Demo"] = new DemoPlugin();
            Run(host, win =>
            {
                var browser = win.CefWebBrowser;
                browser.InvokeFromPage("CefObject.CSharpInvokeAsync", "Demo_Echo-17", "hi");
                // Serial 17 picks this answer; Success is true and Data echoes hi.
                var answer = ApiData(browser.ExecutedScripts, "Demo_Echo", "\"17\"");
                Assert.Equal("hi", (string)answer["Data"]);
                Assert.True((bool)answer["Success"]);

                browser.InvokeFromPage("CefObject.CSharpInvokeAsync", "Demo_Join-18", "{\"text\":\"a\",\"count\":2}");
                Assert.Equal("a2", (string)ApiData(browser.ExecutedScripts, "Demo_Join", "\"18\"")["Data"]);

                // The sync call carries no serial, so its answer is picked by the echoed text
                // sync.
                browser.InvokeFromPage("CefObject.CSharpInvoke", "Demo_Echo", "sync");
                Assert.Equal("sync", (string)ApiData(browser.ExecutedScripts, "Demo_Echo", "sync")["Data"]);

                AssertFilled(browser, "CefObject.CSharpInvoke", "Demo_Fill");

                // An unknown method answers Success false with code 801.
                browser.InvokeFromPage("CefObject.CSharpInvokeAsync", "Demo_Nope-19", "x");
                answer = ApiData(browser.ExecutedScripts, "Demo_Nope", "\"19\"");
                Assert.False((bool)answer["Success"]);
                Assert.Equal(801, (int)answer["ErrorCode"]);
            });
        }
    }
}
