/*
 * Exercises the NanUI6 engine's CefWindow, which is itself a Formium, through its main and sub
 * windows, the messages pushed into their pages, its popup, download and key handlers, and the
 * page-to-plugin bridge. Tests act through the window's Raise and InvokeFromPage calls and read
 * back the URLs it loaded and the scripts it ran. Steps that need a shown window are handed to
 * Client.OnShown, and async bridge answers are polled for. Filled, Kind and Filling are also used
 * by the NanUI7 tests.
 */
extern alias NanUI6;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using GALDALIA.Cef.Core.Interface;
using GALDALIA.Cef.NanUI6;
using GALDALIA.Plugin.Entity;
using GALDALIA.Plugin.Entity.CefModel;
using Newtonsoft.Json.Linq;
using Xunit;
using Bootstrap = NanUI6::NetDimension.NanUI.Bootstrap;
using Formium = NanUI6::NetDimension.NanUI.Formium;
using CfxKeyEventType = NanUI6::Chromium.CfxKeyEventType;

namespace Program.Tests
{
    /// <summary>
    /// The default engine NanUI6 (GALDALIA.Cef.NanUI6) on its stand-in, created as GALDALIA.NanUI.Core creates it.
    /// </summary>
    public class EngineNanUI6Tests
    {
        private class MainForm : ICefForm
        {
            /// <summary>
            /// Set through the object initializer before InitCef asks for the form.
            /// </summary>
            public CefWindow Window;

            public Form GetCefForm()
            {
                // In this engine the container form is the window itself, as
                // MainWindow_RegistersItsResources asserts.
                return Window.GetCefContainerForm();
            }

            public ICefWindow GetCefWindow()
            {
                return Window;
            }
        }

        /// <summary>
        /// Filling gives Kind as 1, which must round-trip as Red and come back as the number 1.
        /// </summary>
        public enum Kind
        {
            Blue,
            Red
        }

        /// <summary>
        /// Target of Demo_Fill, with one property for each kind of value a page may send: text,
        /// list, array, fraction, wide integer, decimal, date and enum.
        /// </summary>
        public class Filled
        {
            public string Path { get; set; }
            public List<string> Names { get; set; }
            public int[] Counts { get; set; }
            public double Rate { get; set; }
            public long Big { get; set; }
            public decimal Amount { get; set; }
            public DateTime Day { get; set; }
            public Kind Kind { get; set; }
        }

        public class DemoPlugin
        {
            /// <summary>
            /// Filled by name from the page's JSON keys name and count, so name a with count 2
            /// gives a2.
            /// </summary>
            public CefResponseMsg Join(string name, int count)
            {
                return new CefResponseMsg { Success = true, Data = name + count };
            }

            /// <summary>
            /// Returns the filled object unchanged, so the answer shows how each property was read.
            /// </summary>
            public CefResponseMsg Fill(Filled data)
            {
                return new CefResponseMsg { Success = true, Data = data };
            }
        }

        /// <summary>The JSON the page gets from the script getApiData('action','...').</summary>
        public static JObject PageJson(string script, string action)
        {
            // The prefix and the last three characters (closing quote, parenthesis and semicolon)
            // are cut off. Regex.Unescape then turns escaped quotes and backslashes back before
            // parsing, so getApiData('Demo_Fill','{"a":1}'); leaves {"a":1}.
            var prefix = "getApiData('" + action + "','";
            return JObject.Parse(Regex.Unescape(script.Substring(prefix.Length, script.Length - prefix.Length - 3)));
        }

        /// <summary>The object a page passes to Demo_Fill, as the answer's Data must give it back.</summary>
        public static readonly object Filling = new { Path = @"C:\new 'x' ""y""", Names = new[] { "a", "b" }, Counts = new[] { 1, 2 }, Rate = 0.13, Big = 3000000000L, Amount = 12.5, Day = "2026-12-14 10:00:00", Kind = 1 };

        /// <summary>The page passes an object: lists, numbers, a date and an enum fill the parameter; the answer keeps backslashes and quotes.</summary>
        private static void AssertFilled(Formium window, string function, string action)
        {
            // Shaped as a JavaScript page hands values over: lists as List<object> and every
            // number as a double. Big therefore arrives as 3000000000.0 and must still land in the
            // long property, beyond int's range.
            var page = new Dictionary<string, object>
            {
                { "Path", @"C:\new 'x' ""y""" }, { "Names", new List<object> { "a", "b" } }, { "Counts", new List<object> { 1, 2 } }, { "Rate", 0.13 },
                { "Big", 3000000000.0 }, { "Amount", 12.5 }, { "Day", "2026-12-14 10:00:00" }, { "Kind", 1 }
            };
            window.InvokeFromPage(function, action, page);
            // The echoed Data must equal Filling property for property, including the backslash
            // and both quote kinds in Path and the date in the same text form.
            Assert.True(JToken.DeepEquals(JObject.FromObject(Filling), PageJson(WaitScript(window, "getApiData('Demo_Fill',"), "Demo_Fill")["Data"]));
        }

        private static string WaitScript(Formium window, string start)
        {
            for (var i = 0; i < 100; i++)
            {
                // An async answer may add scripts from another thread while this search runs.
                lock (window.ExecutedScripts)
                {
                    var script = window.ExecutedScripts.FirstOrDefault(s => s.StartsWith(start));
                    if (script != null)
                    {
                        return script;
                    }
                }
                // 100 tries at 100 ms wait up to ten seconds; on timeout null is returned.
                Thread.Sleep(100);
            }
            return null;
        }

        [Fact]
        public void InitCef_RunsTheMainWindowWithTheRemoteDebuggingPort()
        {
            var window = new CefWindow(new TestHost());
            var shown = false;
            window.Shown += (s, e) =>
            {
                shown = true;
                // Closing from Shown ends the window InitCef runs, which lets InitCef return to
                // the asserts.
                window.Close();
            };
            new CefInitializer().InitCef(new MainForm { Window = window }, new RemoteDebuggingInfo { RemoteDebuggEnable = true, RemoteDebuggingPort = 9222 });
            Assert.True(shown);
            // The port and the CefCache folder under the base directory must have reached NanUI's
            // Bootstrap settings.
            Assert.Equal(9222, Bootstrap.Settings.RemoteDebuggingPort);
            Assert.Equal(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CefCache"), Bootstrap.Settings.CachePath);
        }

        [Fact]
        public void MainWindow_RegistersItsResources_AndLoadsTheStartPage()
        {
            var url = "http://electroninvoice.page/index.html";
            using (var window = new CefWindow(new TestHost()))
            {
                var form = window.GetCefContainerForm();
                // Resource registration and the first load are the steps given to Client.OnShown
                // for the container form.
                Client.OnShown(form, () =>
                {
                    window.InitAndRegesitedCefResources("ElectronInvoice");
                    window.LoadCefUrl(url);
                });
                Assert.Same(window, form);
                Assert.Equal(FormStartPosition.CenterScreen, form.StartPosition);
                // Registering ElectronInvoice maps host electroninvoice.page to
                // AddIns/ElectronInvoice/Resources and host shared.resources.example to the AddIns
                // folder itself.
                Assert.EndsWith(Path.Combine("AddIns", "ElectronInvoice", "Resources"), Bootstrap.FolderResources["electroninvoice.page"]);
                Assert.EndsWith("AddIns", Bootstrap.FolderResources["shared.resources.example"]);
                Assert.Equal(new[] { url }, window.LoadedUrls);
                // Besides the single load, the engine runs a script that compares
                // window.location.href with the URL.
                Assert.Contains(window.ExecutedScripts, s => s.StartsWith("if(window.location.href!='" + url + "')"));
            }
        }

        [Fact]
        public void OpenSubWindow_OpensReshowsAndReloadsByWinId_AndThePageHidesAndClosesIt()
        {
            using (var window = new CefWindow(new TestHost()))
            {
                Client.OnShown(window, () =>
                {
                    var hidden = 0;
                    // IsVisible asks for the window to be shown; bounds of 400x300 set its client
                    // size.
                    window.OpenSubWindow(new SubCefWindowInfo { WinId = "guide", Url = "http://a.example/1", IsVisible = true, NormalWinBounds = new Rectangle(10, 20, 400, 300), HideCallback = () => hidden++ });
                    var sub = window.SubWindowList["guide"];
                    Assert.True(sub.Visible);
                    Assert.Equal(new Size(400, 300), sub.ClientSize);
                    Assert.Equal("http://a.example/1", sub.LoadedUrls.Last());
                    // In this engine the page calls hideSubWin directly; the window hides and
                    // HideCallback runs once.
                    sub.InvokeFromPage("hideSubWin");
                    Assert.False(sub.Visible);
                    Assert.Equal(1, hidden);
                    // Same WinId with Reload: the kept window is reused, shown again and loads the
                    // new URL, although no bounds are given.
                    window.OpenSubWindow(new SubCefWindowInfo { WinId = "guide", Url = "http://a.example/2", Reload = true, IsVisible = true });
                    Assert.Same(sub, window.SubWindowList["guide"]);
                    Assert.True(sub.Visible);
                    Assert.Equal("http://a.example/2", sub.LoadedUrls.Last());
                    // Escaping example: it's C:\new becomes it\'s C:\\new, and this is the last
                    // script the sub window ran.
                    window.InvokeSubWindowEvent("guide", "notice", @"it's C:\new");
                    Assert.Equal(@"jsApi('notice','it\'s C:\\new');", sub.ExecutedScripts.Last());
                    // closeSubWin disposes the window instead of hiding it.
                    sub.InvokeFromPage("closeSubWin");
                    Assert.True(sub.IsDisposed);

                    // An empty WinId still works as a key: after two opens, the window kept under
                    // it has loaded the second URL.
                    window.OpenSubWindow(new SubCefWindowInfo { WinId = "", Url = "http://a.example/3", IsVisible = true });
                    window.OpenSubWindow(new SubCefWindowInfo { WinId = "", Url = "http://a.example/4", IsVisible = true });
                    Assert.Equal("http://a.example/4", window.SubWindowList[""].LoadedUrls.Last());
                });
            }
        }

        [Fact]
        public void SendInfoToUIForm_PushesJsApiToTheMainWindowOrTheOwnFunction_AndTaskbarFollows()
        {
            var host = new TestHost();
            using (var window = new CefWindow(host))
            using (var other = new CefWindow(host))
            {
                // The main window becomes the host's CefWindow, the target when none is given.
                host.CefWindow = window;
                Client.OnShown(window, () =>
                {
                    // Sent from the other window with a null target, both messages land in the
                    // main window's page and the other window runs nothing. False wraps the data
                    // in jsApi; true calls loginSuccess directly.
                    other.SendInfoToUIForm("ReceiveClientMessages", false, "{\"a\":\"it's\"}", null);
                    other.SendInfoToUIForm("loginSuccess", true, "x", null);
                    window.UpdateShowInTaskbar(false);
                });
                // The quote inside the JSON text is escaped to \' so the single-quoted script
                // argument stays one string.
                Assert.Contains("jsApi('ReceiveClientMessages','{\"a\":\"it\\'s\"}');", window.ExecutedScripts);
                Assert.Contains("loginSuccess('x');", window.ExecutedScripts);
                Assert.Empty(other.ExecutedScripts);
                Assert.False(window.ShowInTaskbar);
            }
        }

        [Fact]
        public void Handlers_PopupsLeaveCef_DownloadsGoToTheDesktop_F5Reloads_F12OnlyWhenAllowed()
        {
            var host = new TestHost();
            using (var window = new CefWindow(host))
            {
                window.InitAndRegesitedCefResources("ElectronInvoice");
                // A file URL is claimed with true, and a warning naming it is logged.
                Assert.True(window.RaiseBeforePopup("file:///etc/hosts"));
                Assert.Contains(host.Log, l => l.StartsWith("WARN popup url not opened in browser:file:///etc/hosts"));
                // No system browser here: the popup stays with the browser.
                Assert.False(window.RaiseBeforePopup("http://a.example/"));
                // Downloads are saved to the Desktop under the suggested name.
                Assert.Equal(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), "a.pdf"), window.RaiseBeforeDownload("a.pdf"));
                // A Char event with code 116 (F5) does not reload; only the event raised without a
                // type does.
                window.RaiseKeyEvent(116, CfxKeyEventType.Char);
                Assert.DoesNotContain("window.location.reload();", window.ExecutedScripts);
                window.RaiseKeyEvent(116);
                Assert.Contains("window.location.reload();", window.ExecutedScripts);
                // F12 (123) opens dev tools only once IsShowDevTool is true; the setting is read
                // when the key arrives.
                window.RaiseKeyEvent(123);
                Assert.Equal(0, window.Chromium.DevToolsShown);
                host.CefCustomSettingInfo.IsShowDevTool = true;
                window.RaiseKeyEvent(123);
                Assert.Equal(1, window.Chromium.DevToolsShown);
            }
        }

        [Fact]
        public void Bridge_PageCallsReachThePlugin_AndAnswerThroughGetApiData()
        {
            var host = new TestHost();
            host.Plugins["Demo"] = new DemoPlugin();
            using (var window = new CefWindow(host))
            {
                window.InitAndRegesitedCefResources("ElectronInvoice");
                // Demo_Join-17 gives plugin Demo, method Join and serial 17; the JSON string
                // argument fills name and count by key, giving a2.
                window.InvokeFromPage("CefObject.CSharpInvokeAsync", "Demo_Join-17", "{\"name\":\"a\",\"count\":2}");
                var answer = WaitScript(window, "getApiData('Demo_Join',");
                Assert.Contains("\"SerialNo\":\"17\",\"Success\":true", answer);
                Assert.Contains("\"Data\":\"a2\"", answer);
                // The sync answer is already among the scripts when InvokeFromPage returns, so no
                // wait is needed; the dictionary gives b3.
                window.InvokeFromPage("CefObject.CSharpInvoke", "Demo_Join", new Dictionary<string, object> { { "name", "b" }, { "count", 3 } });
                Assert.Contains(window.ExecutedScripts, s => s.StartsWith("getApiData('Demo_Join',") && s.Contains("\"Data\":\"b3\""));
                // In this engine an unknown method answers with code 801, keeping serial 18.
                window.InvokeFromPage("CefObject.CSharpInvokeAsync", "Demo_Nope-18", "{}");
                Assert.Contains("\"SerialNo\":\"18\",\"Success\":false,\"CustomMsg\":\"方法Demo_Nope执行失败：方法执行异常\",\"ErrorCode\":801", WaitScript(window, "getApiData('Demo_Nope',"));
            }
        }

        [Fact]
        public void Bridge_PageObjectsFillTheirParameter_AndAnswersKeepTheirText_InMainAndSubWindows()
        {
            var host = new TestHost();
            host.Plugins["Demo"] = new DemoPlugin();
            using (var window = new CefWindow(host))
            {
                window.InitAndRegesitedCefResources("ElectronInvoice");
                // Covers the main window through the sync call first, then a sub window through
                // the async call with serial 1. Both must give Filling back.
                AssertFilled(window, "CefObject.CSharpInvoke", "Demo_Fill");
                Client.OnShown(window, () =>
                {
                    window.OpenSubWindow(new SubCefWindowInfo { WinId = "sub", Url = "http://a.example/", IsVisible = true });
                    var sub = window.SubWindowList["sub"];
                    AssertFilled(sub, "CefObject.CSharpInvokeAsync", "Demo_Fill-1");
                });
            }
        }
    }
}
