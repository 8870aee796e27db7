extern alias NanUI6;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using GALDALIA.Cef.Core.Interface;
using GALDALIA.Cef.NanUI6;
using GALDALIA.Plugin.Entity;
using GALDALIA.Plugin.Entity.CefModel;
using Xunit;
using Bootstrap = NanUI6::NetDimension.NanUI.Bootstrap;

namespace Program.Tests
{
    /// <summary>
    /// The default engine NanUI6 (014) on its stand-in, created as 010 creates it.
    /// </summary>
    public class EngineNanUI6Tests
    {
        private class MainForm : ICefForm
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

        public class DemoPlugin
        {
            public CefResponseMsg Join(string name, int count)
            {
                return new CefResponseMsg { Success = true, Data = name + count };
            }
        }

        private static string WaitScript(CefWindow window, string start)
        {
            for (var i = 0; i < 100; i++)
            {
                lock (window.ExecutedScripts)
                {
                    var script = window.ExecutedScripts.FirstOrDefault(s => s.StartsWith(start));
                    if (script != null)
                    {
                        return script;
                    }
                }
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
                window.Close();
            };
            new CefInitializer().InitCef(new MainForm { Window = window }, new RemoteDebuggingInfo { RemoteDebuggEnable = true, RemoteDebuggingPort = 9222 });
            Assert.True(shown);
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
                Client.OnShown(form, () =>
                {
                    window.InitAndRegesitedCefResources("ElectronInvoice");
                    window.LoadCefUrl(url);
                });
                Assert.Same(window, form);
                Assert.Equal(FormStartPosition.CenterScreen, form.StartPosition);
                Assert.EndsWith(Path.Combine("AddIns", "ElectronInvoice", "Resources"), Bootstrap.FolderResources["electroninvoice.page"]);
                Assert.EndsWith("AddIns", Bootstrap.FolderResources["shared.resources.example"]);
                Assert.Equal(new[] { url }, window.LoadedUrls);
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
                    window.OpenSubWindow(new SubCefWindowInfo { WinId = "guide", Url = "http://a.example/1", IsVisible = true, NormalWinBounds = new Rectangle(10, 20, 400, 300), HideCallback = () => hidden++ });
                    var sub = window.SubWindowList["guide"];
                    Assert.True(sub.Visible);
                    Assert.Equal(new Size(400, 300), sub.ClientSize);
                    Assert.Equal("http://a.example/1", sub.LoadedUrls.Last());
                    sub.InvokeFromPage("hideSubWin");
                    Assert.False(sub.Visible);
                    Assert.Equal(1, hidden);
                    window.OpenSubWindow(new SubCefWindowInfo { WinId = "guide", Url = "http://a.example/2", Reload = true, IsVisible = true });
                    Assert.Same(sub, window.SubWindowList["guide"]);
                    Assert.True(sub.Visible);
                    Assert.Equal("http://a.example/2", sub.LoadedUrls.Last());
                    sub.InvokeFromPage("closeSubWin");
                    Assert.True(sub.IsDisposed);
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
                host.CefWindow = window;
                Client.OnShown(window, () =>
                {
                    other.SendInfoToUIForm("ReceiveClientMessages", false, "{\"a\":1}", null);
                    other.SendInfoToUIForm("loginSuccess", true, "x", null);
                    window.UpdateShowInTaskbar(false);
                });
                Assert.Contains("jsApi('ReceiveClientMessages','{\"a\":1}');", window.ExecutedScripts);
                Assert.Equal(new[] { "loginSuccess('x');" }, other.ExecutedScripts);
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
                Assert.True(window.RaiseBeforePopup("file:///etc/hosts"));
                Assert.Contains(host.Log, l => l.StartsWith("WARN popup url not opened in browser:file:///etc/hosts"));
                Assert.True(window.RaiseBeforePopup("http://a.example/"));
                Assert.Equal(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), "a.pdf"), window.RaiseBeforeDownload("a.pdf"));
                window.RaiseKeyEvent(116);
                Assert.Contains("window.location.reload();", window.ExecutedScripts);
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
                window.InvokeFromPage("CefObject.CSharpInvokeAsync", "Demo_Join-17", "{\"name\":\"a\",\"count\":2}");
                var answer = WaitScript(window, "getApiData('Demo_Join',");
                Assert.Contains("\"SerialNo\":\"17\",\"Success\":true", answer);
                Assert.Contains("\"Data\":\"a2\"", answer);
                window.InvokeFromPage("CefObject.CSharpInvoke", "Demo_Join", new Dictionary<string, object> { { "name", "b" }, { "count", 3 } });
                Assert.Contains(window.ExecutedScripts, s => s.StartsWith("getApiData('Demo_Join',") && s.Contains("\"Data\":\"b3\""));
                window.InvokeFromPage("CefObject.CSharpInvokeAsync", "Demo_Nope-18", "{}");
                Assert.Contains("\"SerialNo\":\"18\",\"Success\":false,\"CustomMsg\":\"方法Demo_Nope执行失败：方法执行异常\",\"ErrorCode\":801", WaitScript(window, "getApiData('Demo_Nope',"));
            }
        }
    }
}
