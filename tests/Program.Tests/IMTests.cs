/*
 * Runs the IM plug-in inside one shared ImClient fixture. The fixture provides a gateway process
 * on a free port, shipped config copied into a temp working directory, XDG_CONFIG_HOME pointed at
 * a temp application-data folder, and the System plug-ins attached to one TestHost. The test plays
 * the robot through the same shared memory block and two named events: it waits on
 * PrisaVikShareSingleOut to read what IM wrote, and sets IMShareSingleOut after writing its own
 * data. Each test gets a fresh AppInfo.Version that tags the buried points the gateway logs, so
 * only its own are read back.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using GALDALIA.Basic.Util.Helper;
using GALDALIA.Basic.Util.Utils;
using GALDALIA.Cef.NanUI6;
using GALDALIA.IM.Plugin;
using GALDALIA.IM.Plugin.Windows;
using GALDALIA.IM.Plugin.Windows.CarouselUserControl;
using GALDALIA.Plugin.Core;
using GALDALIA.Plugin.Entity;
using GALDALIA.Plugin.Entity.Common;
using GALDALIA.Plugin.Entity.CommonEnums;
using GALDALIA.System.Plugin;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// The IM plug-in (GALDALIA.IM.Plugin) in one client: the real System plug-ins, the gateway stand-in on a free port (robot installer,
    /// activity pictures, buried points), a NanUI6 window as the master window and page. The robot program cannot be had:
    /// the test plays its side of the exchange (the shared memory and the two named events).
    /// </summary>
    public class IMTests : IClassFixture<IMTests.ImClient>
    {
        /// <summary>
        /// Created once for all tests in the class, so the working directory, environment, plug-ins
        /// and memory block are shared. Dispose restores the directory and variable before killing
        /// the gateway and deleting the temp folders.
        /// </summary>
        public sealed class ImClient : IDisposable
        {
            public readonly TestHost Host = new TestHost();
            public readonly string AppData = Client.TempDir();
            public readonly string WorkDir = Client.TempDir();
            public readonly string GatewayUrl;
            public readonly ShareMemoryUtil Memory = new ShareMemoryUtil();
            private readonly Process gateway;
            private readonly string oldDir = Environment.CurrentDirectory;
            /// <summary>
            /// Saved so Dispose can put back the previous value, including null when it was unset.
            /// </summary>
            private readonly string oldConfigHome = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");

            public ImClient()
            {
                // StartGateway returns the running gateway and its base URL. ShippedConfig gets
                // that URL together with the two config files it places under WorkDir.
                gateway = Client.StartGateway(out GatewayUrl);
                Client.ShippedConfig(WorkDir, GatewayUrl, "IM/BXWAppConfig.json", "HttpServices/GatewayConfig.json");
                // The tests later find Config under WorkDir, and the installer and install.json
                // under AppData, so these two settings keep IM's files inside the temp folders.
                Environment.CurrentDirectory = WorkDir;
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", AppData);
                Host.AppInfo.ProductName = "BWEClient";
                Host.TaxDiskInfo = new TaxDiskInfo { TaxNo = "91320000MA1XYZ0001", CompanyName = "江苏某某科技有限公司", DiskNo = "661500000001" };
                Host.CommonInfo = new CommonInfo { AccessType = "1" };
                Host.SoftwareStartupSource = StartupSource.Launcher;
                var plugins = new Dictionary<string, IPlugin>
                {
                    { "SysConfigsManager", new SysConfigsManager() }, { "Http", new Http() }, { "HttpServices", new HttpServices() },
                    { "BuriedPoint", new BuriedPoint() }, { "UniversalServices", new UniversalServices() }, { "RobotWolf", new RobotWolf() }
                };
                // Each plug-in gets the host before it is registered in host.Plugins, where the
                // other plug-ins look it up.
                foreach (var plugin in plugins)
                {
                    plugin.Value.Host = Host;
                    Host.Plugins[plugin.Key] = plugin.Value;
                }
                // Opens the block at 5,000,000 bytes; ReadMemory reads and clears exactly that
                // size.
                Memory.Init("PrisaVikShareMemory", 5000000);
            }

            public void Dispose()
            {
                Environment.CurrentDirectory = oldDir;
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", oldConfigHome);
                gateway.Kill();
                Directory.Delete(AppData, true);
                Directory.Delete(WorkDir, true);
            }
        }

        private readonly ImClient client;
        private readonly TestHost host;

        /// <summary>
        /// xUnit creates the class anew for each test, so this runs before every test. It clears
        /// the shared log under its lock and sets a new random Version, which BuriedPoints uses as
        /// a filter.
        /// </summary>
        public IMTests(ImClient client)
        {
            this.client = client;
            host = client.Host;
            lock (host.Log)
            {
                host.Log.Clear();
            }
            host.AppInfo.Version = Guid.NewGuid().ToString("N");
        }


        /// <summary>
        /// Registers the new instance as IM, replacing any earlier one, so page calls named IM_...
        /// reach it.
        /// </summary>
        private InstantMessaging NewIM()
        {
            var im = new InstantMessaging { Host = host };
            host.Plugins["IM"] = im;
            return im;
        }

        /// <summary>
        /// Where the downloaded robot installer is expected under AppData; tests delete it to force
        /// a download.
        /// </summary>
        private string Installer
        {
            get { return Path.Combine(client.AppData, "ELROLIA", "Resources", "tempResources", "RobotWolf", "RobotWolfSetup.exe"); }
        }

        /// <summary>What the robot's installer leaves: install.json naming launcher.exe (a file that cannot run here).</summary>
        private void InstallRobot(bool installed)
        {
            // install.json points at an empty launcher.exe. Both files are always written, and
            // install.json is removed when not installed, so only that file decides whether the
            // robot counts as present.
            var json = Path.Combine(client.AppData, "ELROLIA", "RobotWolf", "setPath", "Common", "install.json");
            var launcher = Path.Combine(client.AppData, "RobotWolf", "launcher.exe");
            Directory.CreateDirectory(Path.GetDirectoryName(json));
            Directory.CreateDirectory(Path.GetDirectoryName(launcher));
            File.WriteAllText(json, new JObject { { "intallPath", launcher } }.ToString());
            File.WriteAllText(launcher, "");
            if (!installed)
            {
                File.Delete(json);
            }
        }

        /// <summary>Init as the master window's load calls it, with the robot installed; waits for the start's buried point.</summary>
        private InstantMessaging InitWithRobot()
        {
            InstallRobot(true);
            var im = NewIM();
            im.Init(true, true);
            // Init returns before the launch finishes; the IMLaunch buried point shows that it
            // has.
            Assert.True(Pump(() => BuriedPoints().Any(p => (string)p["Event"] == "IMLaunch")));
            return im;
        }

        private string Logged(string start)
        {
            // Held while searching, because entries are added from the plug-in's own threads.
            lock (host.Log)
            {
                return host.Log.FirstOrDefault(l => l.StartsWith(start));
            }
        }

        private List<JObject> BuriedPoints()
        {
            // The gateway writes one JSON object per line. Points from earlier tests or runs are
            // dropped by comparing Version with this test's value; a missing file gives an empty
            // list.
            var file = Path.Combine(Client.Root, "out", "gateway", "buriedpoints.log");
            return (File.Exists(file) ? File.ReadAllLines(file) : new string[0]).Select(JObject.Parse)
                .Where(p => (string)p["Version"] == host.AppInfo.Version).ToList();
        }

        /// <summary>The robot's side: writes its data and sets its event.</summary>
        private void RobotWrites(string json)
        {
            // Writes at offset 0 of the shared block and sets the event IM waits on; IM is
            // expected to forward the data and clear the block.
            var bytes = Encoding.UTF8.GetBytes(json);
            client.Memory.Write(bytes, 0, bytes.Length);
            using (var signal = new EventWaitHandle(false, EventResetMode.ManualReset, "IMShareSingleOut"))
            {
                signal.Set();
            }
        }

        /// <summary>The robot's side: waits for IM's event, reads its message and clears the block.</summary>
        private JObject RobotReads()
        {
            using (var signal = new EventWaitHandle(false, EventResetMode.ManualReset, "PrisaVikShareSingleOut"))
            {
                // Waits up to 5 seconds for IM to signal that it wrote a message.
                Assert.True(signal.WaitOne(5000));
                // The event is manual-reset, so it is reset here; the next wait then needs a new
                // signal.
                signal.Reset();
            }
            return JObject.Parse(ReadMemory());
        }

        private string ReadMemory()
        {
            // Reads the whole block, then overwrites it with zeros as the reader's acknowledgement
            // and trims trailing zero bytes, so an empty block returns an empty string.
            var data = new byte[5000000];
            client.Memory.Read(ref data, 0, data.Length);
            client.Memory.Write(new byte[data.Length], 0, data.Length);
            return Encoding.UTF8.GetString(data).TrimEnd('\0');
        }

        private static JObject FromBase64(string text)
        {
            return JObject.Parse(Client.FromBase64(text));
        }

        /// <summary>Waits for the condition, handling the UI thread's messages meanwhile.</summary>
        private static bool Pump(Func<bool> done, int ms = 10000)
        {
            // Application.DoEvents lets windows created on this thread, such as the page and the
            // carousel, process their messages while the test waits. The final check is returned,
            // so false means the time ran out.
            var watch = Stopwatch.StartNew();
            while (!done() && watch.ElapsedMilliseconds < ms)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            return done();
        }

        private CefWindow Page()
        {
            // The page becomes both host.CefWindow and host.MainForm, so pushes from IM and the
            // forms it owns go through it.
            var page = new CefWindow(host);
            page.InitAndRegesitedCefResources("ElectronInvoice");
            host.CefWindow = page;
            host.MainForm = page;
            return page;
        }

        private static string Script(CefWindow page, string start)
        {
            // Returns the latest matching script, taken under the list's lock because scripts can
            // be added from other threads while this polls; null after the 10-second default.
            string script = null;
            Pump(() =>
            {
                lock (page.ExecutedScripts)
                {
                    script = page.ExecutedScripts.LastOrDefault(s => s.StartsWith(start));
                }
                return script != null;
            });
            return script;
        }

        private static void Click(Control control)
        {
            // OnClick is protected, so it is invoked by reflection to raise Click without mouse
            // input.
            typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { EventArgs.Empty });
        }

        [Fact]
        public void Init_DownloadsAndChecksTheMissingRobot_ThenStartsTheInstalledRobotWithTheTaxDiskContext()
        {
            // With no install.json and no installer file, Init must download the installer.
            InstallRobot(false);
            if (File.Exists(Installer))
            {
                File.Delete(Installer);
            }
            var im = NewIM();
            im.Init(true, true);
            // The installer comes through "Http" and passes its MD5; it cannot run here, so the robot stays missing.
            Assert.True(Pump(() => Logged("ERROR 静默安装异常") != null));
            // The downloaded file's MD5 must equal the MD5 entry in the copied config.
            var config = JObject.Parse(File.ReadAllText(Path.Combine(client.WorkDir, "Config", "IM", "BXWAppConfig.json")));
            Assert.Equal((string)config["MD5"], MD5Sign.GetHashFromBigFile(Installer));
            // No launch trace yet: the robot was not started while missing.
            Assert.Null(Logged("TRACE 启动IM参数为"));

            InstallRobot(true);
            // A second Init on the same instance, now with the robot installed, starts it.
            im.Init(true, true);
            Assert.True(Pump(() => BuriedPoints().Any(p => (string)p["Event"] == "IMLaunch")));
            // The trace lists quoted, space-separated arguments. Quotes are trimmed; the first
            // three are the product name, tax number and false, and the fourth is base64 JSON of
            // the tax-disk context.
            var args = Logged("TRACE 启动IM参数为：").Substring("TRACE 启动IM参数为：".Length).Split(' ').Select(a => a.Trim('"')).ToArray();
            Assert.Equal(new[] { "BWEClient", "91320000MA1XYZ0001", "false" }, args.Take(3));
            var context = FromBase64(args[3]);
            Assert.Equal("江苏某某科技有限公司", (string)context["CompanyName"]);
            Assert.Equal("91320000MA1XYZ0001", (string)context["TaxNo"]);
            Assert.Equal("1", (string)context["AccessType"]);
            // The empty launcher cannot start, so the launch error is logged, yet IMLaunch is
            // still reported with IsLaunch True and this test's Version.
            Assert.NotNull(Logged("ERROR 启动IM异常"));
            var points = BuriedPoints();
            // Exactly two shared-memory creation points carry this test's Version.
            Assert.Equal(2, points.Count(p => (string)p["Event"] == "PlCreateBxwSharedMemory"));
            Assert.Equal("{\"Version\":\"" + host.AppInfo.Version + "\",\"IsLaunch\":\"True\"}", (string)points.Single(p => (string)p["Event"] == "IMLaunch")["Data"]);
        }

        [Fact]
        public void Init_WithNoTaxDiskInfoLoaded_StillStartsTheRobotAndReportsTheLaunch()
        {
            // The fixture's disk info is restored in finally, so later tests still see it.
            var disk = host.TaxDiskInfo;
            host.TaxDiskInfo = null;
            try
            {
                InitWithRobot();
                // With no disk info, the tax-number argument is the literal empty and the next
                // argument is false.
                Assert.Contains("\"empty\" \"false\"", Logged("TRACE 启动IM参数为："));
            }
            finally
            {
                host.TaxDiskInfo = disk;
            }
        }

        [Fact]
        public void Init_IsSkippedWhenStartedByPlugin_AndDropsAnInstallerWhoseMd5DiffersFromTheConfig()
        {
            InstallRobot(true);
            // With the ByPlugin source, neither Init nor SwitchLoginNotifyIMWindow reaches the
            // robot: no signal within 300 ms and no buried points. The source is put back to
            // Launcher in finally.
            host.SoftwareStartupSource = StartupSource.ByPlugin;
            try
            {
                using (var signal = new EventWaitHandle(false, EventResetMode.ManualReset, "PrisaVikShareSingleOut"))
                {
                    // Reset first so a signal left from an earlier test cannot pass the check.
                    signal.Reset();
                    var skipped = NewIM();
                    skipped.Init(true, true);
                    skipped.SwitchLoginNotifyIMWindow();
                    Assert.False(signal.WaitOne(300));
                }
                Assert.Empty(BuriedPoints());
            }
            finally
            {
                host.SoftwareStartupSource = StartupSource.Launcher;
            }

            InstallRobot(false);
            if (File.Exists(Installer))
            {
                File.Delete(Installer);
            }
            var file = Path.Combine(client.WorkDir, "Config", "IM", "BXWAppConfig.json");
            var shipped = File.ReadAllText(file);
            try
            {
                var config = JObject.Parse(shipped);
                // An MD5 the download cannot match: the installer is deleted, the mismatch logged
                // and no silent install tried. The shipped config is written back in finally.
                config["MD5"] = "0123456789abcdef0123456789abcdef";
                File.WriteAllText(file, config.ToString());
                NewIM().Init(true, true);
                Assert.True(Pump(() => Logged("ERROR bxw md5 比对异常") != null));
                Assert.False(File.Exists(Installer));
                Assert.Null(Logged("ERROR 静默安装异常"));
            }
            finally
            {
                File.WriteAllText(file, shipped);
            }
        }

        [Fact]
        public void RobotData_ReachesThePageAsNotifyIMDataToBWFP_AndTheBlockIsCleared()
        {
            // The page is created before Init, so the robot's data has a page to be pushed to.
            using (var page = Page())
            {
                InitWithRobot();
                RobotWrites("{\"type\":\"unread\",\"count\":2}");
                // The robot's JSON arrives verbatim as the data of a jsApi call named
                // notify_IMDataToBWFP.
                Assert.Equal("jsApi('notify_IMDataToBWFP','{\"type\":\"unread\",\"count\":2}');", Script(page, "jsApi('notify_IMDataToBWFP'"));
                // IM clears the block after reading it.
                Assert.Equal("", ReadMemory());
            }
        }

        [Fact]
        public void LoginSwitches_WriteTheirMessagesForTheRobot()
        {
            var im = InitWithRobot();
            // Each switch writes one message, which RobotReads takes and clears before the next
            // switch writes.
            im.SwitchLoginNotifyIMWindow();
            var login = RobotReads();
            Assert.Equal("B", (string)login["operate"]);
            Assert.Equal("91320000MA1XYZ0001", (string)login["taxNo"]);
            Assert.Equal("BWEClient", (string)login["ProductName"]);
            // The message reports the current value of the static IMResouceIsLoaded flag.
            Assert.Equal(InstantMessaging.IMResouceIsLoaded, (bool)login["IMResouceIsLoaded"]);
            var disk = FromBase64((string)login["base64TaxDiskInfo"]);
            Assert.Equal("661500000001", (string)disk["DiskNo"]);
            Assert.Equal("江苏某某科技有限公司", (string)disk["CompanyName"]);

            im.PCSwitchLoginNotifyIMWindow();
            var update = RobotReads();
            Assert.Equal("UpdateData", (string)update["Operate"]);
            Assert.Equal("1", (string)update["AccessType"]);
            Assert.Equal("BWEClient", (string)update["ProductName"]);
            // OperateJson is base64 of a query string; errCode and errMessage are present even
            // when empty.
            Assert.Equal("taxNo=91320000MA1XYZ0001&corpName=江苏某某科技有限公司&accessType=1&errCode=&errMessage=", Client.FromBase64((string)update["OperateJson"]));

            // Operate A carries the visibility flag, IsNeedRobot true, the JSON argument unchanged
            // and the base64 disk info.
            im.SwitchIMVisibale(false, "{\"page\":\"invoice\"}");
            var visible = RobotReads();
            Assert.Equal("A", (string)visible["operate"]);
            Assert.False((bool)visible["isVisiable"]);
            Assert.True((bool)visible["IsNeedRobot"]);
            Assert.Equal("{\"page\":\"invoice\"}", (string)visible["json"]);
            Assert.Equal("91320000MA1XYZ0001", (string)FromBase64((string)visible["base64TaxDiskInfo"])["TaxNo"]);
        }

        [Fact]
        public void PageCalls_BlinkTheTrayOnANewMessage_AndKeepTheChatAndLoadState()
        {
            NewIM();
            var page = Page();
            Client.OnShown(page, () =>
            {
                // as the master window makes its tray icon: blinking shows and hides the icon
                NotifyIconProvider.Instance.Init(new Container(), "Program", SystemIcons.Application, null);
                // The last message in the list becomes lastMsg and sets IsHaveServerMsg. Blinking
                // makes the icon null at some point, and Blink(false) stops it.
                page.InvokeFromPage("CefObject.CSharpInvokeAsync", "IM_CustomerServiceCalls-1", "{\"list\":[{\"msg\":\"早\"},{\"msg\":\"您好，请问开票遇到什么问题？\"}]}");
                Assert.Contains("\"SerialNo\":\"1\",\"Success\":true", Script(page, "getApiData('IM_CustomerServiceCalls',"));
                Assert.True(Pump(() => NotifyIconProvider.Instance.NotifyIcon.Icon == null));
                NotifyIconProvider.Instance.Blink(false);
                Assert.Equal("您好，请问开票遇到什么问题？", InstantMessaging.lastMsg);
                Assert.True(InstantMessaging.IsHaveServerMsg);

                // Entering the chat clears IsHaveServerMsg.
                page.InvokeFromPage("CefObject.CSharpInvoke", "IM_NoticeChatStatue", "{\"status\":\"in\"}");
                Assert.Contains("\"Success\":true", Script(page, "getApiData('IM_NoticeChatStatue',"));
                Assert.False(InstantMessaging.IsHaveServerMsg);

                // IM_LoadUrlSuccess sets IMResouceIsLoaded from its boolean argument, both ways.
                page.InvokeFromPage("CefObject.CSharpInvoke", "IM_LoadUrlSuccess", "false");
                Assert.False(InstantMessaging.IMResouceIsLoaded);
                page.InvokeFromPage("CefObject.CSharpInvoke", "IM_LoadUrlSuccess", "true");
                Assert.True(InstantMessaging.IMResouceIsLoaded);
                Assert.Contains("\"Success\":true", Script(page, "getApiData('IM_LoadUrlSuccess',"));

                page.InvokeFromPage("CefObject.CSharpInvoke", "IM_CheckPotentialStatus");
                Assert.Contains("\"Success\":true", Script(page, "getApiData('IM_CheckPotentialStatus',"));
                page.InvokeFromPage("CefObject.CSharpInvoke", "IM_SwitchRobotVisible", "{\"visible\":false}");
                Assert.Contains("\"Success\":true", Script(page, "getApiData('IM_SwitchRobotVisible',"));
            });
        }

        [Fact]
        public void Carousel_RotatesTheActivitiesAboveTheTray_AndACardClickReachesThePage()
        {
            NewIM();
            var page = Page();
            // A1 and A4 share one picture URL served by the gateway.
            var picture = client.GatewayUrl + "download/activity.png";
            // text + picture, neither (gets no page and no dot), text, picture
            var activities = "[{\"ActivityId\":\"A1\",\"MassContent\":\"数电发票全面上线\",\"PicAddress\":\"" + picture + "\"},{\"ActivityId\":\"A2\"},"
                + "{\"ActivityId\":\"A3\",\"MassContent\":\"开票满百送流量\"},{\"ActivityId\":\"A4\",\"PicAddress\":\"" + picture + "\"}]";
            Client.OnShown(page, () =>
            {
                page.InvokeFromPage("CefObject.CSharpInvoke", "IM_ShowActivities", activities);
                var carousel = RobotCarousel.GetInstance(null);
                // current is the first control on the image panel; dots gives one character per
                // bottom dot, o for the lit one.
                Func<Control> current = () => carousel.Controls.Find("pnlImage", true)[0].Controls.Cast<Control>().FirstOrDefault();
                Func<string> dots = () => string.Concat(carousel.Controls.Find("pnlBottom", true)[0].Controls.Cast<PictureBox>().Select(d => (string)d.Image.Tag == "lb_banner_on" ? "o" : "."));
                // A2 has neither text nor picture, so there are three pages and three dots, with
                // the first lit once the carousel shows.
                Assert.True(Pump(() => carousel.Visible && current() is UCCarouseTemp1));
                var watch = Stopwatch.StartNew();
                Assert.Equal("o..", dots());
                var area = Screen.PrimaryScreen.WorkingArea;
                // The carousel's bottom-right corner sits on the primary screen's working-area
                // corner.
                Assert.Equal(new Point(area.Right, area.Bottom), new Point(carousel.Right, carousel.Bottom));

                Assert.True(Pump(() => current() is UCCarouseTemp2));
                // The automatic turn must come between 4.5 and 7 seconds after the first page
                // appeared.
                Assert.InRange(watch.ElapsedMilliseconds, 4500, 7000);
                Assert.Equal(".o.", dots());
                // picRight moves to the third page at once; its picture appears at 68 by 68.
                Click(carousel.Controls.Find("picRight", true)[0]);
                Assert.IsType<UCCarouseTemp3>(current());
                Assert.Equal("..o", dots());
                Assert.Equal(new Size(68, 68), ((PictureBox)current().Controls[0]).Image.Size);

                // A reload starts again on the first page, and the next turn goes to the second.
                page.InvokeFromPage("CefObject.CSharpInvoke", "IM_ShowActivities", activities);
                Assert.True(Pump(() => !(current() is UCCarouseTemp3)));
                Assert.Equal("o..", dots());
                Click(carousel.Controls.Find("picRight", true)[0]);
                Assert.IsType<UCCarouseTemp2>(current());
                // From the second page, two steps left wrap past the first page to the last.
                Click(carousel.Controls.Find("picLeft", true)[0]);
                Click(carousel.Controls.Find("picLeft", true)[0]);
                Assert.IsType<UCCarouseTemp3>(current());

                // Clicking the card's first control pushes notify_ActivitiesInfo. Split on
                // apostrophes, jsApi('notify_ActivitiesInfo','{...}'); gives the JSON at index 3.
                // A buried point also lists the activity id with the tax number.
                Click(current().Controls[0]);
                var notice = JObject.Parse(Script(page, "jsApi('notify_ActivitiesInfo','").Split('\'')[3]);
                Assert.Equal("A4", (string)notice["ActivityId"]);
                var point = BuriedPoints().Single(p => (string)p["Event"] == "活动通知悬浮卡片");
                Assert.Equal("{\"taxno\":\"91320000MA1XYZ0001\",\"activityIdList\":[{\"activityId\":\"A4\"}]}", point["Data"].ToString(Newtonsoft.Json.Formatting.None));

                // Closing hides the carousel; new activities show it again, and an empty list
                // hides it.
                Click(carousel.Controls.Find("picClose", true)[0]);
                Assert.False(carousel.Visible);
                page.InvokeFromPage("CefObject.CSharpInvoke", "IM_ShowActivities", activities);
                Assert.True(Pump(() => carousel.Visible));
                page.InvokeFromPage("CefObject.CSharpInvoke", "IM_ShowActivities", "[]");
                Assert.True(Pump(() => !carousel.Visible));
            });
        }
    }
}
