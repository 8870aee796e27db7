/*
 * Starts the client against a throwaway copy of the install folder, either as a separate process
 * (ClientProcess) or with PluginService in this process, and checks only what can be seen from
 * outside. That covers the page it loads, its log, the ini and json files it rewrites, the files
 * it copies out of AddIns/Third, and the shared-memory handshake of a second start. Each test
 * builds a fresh ClientCopy. The nested using blocks dispose the process before the copy, so
 * assertions placed after the inner block read files the client left behind once it ended. Tests
 * that use PluginService directly switch Environment.CurrentDirectory to the copy and restore it
 * in finally, so later tests keep their working directory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using GALDALIA.Basic.Util.Helper;
using GALDALIA.Basic.Util.Utils;
using GALDALIA.Main.Startup;
using GALDALIA.NanUI.Core;
using GALDALIA.Plugin.Core;
using GALDALIA.Plugin.Entity.EInvoice;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// The client (GALDALIA.Main.Startup) started from a copy of the install folder, with its plug-ins and the master window (GALDALIA.ElectronInvoice.Plugin).
    /// </summary>
    public class ClientStartTests
    {
        /// <summary>
        /// The output line a client process writes when the master window loads its start page.
        /// WaitFor matches on it, and one test appends a route fragment to check where a channel
        /// sends the page.
        /// </summary>
        private const string StartPage = "[page] load http://shared.resources.example/ElectronInvoice/Resources/index.html";

        /// <summary>
        /// Joins the text of every file in the copy's Log folder into one string. It returns an
        /// empty string when the folder does not exist yet, so a WaitUntil poll can call it before
        /// the client has logged anything.
        /// </summary>
        private static string Log(ClientCopy copy)
        {
            var folder = copy.PathOf("Log");
            return Directory.Exists(folder) ? string.Concat(Directory.GetFiles(folder).Select(File.ReadAllText)) : string.Empty;
        }

        /// <summary>
        /// Checks condition every 200 ms until it holds or timeoutMs of sleeping has passed. With
        /// the default of 30000 that is 150 checks plus the last one. Only sleep time is counted,
        /// so a slow condition makes the real wait longer.
        /// </summary>
        private static bool WaitUntil(Func<bool> condition, int timeoutMs = 30000)
        {
            for (int waited = 0; waited < timeoutMs; waited += 200)
            {
                if (condition())
                {
                    return true;
                }
                Thread.Sleep(200);
            }
            // A last check after the loop still counts a condition that became true during the
            // final sleep.
            return condition();
        }

        [Fact]
        public void Start_OpensTheMasterWindowOnItsStartPage_InEachEngine()
        {
            // Each entry is passed as the value of the cef= argument; the first runs the client
            // with an empty value.
            foreach (var engine in new[] { "", "fx7", "fx8", "CefSharp79" })
            {
                // A fresh copy per engine keeps files written by one run out of the next.
                using (var copy = new ClientCopy())
                using (var client = new ClientProcess(copy, "cef=" + engine))
                {
                    // The message carries the engine, so a failure shows which run broke.
                    Assert.True(client.WaitFor(StartPage) != null, "engine " + engine);
                    // The client records its config folder, .config/BWBC/ElectronInvoice under the
                    // copy's home, in AppConfigPath.bwconf at the copy root.
                    Assert.Equal(Path.Combine(copy.Home, ".config", "BWBC", "ElectronInvoice"), File.ReadAllText(Path.Combine(copy.Root, "AppConfigPath.bwconf")));
                }
            }
        }

        [Fact]
        public void Start_ReadsConfigIni_AndAppliesTheLauncherChannelRules()
        {
            using (var copy = new ClientCopy())
            {
                // config.ini gives the product name, current version and update address that
                // GetContextInfo is expected to echo back.
                copy.Write("config.ini", "[Version]\nname=TestProduct\nver=9.1.0\nupdateurl=http://127.0.0.1:1/up\n");
                // Launcher.ini sits one folder above the copy, beside the launcher, so the path
                // starts with "..".
                copy.Write("../Launcher.ini", "[Version]\nChannel=EinvoiceBoxCloud\n");
                using (var client = new ClientProcess(copy))
                {
                    Assert.NotNull(client.WaitFor(StartPage));
                    // Sends a call as if the page had run CefObject.CSharpInvoke. The answer
                    // appears as a getApiData script in the client's output, and WaitFor returns
                    // that line.
                    client.Page("CefObject.CSharpInvoke ElectronInvoice_GetContextInfo x");
                    var context = client.WaitFor("getApiData('ElectronInvoice_GetContextInfo'");
                    // The config.ini ver of 9.1.0 comes back as CurrentVersion, while Version
                    // stays 3.2.0. The channel EinvoiceBoxCloud is reported as yzmd.
                    Assert.Contains("\"ProductName\":\"TestProduct\",\"CurrentVersion\":\"9.1.0\",\"Version\":\"3.2.0\",\"UpdateUrl\":\"http://127.0.0.1:1/up\",\"Channel\":\"yzmd\"", context);
                }
                // Read after the process block has ended: the client has rewritten the channel in
                // Launcher.ini itself.
                Assert.Contains("Channel=yzmd", copy.Read("../Launcher.ini"));
            }
            using (var copy = new ClientCopy())
            {
                // A file with only the ChannelName key is expected to end up with a Channel key of
                // the same value.
                copy.Write("../Launcher.ini", "[Version]\nChannelName=oldchannel\n");
                using (var client = new ClientProcess(copy))
                {
                    Assert.NotNull(client.WaitFor(StartPage));
                }
                Assert.Contains("Channel=oldchannel", copy.Read("../Launcher.ini"));
            }
            using (var copy = new ClientCopy())
            {
                copy.Write("../Launcher.ini", "[Version]\nChannel=localoa\n");
                using (var client = new ClientProcess(copy))
                {
                    // The localoa channel opens the start page on its oatest route instead of the
                    // plain page.
                    Assert.NotNull(client.WaitFor(StartPage + "#/oatest"));
                }
                // The client also writes a RunningEnvironment key for that channel.
                Assert.Contains("RunningEnvironment=LocalOaTest", copy.Read("../Launcher.ini"));
            }
        }

        [Fact]
        public void Start_WithCefResourcesNotInitialised_ShowsTheMessageAndOpensNoWindow()
        {
            using (var copy = new ClientCopy())
            {
                // Switches on UseMultiCefVersion by plain text replacement, so it only takes
                // effect while AppConfig.json spells the key with exactly this spacing.
                copy.Write("Config/Init/AppConfig.json", copy.Read("Config/Init/AppConfig.json").Replace("\"UseMultiCefVersion\": false", "\"UseMultiCefVersion\": true"));
                copy.Write("Config/Init/ResourcesConfig.json", "{ \"CefIsInitialized\": false }");
                using (var client = new ClientProcess(copy))
                {
                    // The log must show the expected text about Cef not being initialised.
                    Assert.True(WaitUntil(() => Log(copy).Contains("未初始化ini Cef")));
                    // WaitFor returns null when no page load shows within 3000 ms, which here
                    // means no window opened.
                    Assert.Null(client.WaitFor("[page] load", 3000));
                }
            }
        }

        [Fact]
        public void PluginLookup_ByMapping_ByFolderScan_NotInExceptedFolders_NullWhenUnknown()
        {
            // Saved so finally can restore it; the lookups below run with the copy as working
            // directory.
            var workingDirectory = Environment.CurrentDirectory;
            using (var copy = new ClientCopy())
            {
                try
                {
                    Environment.CurrentDirectory = copy.Dir;
                    var host = new PluginService();
                    // Init and ElectronInvoice resolve to the plug-in types in their own AddIns
                    // folders.
                    Assert.Equal("GALDALIA.System.Plugin.InitPlugin", host.GetPluginByName("Init").GetType().FullName);
                    Assert.Equal("GALDALIA.ElectronInvoice.Plugin.MainForm", host.GetPluginByName("ElectronInvoice").GetType().FullName);
                    Assert.Null(host.GetPluginByName("NoSuchPlugin"));

                    // Moves the ElectronInvoice folder under Third and then its dll straight into
                    // Third. A new PluginService must then not find the plug-in, because Third is
                    // an excepted folder.
                    Directory.Move(copy.PathOf("AddIns/ElectronInvoice"), copy.PathOf("AddIns/Third/ElectronInvoice"));
                    File.Move(copy.PathOf("AddIns/Third/ElectronInvoice/GALDALIA.ElectronInvoice.Plugin.dll"), copy.PathOf("AddIns/Third/GALDALIA.ElectronInvoice.Plugin.dll"));
                    Assert.Null(new PluginService().GetPluginByName("ElectronInvoice"));
                }
                finally
                {
                    Environment.CurrentDirectory = workingDirectory;
                }
            }
        }

        [Fact]
        public void PluginLookup_ReloadBeforeAnyLookup_EveryFolderMapped_EmptySettings_NoAddInsFolder()
        {
            var workingDirectory = Environment.CurrentDirectory;
            using (var copy = new ClientCopy())
            {
                try
                {
                    Environment.CurrentDirectory = copy.Dir;
                    var host = new PluginService();
                    // Reloading the System plug-ins before any lookup must still leave Init
                    // resolvable.
                    host.ReLoadAppPlugin(new List<string> { "System" });
                    Assert.Equal("GALDALIA.System.Plugin.InitPlugin", host.GetPluginByName("Init").GetType().FullName);

                    // One mapping entry per AddIns subfolder, each with an empty plug-in list; a
                    // folder named Third gives {"PluginCatalog":"Third","PluginListInfo":[]}.
                    var folders = Directory.GetDirectories(copy.PathOf("AddIns")).Select(d => "{\"PluginCatalog\":\"" + Path.GetFileName(d) + "\",\"PluginListInfo\":[]}");
                    // The settings list every folder and except Third; an unknown name must still
                    // give null.
                    copy.Write("AddIns/Third/PluginInfo.json", "{\"AddinsInfo\":[" + string.Join(",", folders) + "],\"ExceptCatalog\":[\"Third\"]}");
                    Assert.Null(new PluginService().GetPluginByName("NoSuchPlugin"));

                    // An empty PluginInfo.json must not stop Init from being found.
                    copy.Write("AddIns/Third/PluginInfo.json", "");
                    Assert.Equal("GALDALIA.System.Plugin.InitPlugin", new PluginService().GetPluginByName("Init").GetType().FullName);

                    Directory.Move(copy.PathOf("AddIns"), copy.PathOf("AddIns.off"));
                    // Sets PluginsManager's private static container to null, so the next
                    // PluginService starts empty instead of with what earlier instances in this
                    // process loaded. With AddIns renamed away, it must then expose no members.
                    typeof(PluginsManager).GetField("container", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
                    Assert.Empty(new PluginService().GetDynamicMemberNames());
                }
                finally
                {
                    Environment.CurrentDirectory = workingDirectory;
                }
            }
        }

        [Fact]
        public void SecondStart_TheRunningClientTakesTheSharedMemoryRequest_AndShowsItsWindow()
        {
            // Started with the Embedded argument.
            using (var copy = new ClientCopy())
            using (var client = new ClientProcess(copy, "Embedded"))
            {
                Assert.NotNull(client.WaitFor(StartPage));
                // WindowExit hides the window while the process keeps running, which sets up the
                // second-start case.
                client.Page("CefObject.CSharpInvoke ElectronInvoice_WindowExit x");
                Assert.True(WaitUntil(() => client.Window().StartsWith("visible=False")));

                var memory = new ShareMemoryUtil();
                // Opens the 1 MiB shared-memory block named as the client's; writing the request
                // into it stands in for a second start.
                memory.Init("BWEClientMutilateRunAppInfo", 1024 * 1024);
                var request = Encoding.UTF8.GetBytes("{\"MutilateRunApp\":\"true\"}");
                memory.Write(request, 0, request.Length);
                // The running client takes the request and shows its window again.
                Assert.True(WaitUntil(() => client.Window().StartsWith("visible=True")));
                var data = new byte[request.Length];
                // The client is expected to zero the request once taken. Only the request's length
                // is read back, and the loop polls until every byte is 0.
                Assert.True(WaitUntil(() => { memory.Read(ref data, 0, data.Length); return data.All(b => b == 0); }));
                memory.Close();
            }
        }
    
        [Fact]
        public void Start_RefreshesTheUpdaterAndTheLauncherFromThird()
        {
            using (var copy = new ClientCopy())
            {
                // Old and new launcher contents differ, so the assertions after exit can tell
                // which one was copied.
                copy.Write("../launcher.exe", "old launcher");
                copy.Write("AddIns/Third/launcher.exe", "new launcher");
                // WriteScript makes an executable that leaves a marker file named by its second
                // argument. That lets the test see which updater ran.
                copy.WriteScript("BCUpgrade.exe", "upgrade-old");
                copy.WriteScript("AddIns/Third/BCUpgrade.exe", "upgrade-new");
                using (var client = new ClientProcess(copy))
                {
                    // Waits up to 40 s for the updater taken from Third to run.
                    Assert.True(WaitUntil(() => File.Exists(copy.PathOf("upgrade-new")), 40000));
                }
                Assert.Equal("new launcher", copy.Read("../launcher.exe"));
                Assert.Equal(copy.Read("AddIns/Third/BCUpgrade.exe"), copy.Read("BCUpgrade.exe"));
                // The marker of the old updater must exist as well.
                Assert.True(File.Exists(copy.PathOf("upgrade-old")));
            }
        }

        [Fact]
        public void MasterWindow_IsSizedFromItsSettings_HiddenUntilConsent_AndItsTrayMenuWorks()
        {
            // Runs the client in this process with false as its first argument, and the master
            // window is expected to stay hidden.
            using (var client = new ClientInProcess(false))
            {
                Assert.True(WaitUntil(() => !client.Host.MainForm.Visible));
                // 1180x700 is the size the window is expected to take from its settings.
                Assert.Equal(new System.Drawing.Size(1180, 700), client.Host.MainForm.Size);

                var menu = NotifyIconProvider.Instance.NotifyIcon.ContextMenuStrip.Items.Cast<ToolStripItem>().ToList();
                // The tray menu's four items, in order: show main window, settings, about, exit.
                Assert.Equal(new[] { "显示主窗体", "设置", "关于", "退出" }, menu.Select(i => i.Text));
                // Clicks run on the UI thread: settings and about first, then show, which must not
                // show the window while there is no consent.
                client.OnUi(() => { menu[1].PerformClick(); menu[2].PerformClick(); menu[0].PerformClick(); });
                Assert.Single(client.Windows(f => f.Text == "设置" && f.Visible));
                Assert.Single(client.Windows(f => f.Text == "关于" && f.Visible));
                Assert.False(client.Host.MainForm.Visible);

                ((IInitializerPlugin)((dynamic)client.Host).Init).SetProtocolInfo(new EInvoiceProtocolInfo { IsEmpower = true });
                client.OnUi(() => menu[0].PerformClick());
                Assert.True(client.Host.MainForm.Visible);
            }
        }

        [Fact]
        public void MasterWindow_DeploysProtect_RegistersTheInstall_ClearsTheCacheOfAnotherUI_AndEndsTheInvoicingSoftware()
        {
            using (var copy = new ClientCopy())
            {
                // Turns on both flags in IconConfig.json, and deletes the shortcut so the test can
                // see it being recreated.
                copy.Write("Config/Init/IconConfig.json", "{ \"WiritLaucherPath\": \"TRUE\", \"IsDeleteIcon\": \"TRUE\" }");
                // A protect.exe in Third that, when started, leaves a marker one folder above the
                // copy.
                copy.WriteScript("AddIns/Third/protect.exe", "protect-started");
                File.Delete(copy.PathOf("电子发票.lnk"));
                copy.Write("CefCache/index", "old cache");
                // A process running under the invoicing software's name, which the client is
                // expected to end.
                var invoicing = NativeProcess("fwkp");
                using (var client = new ClientProcess(copy))
                {
                    Assert.True(WaitUntil(() => File.Exists(copy.PathOf("../protect-started"))));
                    Assert.Equal(copy.Read("AddIns/Third/protect.exe"), copy.Read("../protect.exe"));
                    // No shortcut may appear before protocol consent is given.
                    Assert.False(File.Exists(copy.PathOf("电子发票.lnk")));
                    client.Page("CefObject.CSharpInvoke Init_SetProtocolInfo {\"IsEmpower\":true}");
                    client.Page("CefObject.CSharpInvoke ElectronInvoice_WriteRegInfo x");
                    Assert.True(WaitUntil(() => File.Exists(copy.PathOf("电子发票.lnk"))));
                    // The recreated shortcut points at the launcher one folder above the copy.
                    Assert.Contains("Exec=" + copy.PathOf("../launcher.exe"), copy.Read("电子发票.lnk"));
                    // The old CefCache folder is gone, and a LocalClearCache.json is written under
                    // the copy's home config.
                    Assert.False(Directory.Exists(copy.PathOf("CefCache")));
                    Assert.True(File.Exists(Path.Combine(copy.Home, ".config/BWBC/ElectronInvoice/Common/ElectronInvoice/LocalClearCache.json")));
                    Assert.True(invoicing.WaitForExit(20000));
                    // Mono keeps its registry as values.xml files under .mono in the home folder.
                    // The one whose path contains currentversion/run must list both the client and
                    // protect.
                    var run = File.ReadAllText(Directory.GetFiles(Path.Combine(copy.Home, ".mono"), "values.xml", SearchOption.AllDirectories).Single(f => f.ToLower().Contains("currentversion/run")));
                    Assert.Contains("BWEClient", run);
                    Assert.Contains("protect", run);
                }
            }
        }

        /// <summary>
        /// Copies /bin/sleep into the temp folder under the given name, marks it executable, and
        /// starts it for 60 seconds. Until then a process with that file name is running.
        /// </summary>
        private static System.Diagnostics.Process NativeProcess(string name)
        {
            var path = Path.Combine(Client.TempDir(), name);
            File.Copy("/bin/sleep", path);
            System.Diagnostics.Process.Start("chmod", "+x " + path).WaitForExit();
            return System.Diagnostics.Process.Start(path, "60");
        }
    }
}
