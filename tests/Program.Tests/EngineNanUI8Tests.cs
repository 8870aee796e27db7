/*
 * Drives the NanUI8 engine's CefWindow the way the client starts it. A Running instance builds the
 * window on its own STA thread, hands it to CefInitializer.InitCef, and blocks until the container
 * form is first shown; after that, tests marshal work onto that thread through Ui. Page calls are
 * simulated with InvokeFromPage. What the engine sends back is read from the window's
 * ExecutedScripts and LoadedUrls records, and WaitScript polls for it because answers come
 * asynchronously. Disposing closes the main form, which must let InitCef return and the thread
 * end.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using GALDALIA.Cef.Core.Interface;
using GALDALIA.Cef.NanUI8;
using GALDALIA.Plugin.Entity.CefModel;
using NetDimension.NanUI8;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// Engine NanUI8 (GALDALIA.Cef.NanUI8, "fx8") on its stand-in, driven as GALDALIA.NanUI.Core creates it.
    /// </summary>
    public class EngineNanUI8Tests
    {
        /// <summary>
        /// Given to the host as BWHelperUrl; the first test expects it to be the first URL the main
        /// window loads, before any start page.
        /// </summary>
        private const string HelperUrl = "http://helper.pages.example/";

        /// <summary>
        /// Registered under the name Echo, so page calls named Echo_Echo reach this method. It
        /// returns the text unchanged as Data, which lets tests check that arguments survive the
        /// round trip through the page.
        /// </summary>
        public class EchoPlugin
        {
            public CefResponseMsg Echo(string text)
            {
                return new CefResponseMsg { Success = true, Data = text };
            }
        }

        /// <summary>
        /// Adapter passed to InitCef that exposes one CefWindow both as the window interface and,
        /// through GetCefContainerForm, as its form.
        /// </summary>
        private class MainWin : ICefForm
        {
            public CefWindow Window;

            public Form GetCefForm()
            {
                return Window.GetCefContainerForm();
            }

            public ICefWindow GetCefWindow()
            {
                return Window;
            }
        }

        /// <summary>The client's main thread: creates the main window and runs InitCef until the window closes.</summary>
        private sealed class Running : IDisposable
        {
            public readonly TestHost Host = new TestHost();
            public CefWindow Window;
            public bool Ended;
            private readonly Thread ui;

            /// <summary>
            /// The app name is a parameter so a test can pass one containing a backslash and quotes
            /// and check that it reaches the page context intact.
            /// </summary>
            public Running(string appName = "Program")
            {
                Host.AppInfo.AppName = appName;
                Host.CefUrlConfigInfo.BWHelperUrl = HelperUrl;
                Host.Plugins["Echo"] = new EchoPlugin();
                // Set from the form's Shown handler. Waiting on it means the constructor returns
                // only once the form is up and Invoke can reach it.
                var shown = new ManualResetEventSlim();
                // Window, host form and InitCef all live on this thread because WinForms controls
                // belong to the thread that created them. InitCef blocks here, so the end of the
                // thread marks the application closing.
                ui = new Thread(() =>
                {
                    Window = new CefWindow(Host);
                    Host.CefWindow = Window;
                    Host.MainForm = Window.GetCefContainerForm();
                    Host.MainForm.Shown += (s, e) => shown.Set();
                    new CefInitializer().InitCef(new MainWin { Window = Window }, null);
                }) { IsBackground = true };
                // The apartment state must be set before Start, and WinForms forms need an STA
                // thread.
                ui.SetApartmentState(ApartmentState.STA);
                ui.Start();
                // Fails the test if the form is not shown within 20 seconds, rather than hanging.
                Assert.True(shown.Wait(20000));
            }

            public void Ui(Action action)
            {
                // Invoke is synchronous: the action has finished, and any exception it threw is
                // rethrown here, before Ui returns.
                Host.MainForm.Invoke(action);
            }

            public void Dispose()
            {
                Ui(() => Host.MainForm.Close());
                // Ended records whether the UI thread finished within 10 seconds; tests assert it
                // after the using block to show that closing the form ends InitCef.
                Ended = ui.Join(10000);
            }
        }

        /// <summary>
        /// Polls ExecutedScripts up to 100 times at 100 ms, about ten seconds, for the first script
        /// with the given prefix, because page calls are answered on other threads. A null result
        /// means none arrived in time.
        /// </summary>
        private static string WaitScript(Formium window, string start)
        {
            for (int i = 0; i < 100; i++)
            {
                var script = window.ExecutedScripts.FirstOrDefault(s => s.StartsWith(start));
                if (script != null)
                {
                    return script;
                }
                Thread.Sleep(100);
            }
            return null;
        }

        [Fact]
        public void InitCef_RunsTheBorderlessMainWindowUntilItCloses_AndLoadCefUrlLoadsTheStartPage()
        {
            var app = new Running(@"C:\new ""x""");
            using (app)
            {
                var context = app.Window.ExecutedScripts.First();
                // The first script carries the context as an escaped JSON string. 35 characters
                // are cut from the front and 3 from the end (Length - 38 = Length - 35 - 3). The
                // rest is unescaped with Regex.Unescape and parsed, and AppInfo.AppName must equal
                // the name that was passed in.
                Assert.Equal(@"C:\new ""x""", (string)JObject.Parse(Regex.Unescape(context.Substring(35, context.Length - 38)))["AppInfo"]["AppName"]);
                var form = app.Window.GetCefContainerForm();
                Assert.True(form.Visible);
                Assert.Equal(FormBorderStyle.None, form.FormBorderStyle);
                Assert.Equal(HelperUrl, app.Window.LoadedUrls.First());
                Assert.Contains("window.PluginService = JSON.parse(", app.Window.ExecutedScripts.First());
                // InitCef maps the appclient host to the AddIns folder under the application base
                // directory as a local file resource.
                Assert.Equal(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AddIns"), WinFormium.Runtime.App.LocalFileResources["http://appclient.pages.example"]);

                // Registering resources under an empty name must still let LoadCefUrl load a page
                // on that host; each load is appended to LoadedUrls.
                app.Window.InitAndRegesitedCefResources("");
                app.Window.LoadCefUrl("http://appclient.pages.example/index.html");
                Assert.Equal("http://appclient.pages.example/index.html", app.Window.LoadedUrls.Last());
            }
            Assert.True(app.Ended);
        }

        [Fact]
        public void OpenSubWindow_OpensReshowsAndReloadsByWinId_AndThePageHidesOrClosesIt()
        {
            using (var app = new Running())
            {
                bool hidden = false;
                // HideCallback flips hidden, so the test can see that the page's hideSubWin call
                // reaches the opener.
                var info = new SubCefWindowInfo { WinId = "guide", Title = "全电指引", Url = "http://video.example/1", NormalWinBounds = new Rectangle(10, 20, 300, 200), HideCallback = () => hidden = true };
                app.Ui(() => app.Window.OpenSubWindow(info));
                var sub = app.Window.SubWindowList["guide"];
                Assert.True(sub.CefForm.Visible);
                Assert.Equal("http://video.example/1", sub.LoadedUrls.First());
                Assert.Equal(new Size(300, 200), sub.CefForm.ClientSize);

                // Same WinId with Reload set: the existing sub-window object is reused, navigated
                // to the new URL and resized to the new bounds instead of being replaced.
                app.Ui(() => app.Window.OpenSubWindow(new SubCefWindowInfo { WinId = "guide", Url = "http://video.example/2", Reload = true, NormalWinBounds = new Rectangle(30, 40, 320, 240) }));
                Assert.Same(sub, app.Window.SubWindowList["guide"]);
                Assert.Equal("http://video.example/2", sub.LoadedUrls.Last());
                Assert.Equal(new Size(320, 240), sub.CefForm.ClientSize);

                // A plug-in call made from a sub-window is answered on that sub-window, with the
                // serial number taken from after the dash in the call name.
                sub.InvokeFromPage("CefObject.CSharpInvokeAsync", "Echo_Echo-3", "sub");
                Assert.Contains("\"SerialNo\":\"3\"", WaitScript(sub, "getApiData('Echo_Echo',"));

                // hideSubWin only hides the form and runs HideCallback; closeSubWin then disposes
                // it.
                sub.InvokeFromPage("hideSubWin");
                Assert.False(sub.CefForm.Visible);
                Assert.True(hidden);
                sub.InvokeFromPage("closeSubWin");
                Assert.True(sub.CefForm.IsDisposed);

                // After a close, the same WinId yields a new window object that is shown again.
                app.Ui(() => app.Window.OpenSubWindow(info));
                Assert.NotSame(sub, app.Window.SubWindowList["guide"]);
                Assert.True(app.Window.SubWindowList["guide"].CefForm.Visible);

                // Both calls lack a WinId and so share the empty key. The entry left there has the
                // later URL as its first load, so the second call put a new window in that slot.
                app.Ui(() => app.Window.OpenSubWindow(new SubCefWindowInfo { Url = "http://video.example/3" }));
                app.Ui(() => app.Window.OpenSubWindow(new SubCefWindowInfo { Url = "http://video.example/4" }));
                Assert.Equal("http://video.example/4", app.Window.SubWindowList[""].LoadedUrls.First());
            }
        }

        [Fact]
        public void SendInfoToUIForm_PushesJsApiToTheTargetOrThePagesOwnFunction()
        {
            // Needs no Running or UI thread, since SendInfoToUIForm only records scripts; the
            // windows can be built directly on the test thread.
            var host = new TestHost();
            var main = new CefWindow(host);
            var other = new CefWindow(host);
            host.CefWindow = main;

            // A null target sends to host.CefWindow. With the flag false, name and data are
            // wrapped in jsApi(...). With it true, the named page function is called directly, and
            // the apostrophe and backslash in the data are escaped for a single-quoted literal.
            main.SendInfoToUIForm("loginSuccess", false, "{\"a\":1}", null);
            main.SendInfoToUIForm("ReceiveClientMessages", false, "m", other);
            main.SendInfoToUIForm("refreshPage", true, @"it's C:\new", other);

            Assert.Equal(new[] { "jsApi('loginSuccess','{\"a\":1}');" }, main.ExecutedScripts.ToArray());
            Assert.Equal(new[] { "jsApi('ReceiveClientMessages','m');", @"refreshPage('it\'s C:\\new');" }, other.ExecutedScripts.ToArray());
        }

        [Fact]
        public void Popup_IsTakenFromTheBrowserForTheSystemBrowser()
        {
            using (var app = new Running())
            {
                // For an ordinary http URL, RaiseBeforePopup must return true.
                Assert.True(app.Window.RaiseBeforePopup("http://www.example.com/"));
            }
        }

        [Fact]
        public void PageCall_ReachesThePluginMethod_AndAnswersWithItsSerialNo_AnUnknownMethodAnswersAnError()
        {
            using (var app = new Running())
            {
                // The call name ends in -17. The answer must repeat 17 as SerialNo, arrive through
                // getApiData under the name without the suffix, and keep the non-ASCII data
                // unchanged.
                app.Window.InvokeFromPage("CefObject.CSharpInvokeAsync", "Echo_Echo-17", "你好");
                var answer = WaitScript(app.Window, "getApiData('Echo_Echo',");
                Assert.Contains("\"SerialNo\":\"17\",\"Success\":true", answer);
                Assert.Contains("\"Data\":\"你好\"", answer);

                app.Window.InvokeFromPage("CefObject.CSharpInvokeAsync", "Echo_Echo-19", "C:\\new\\today 'x' \"y\"");
                // Parsed with the NanUI6 tests' helper, so a value with backslashes and both kinds
                // of quote is compared after decoding rather than as escaped text.
                Assert.Equal("C:\\new\\today 'x' \"y\"", (string)EngineNanUI6Tests.PageJson(WaitScript(app.Window, "getApiData('Echo_Echo','{\"SerialNo\":\"19\""), "Echo_Echo")["Data"]);

                app.Window.InvokeFromPage("CefObject.CSharpInvokeAsync", "Echo_Missing-18", "x");
                // An unknown method still answers under its serial number, with Success false, a
                // failure message and error code 801.
                Assert.Contains("\"SerialNo\":\"18\",\"Success\":false,\"CustomMsg\":\"方法Echo_Missing执行失败：方法执行异常\",\"ErrorCode\":801", WaitScript(app.Window, "getApiData('Echo_Missing',"));
            }
        }
    }
}
