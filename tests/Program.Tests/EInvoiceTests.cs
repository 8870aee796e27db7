/*
 * Runs the client inside the test process (ClientInProcess) and drives the master plug-in through
 * the calls the page would make, then checks the answers. Each call returns a script whose JSON
 * Answer extracts, so assertions can read Success, Data and CustomMsg. Window state is read on the
 * UI thread. Buried points are found by polling the gateway log, and private event handlers are
 * invoked by reflection on the UI thread. The Login payload logs in before the data calls; its tax
 * number and token come back in later answers. The NanUI6 extern alias lets one test cast an
 * opened window to that assembly's Formium type to read its URLs.
 */
extern alias NanUI6;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using GALDALIA.Basic.Util.Helper;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// The master plug-in "ElectronInvoice" (GALDALIA.ElectronInvoice.Plugin) as the page drives it through the default engine's CefObject.
    /// </summary>
    public class EInvoiceTests
    {
        private const string Login = "{\"TaxDiskInfo\":{\"TaxNo\":\"91320100MA1XK7LQ3P\",\"DiskNo\":\"661907315248\",\"CompanyName\":\"南京禾木商贸有限公司\",\"DiskType\":\"0\",\"TaxAuthorityCode\":\"13200000000\"},"
            + "\"UserInfo\":{\"OrgInfo\":{\"OrgId\":\"1001\"}},\"TenantInfo\":{\"TenantId\":\"2002\"},\"AccessToken\":\"tk-1\"}";

        /// <summary>
        /// Takes the text after the first "','" and drops the last three characters. That expects
        /// the script to end with "');": for getApiData('X','{"Success":true}'); it returns
        /// {"Success":true}. Escaped single quotes are restored before parsing.
        /// </summary>
        private static JObject Answer(string script)
        {
            var json = script.Substring(script.IndexOf("','") + 3);
            return JObject.Parse(json.Substring(0, json.Length - 3).Replace("\\'", "'"));
        }

        /// <summary>
        /// Reads visibility, WindowState and ShowInTaskbar on the UI thread and formats them into
        /// one string, so a test compares all three with a single equality.
        /// </summary>
        private static string Window(ClientInProcess client)
        {
            string state = null;
            client.OnUi(() => state = string.Format("visible={0} state={1} taskbar={2}", client.Host.MainForm.Visible, client.Host.MainForm.WindowState, client.Host.MainForm.ShowInTaskbar));
            return state;
        }

        /// <summary>
        /// True once a line in the gateway's buriedpoints.log has the given Event value and
        /// contains every extra text. Polling uses WaitUntil's default timeout, and a missing file
        /// counts as not yet.
        /// </summary>
        private static bool BuriedPoint(string eventName, params string[] texts)
        {
            var log = Path.Combine(Client.Root, "out", "gateway", "buriedpoints.log");
            return ClientInProcess.WaitUntil(() => File.Exists(log) && File.ReadAllLines(log).Any(l => l.Contains("\"Event\":\"" + eventName + "\"") && texts.All(l.Contains)));
        }

        /// <summary>
        /// Calls a method found by name, including non-public ones, on the UI thread. The tests use
        /// it to fire click handlers with a sender and EventArgs.
        /// </summary>
        private static void OnPrivate(ClientInProcess client, object target, string method, params object[] args)
        {
            client.OnUi(() => target.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public).Invoke(target, args));
        }

        [Fact]
        public void WindowCalls_MaximiseMinimiseHideAndShowTheMasterWindow()
        {
            // A fresh version per run lets BuriedPoint pick out lines from this run among older
            // ones in a shared log.
            var version = Guid.NewGuid().ToString("N");
            using (var client = new ClientInProcess(true, host => host.AppInfo.Version = version))
            {
                Assert.True(ClientInProcess.WaitUntil(() => Window(client) == "visible=True state=Normal taskbar=True"));
                // Xvfb has no window manager, which would carry out maximising and minimising; the calls answer and
                // leave the window shown with its taskbar entry.
                Assert.True((bool)Answer(client.Call("ElectronInvoice_WindowMaxOrNormal"))["Success"]);
                Assert.True((bool)Answer(client.Call("ElectronInvoice_WindowMinimized"))["Success"]);
                // Strips whichever state is reported, so only visibility and the taskbar entry are
                // compared.
                Assert.Equal("visible=True taskbar=True", Window(client).Replace(" state=Normal", "").Replace(" state=Minimized", "").Replace(" state=Maximized", ""));
                client.Call("ElectronInvoice_WindowExit");
                // WindowExit hides the window and removes its taskbar entry.
                Assert.Equal("visible=False state=Normal taskbar=False", Window(client));
                client.Call("ElectronInvoice_ShowForm");
                client.Call("ElectronInvoice_HideWin");
                // HideWin after ShowForm hides the window but keeps the taskbar entry, unlike
                // WindowExit.
                Assert.Equal("visible=False state=Normal taskbar=True", Window(client));
                // A SuspensionCicl buried point carrying this run's version must have been logged
                // by now.
                Assert.True(BuriedPoint("SuspensionCicl", version));

                // The count before the refresh is the index of the next load, which must repeat
                // the first URL the page loaded.
                var loads = client.Page.LoadedUrls.Count;
                Assert.True((bool)Answer(client.Call("ElectronInvoice_RefreshNetworkExceptionPage"))["Success"]);
                Assert.Equal(client.Page.LoadedUrls[0], client.Page.LoadedUrls[loads]);
            }
        }

        [Fact]
        public void DataCalls_AnswerTheLoggedInUser_TheContext_TheGuide_AndKeepTheIndicatePageFlags()
        {
            using (var client = new ClientInProcess(true))
            {
                Assert.True((bool)Answer(client.Call("LoginPage_Login", Login))["Success"]);
                var user = Answer(client.Call("ElectronInvoice_GetUserInfo", "{}"))["Data"];
                Assert.Equal("91320100MA1XK7LQ3P", (string)user["TaxNo"]);
                Assert.Equal("tk-1", (string)user["Token"]);
                // The user info also carries two flags that are expected to be true for this
                // login.
                Assert.True((bool)user["IsPopbxw"]);
                Assert.True((bool)user["LuckyDraw"]);
                var context = Answer(client.Call("ElectronInvoice_GetContextInfo"))["Data"];
                Assert.Equal("南京禾木商贸有限公司", (string)context["TaxDiskInfo"]["CompanyName"]);
                Assert.Equal("ElectronInvoice", (string)context["StartupInfo"]["Master"]);
                Assert.Equal("开票指引", (string)Answer(client.Call("ElectronInvoice_GetGuideVideoInfo", "{}"))["Data"][0]["title"]);

                // With SelfJsFuncation false, NoticeJs must call the page's jsApi with the
                // function name and JsParams.
                client.Page.InvokeFromPage("CefObject.CSharpInvoke", "ElectronInvoice_NoticeJs", "{\"FunctionName\":\"notify_test\",\"SelfJsFuncation\":false,\"JsParams\":\"p1\"}");
                Assert.NotNull(client.Script("jsApi('notify_test','p1')"));

                // Before anything is saved, the yindao flag is shown as true.
                Assert.True((bool)Answer(client.Call("ElectronInvoice_ShowIndicatePage"))["Data"]["yindao"]);
                // An empty save key is refused with a custom message.
                Assert.Equal("保存标识不能为空", (string)Answer(client.Call("ElectronInvoice_SaveIndicatePage", ""))["CustomMsg"]);
                client.Call("ElectronInvoice_SaveIndicatePage", "yindao");
                var guide = Answer(client.Call("ElectronInvoice_ShowIndicatePage"))["Data"];
                // Saving yindao clears only that flag; shengji stays true.
                Assert.Equal(new[] { true, false }, new[] { (bool)guide["shengji"], (bool)guide["yindao"] });
                // The flags persist in IndicatePage.json under the home config folder of the copy.
                Assert.True(File.Exists(Path.Combine(client.Copy.Home, ".config", "BWBC", "ElectronInvoice", "电子发票", "ElectronInvoice", "IndicatePage.json")));

                // Opening a sub-window by id, title, address and bounds must produce exactly one
                // window with that title.
                client.Call("ElectronInvoice_OpenSubWindow", "{\"WinId\":\"help\",\"Title\":\"帮助\",\"Url\":\"http://shared.resources.example/help.html\",\"IsVisible\":true,\"NormalWinBounds\":\"10,10,400,300\"}");
                Assert.True(ClientInProcess.WaitUntil(() => client.Windows("帮助").Length == 1));
            }
        }

        [Fact]
        public void TaxBureauSite_OpensTheAuthoritysSiteMaximised_AndNothingWithoutAnAddress()
        {
            using (var client = new ClientInProcess(true))
            {
                client.Call("LoginPage_Login", Login);
                // The tax authority code in the Login payload decides which site commonWebsites
                // holds.
                var site = Answer(client.Call("ElectronInvoice_GetQdTaxWebInfo"))["Data"];
                Assert.Equal("https://etax.jiangsu.example/", (string)site["commonWebsites"]);
                Assert.True((bool)Answer(client.Call("ElectronInvoice_OpenQdTaxWebsite", site.ToString()))["Success"]);
                Assert.True(ClientInProcess.WaitUntil(() => client.Windows("税局").Length == 1));
                var window = (NanUI6::NetDimension.NanUI.Formium)client.Windows("税局")[0];
                Assert.Contains("https://etax.jiangsu.example/", window.LoadedUrls);
                // The site window is expected to fill the primary screen's working area.
                Assert.Equal(Screen.PrimaryScreen.WorkingArea.Size, window.ClientSize);

                // A different authority code makes GetQdTaxWebInfo answer with data that holds no
                // address.
                client.Host.TaxDiskInfo.TaxAuthorityCode = "13300000000";
                var empty = Answer(client.Call("ElectronInvoice_GetQdTaxWebInfo"))["Data"];
                var answer = Answer(client.Call("ElectronInvoice_OpenQdTaxWebsite", empty.ToString()));
                Assert.Equal("打开地址不存在。", (string)answer["CustomMsg"]);
                // Opening that answer must not navigate the existing site window to an empty URL.
                Assert.DoesNotContain("", window.LoadedUrls);
            }
        }

        [Fact]
        public void NextStart_AfterALogin_ReportsTheLastDisk_AndBeforeConsentPopsUpTheProtocolAd_NotAfterConsent()
        {
            var version = Guid.NewGuid().ToString("N");
            string userHome;
            // The first run gives consent (true) and logs in, which leaves the last disk in the
            // home config that the later runs reuse.
            using (var client = new ClientInProcess(true))
            {
                client.Call("LoginPage_Login", Login);
                userHome = Path.Combine(client.Copy.Home, ".config");
            }
            // Without consent, the next start shows the protocol window and logs both the popup
            // and the last tax number with this run's version.
            using (var client = new ClientInProcess(false, host => host.AppInfo.Version = version, userHome))
            {
                Assert.True(ClientInProcess.WaitUntil(() => client.Windows("电子发票服务协议").Length == 1));
                Assert.True(BuriedPoint("ProtocolAdPopup", version));
                Assert.True(BuriedPoint("ClientLaunchTaxNo", "\"Data\":\"91320100MA1XK7LQ3P\"", version));
            }
            using (var client = new ClientInProcess(true, null, userHome))
            {
                // With consent the protocol window must not appear; the assertion holds only if
                // 4000 ms pass without it.
                Assert.False(ClientInProcess.WaitUntil(() => client.Windows("电子发票服务协议").Length == 1, 4000));
            }
        }

        [Fact]
        public void LoginAndLogout_FetchTheFloatSettings_LogOutTheInvoicing_AndNotifyThePage()
        {
            using (var client = new ClientInProcess(true))
            {
                client.Call("LoginPage_Login", Login);
                // Logging in answers the page through getApiData.
                Assert.NotNull(client.Script("getApiData('LoginPage_Login'"));
                Assert.Equal("91320100MA1XK7LQ3P", client.Host.TaxDiskInfo.TaxNo);
                // Logout gets the page function to notify in the same shape as NoticeJs.
                client.Call("LoginPage_Logout", "{\"FunctionName\":\"notify_logout\",\"SelfJsFuncation\":false,\"JsParams\":\"{}\"}");
                Assert.NotNull(client.Script("jsApi('notify_logout','{}')"));
                // TaxNo is cleared asynchronously, so the check polls.
                Assert.True(ClientInProcess.WaitUntil(() => client.Host.TaxDiskInfo.TaxNo == null));
            }
        }

        [Fact]
        public void ShowWin_NavigatesUntilThePageReportsLoaded_ThenPushesTurnToNewUrl()
        {
            using (var client = new ClientInProcess(true))
            {
                // The first ShowWin navigates the master page.
                PluginGlobalVar.AppForm.ShowWin("http://shared.resources.example/a.html");
                Assert.True(ClientInProcess.WaitUntil(() => client.Page.LoadedUrls.Contains("http://shared.resources.example/a.html")));
                // Once the page reports it loaded, the next ShowWin must push TurnToNewUrl to the
                // page instead of navigating.
                client.Call("ElectronInvoice_LoadUrlSuccess", "true");
                PluginGlobalVar.AppForm.ShowWin("http://shared.resources.example/b.html");
                Assert.NotNull(client.Script("jsApi('TurnToNewUrl','{\"url\":\"http://shared.resources.example/b.html\"}')"));
                // The following ShowWin is expected to navigate again.
                PluginGlobalVar.AppForm.ShowWin("http://shared.resources.example/c.html");
                Assert.True(ClientInProcess.WaitUntil(() => client.Page.LoadedUrls.Contains("http://shared.resources.example/c.html")));
            }
        }

        [Fact]
        public void FloatingWindows_FollowTheInvoicingWindow_AndActPerSuspensionEvent()
        {
            using (var client = new ClientInProcess(true))
            {
                Form invoicing = null;
                client.OnUi(() => { invoicing = new Form { Text = "开票软件", StartPosition = FormStartPosition.Manual, Bounds = new System.Drawing.Rectangle(100, 80, 800, 600) }; invoicing.Show(); });
                client.Call("LoginPage_Login", Login);
                Assert.True(ClientInProcess.WaitUntil(() => client.Windows(f => f.GetType().Name == "SuspensionForm" && f.Visible).Length == 1));
                Assert.True(ClientInProcess.WaitUntil(() => client.Windows(f => f.GetType().Name == "Frm_expand" && f.Visible).Length == 1));
                var badge = client.Windows(f => f.GetType().Name == "SuspensionForm")[0];
                var expand = client.Windows(f => f.GetType().Name == "Frm_expand")[0];
                // Its right edge is 100+800=900 and its top 80. The badge sits at 900-200 by
                // 80+40, and the expand window at 900+12 by 80+60.
                Assert.Equal(new System.Drawing.Point(700, 120), badge.Location);
                Assert.Equal(new System.Drawing.Point(912, 140), expand.Location);

                // WinSetting is read as a static property, so GetValue gets null. Its
                // SuspensionEvent decides what a badge click does and is set by enum name below.
                var setting = client.Host.GetPluginByName("ElectronInvoice").GetType().GetProperty("WinSetting").GetValue(null);
                var suspensionEvent = setting.GetType().GetProperty("SuspensionEvent");
                // With the initial SuspensionEvent, a badge click must load the plug-in's
                // QdInvoiceUrl in the master page.
                OnPrivate(client, badge, "pnlContain_Click", null, EventArgs.Empty);
                Assert.True(ClientInProcess.WaitUntil(() => client.Page.LoadedUrls.Contains(client.Host.ProductCefUrlInfo.QdInvoiceUrl)));
                // Places the cursor 20,30 inside the expand window before its click handler runs.
                client.OnUi(() => Cursor.Position = new System.Drawing.Point(expand.Left + 20, expand.Top + 30));
                OnPrivate(client, expand, "expand_pnl_Click", null, EventArgs.Empty);
                Assert.True(ClientInProcess.WaitUntil(() => client.Page.LoadedUrls.Contains("http://shared.resources.example/ElectronInvoice/Resources/index.html#/welfare")));

                // ShowGuide must show the guide window and hide the invoicing window.
                suspensionEvent.SetValue(setting, Enum.Parse(suspensionEvent.PropertyType, "ShowGuide"));
                OnPrivate(client, badge, "pnlContain_Click", null, EventArgs.Empty);
                Assert.True(ClientInProcess.WaitUntil(() => client.Windows("全电指引").Any(f => f.Visible)));
                Assert.False(invoicing.Visible);

                // ShowPage must pop a message window whose text is one of the entries in
                // ShowMsg.json.
                suspensionEvent.SetValue(setting, Enum.Parse(suspensionEvent.PropertyType, "ShowPage"));
                OnPrivate(client, badge, "pnlContain_Click", null, EventArgs.Empty);
                Assert.True(ClientInProcess.WaitUntil(() => client.Windows("Msg_frm").Length == 1));
                var toast = client.Windows("Msg_frm")[0].Controls[0].Controls[0].Text;
                Assert.Contains(toast, File.ReadAllText(client.Copy.PathOf("Config/Common/ShowMsg.json")));
                // Still present after 5 s, then gone within 30 s more.
                Assert.False(ClientInProcess.WaitUntil(() => client.Windows("Msg_frm").Length == 0, 5000));
                Assert.True(ClientInProcess.WaitUntil(() => client.Windows("Msg_frm").Length == 0, 30000));
            }
        }
    
        [Fact]
        public void AppExit_EndsTheClient_AndReStartClient_HandsItToTheRestarter()
        {
            // Both runs share one copy; the first must end through AppExit before the second
            // starts.
            using (var copy = new ClientCopy())
            {
                using (var client = new ClientProcess(copy))
                {
                    Assert.NotNull(client.WaitFor("[page] load"));
                    client.Page("CefObject.CSharpInvoke ElectronInvoice_AppExit x");
                    Assert.True(client.Process.WaitForExit(15000));
                }
                using (var client = new ClientProcess(copy))
                {
                    Assert.NotNull(client.WaitFor("[page] load"));
                    client.Page("CefObject.CSharpInvoke ElectronInvoice_ReStartClient x");
                    // ReStartClient answers success before the process ends.
                    Assert.Contains("\"Success\":true", client.WaitFor("getApiData('ElectronInvoice_ReStartClient'"));
                    Assert.True(client.Process.WaitForExit(15000));
                }
            }
        }
    }
}
