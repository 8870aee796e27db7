/*
 * Drives the SDChannel plug-in end to end through dynamic calls on an instance loaded by
 * reflection from the client's AddIns folder, with one SdClient fixture shared by every test in
 * the class. The fixture starts a gateway process and writes configuration into a temporary
 * working directory. It points the current directory and XDG_CONFIG_HOME at temporary folders,
 * registers the system plug-ins on a TestHost and initialises the channel with the white-listed
 * tax number. Each test constructor restores the checker, clears the shared log and deletes the
 * client folder, while the channel's own state carries over. Results are read from Operate's
 * return values, log lines, files on disk and the scripts a CEF window runs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using GALDALIA.Cef.NanUI6;
using GALDALIA.Plugin.Core;
using GALDALIA.Plugin.Core.Interface;
using GALDALIA.Plugin.Entity.CefModel;
using GALDALIA.Plugin.Entity.ENVCheck;
using GALDALIA.Plugin.Entity;
using GALDALIA.System.Plugin;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// The "SDChannel" plug-in (GALDALIA.SDChannel.Plugin) loaded from out/client/AddIns/SDChannel as the client loads it, in one client: the real
    /// System plug-ins, the gateway stand-in on a free port, the native stand-ins of JSAdaAPI.dll and the digital-invoice client.
    /// </summary>
    public class SDChannelTests : IClassFixture<SDChannelTests.SdClient>
    {
        /// <summary>
        /// Used as an xUnit class fixture: it is built once before the first test of the class and
        /// disposed after the last, so every field here is shared by all tests.
        /// </summary>
        public sealed class SdClient : IDisposable
        {
            public readonly TestHost Host = new TestHost();
            public readonly string AppData = Client.TempDir();
            public readonly string WorkDir = Client.TempDir();
            public readonly string GatewayUrl;
            public readonly ENVCheckerUtil Checker = new ENVCheckerUtil();
            /// <summary>
            /// Dynamic because the plug-in type is only found at run time in the loaded assembly;
            /// calls on it bind late, so a misspelt member fails only when the test runs.
            /// </summary>
            public readonly dynamic Channel;
            private readonly Process gateway;
            /// <summary>
            /// These initialisers run before the constructor body changes the directory and the
            /// variable, so Dispose can put back the values the process started with.
            /// </summary>
            private readonly string oldDir = Environment.CurrentDirectory;
            private readonly string oldConfigHome = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");

            public SdClient()
            {
                // The gateway URL comes back through the out parameter and is written into the
                // config files on the next line, so the gateway must start first.
                gateway = Client.StartGateway(out GatewayUrl);
                // The channel reads its settings from these copies under WorkDir; the install test
                // edits WorkDir/Config/SDChannel/SDClientConfig.json and the channel follows the
                // change.
                Client.ShippedConfig(WorkDir, GatewayUrl, "HttpServices/GatewayConfig.json", "ENVCheckerUtil/EnvConfig.json", "SDChannel/SDClientConfig.json");
                Environment.CurrentDirectory = WorkDir;
                // Per-user data such as the client folder and the BWBC invoice database then lands
                // under AppData, where the tests look for it.
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", AppData);
                // Each plug-in gets its Host before it is registered under its type name; the
                // checker is kept in a field so each test can put it back after one swaps it out.
                foreach (var plugin in new IPlugin[] { new SysConfigsManager(), new HttpServices(), new Http(), Checker, new UniversalServices(), new SysSqlite() })
                {
                    plugin.Host = Host;
                    Host.Plugins[plugin.GetType().Name] = plugin;
                }
                var assembly = Assembly.LoadFrom(Path.Combine(Client.Dir, "AddIns", "SDChannel", "GALDALIA.SDChannel.Plugin.dll"));
                Channel = Activator.CreateInstance(assembly.GetType("GALDALIA.SDChannel.Plugin.SDChannel"));
                Channel.Host = Host;
                Host.Plugins["SDChannel"] = Channel;
                // The client library is the one the white-list Init fetches into AddIns/SDChannel/Third; Mono keeps a failed
                // look-up of a native method, so it is fetched before any test calls the client.
                Channel.Init(Listed);
            }

            /// <summary>
            /// The directory and the variable are restored before WorkDir and AppData are removed
            /// recursively and the gateway process is killed.
            /// </summary>
            public void Dispose()
            {
                Environment.CurrentDirectory = oldDir;
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", oldConfigHome);
                gateway.Kill();
                Directory.Delete(AppData, true);
                Directory.Delete(WorkDir, true);
            }
        }

        /// <summary>
        /// The only tax number here that sends the channel down the client route; any other number,
        /// or an empty one, leaves the route off, as the Init test shows.
        /// </summary>
        private const string Listed = "91320000MA1XYZ0001";
        private readonly SdClient client;
        private readonly TestHost host;
        private readonly dynamic channel;
        private readonly string clientFolder;

        /// <summary>
        /// xUnit builds a new instance for each test, so this reset runs before every test; the log
        /// is cleared under the same lock the logger takes, and removing the client folder makes
        /// each test start uninstalled.
        /// </summary>
        public SDChannelTests(SdClient client)
        {
            this.client = client;
            host = client.Host;
            channel = client.Channel;
            host.Plugins["ENVCheckerUtil"] = client.Checker;
            lock (host.Log)
            {
                host.Log.Clear();
            }
            clientFolder = Path.Combine(client.AppData, "DigitalInvoiceClient");
            if (Directory.Exists(clientFolder))
            {
                Directory.Delete(clientFolder, true);
            }
        }


        /// <summary>
        /// The channel reports through ref parameters; they start as false, empty and -1, so a path
        /// that does not set them returns those values, and packing them into a tuple lets a test
        /// compare several at once.
        /// </summary>
        private (string Result, bool Success, string Error, int Code) Operate(string uuId, string json)
        {
            bool success = false;
            string error = string.Empty;
            int code = -1;
            string result = channel.Operate(uuId, json, ref success, ref error, ref code);
            return (result, success, error, code);
        }

        /// <summary>
        /// Log entries read "LEVEL message", so a prefix must include the level, as in "INFO ...";
        /// the lock matches the one the logger takes when adding lines from other threads.
        /// </summary>
        private int Logged(string line)
        {
            lock (host.Log)
            {
                return host.Log.Count(l => l.StartsWith(line));
            }
        }

        /// <summary>An environment checker that runs a step while the component download is under way.</summary>
        private class DownloadingChecker : IEnvironmentChecker
        {
            /// <summary>
            /// Invoked synchronously from DownloadClientRoteDll, so the action runs inside the
            /// channel's Init while the download is still under way.
            /// </summary>
            public Action During;

            public void DownloadClientRoteDll() { During(); }
            public void UpdateClientRoteDll() { }
            public string GetLoadUrl(string url) { return url; }
            public KpSoftDiskInfo GetdiskInfo() { return null; }
            public void KillSoft() { }
            public KpSoftwareInfo GetKpSoftwareInfo() { return null; }
        }

        /// <summary>Calls SDChannel_method from the page and answers getApiData's script for that serial number.</summary>
        private static string PageCall(CefWindow window, string method, string serial, object param)
        {
            // The serial number follows the method name after a hyphen, and the answer is matched
            // on both the method and the same SerialNo, so calls with different serials never pick
            // up each other's answers.
            window.InvokeFromPage("CefObject.CSharpInvokeAsync", "SDChannel_" + method + "-" + serial, param);
            return WaitScript(window, s => s.StartsWith("getApiData('SDChannel_" + method + "',") && s.Contains("\"SerialNo\":\"" + serial + "\""));
        }

        /// <summary>
        /// Polls at most 200 times with 100 ms pauses, about 20 seconds, returning the first
        /// matching script; on timeout it returns an empty string so the caller's Assert.Contains
        /// fails instead of throwing.
        /// </summary>
        private static string WaitScript(CefWindow window, Func<string, bool> match)
        {
            for (var i = 0; i < 200; i++)
            {
                lock (window.ExecutedScripts)
                {
                    var script = window.ExecutedScripts.FirstOrDefault(match);
                    if (script != null)
                    {
                        return script;
                    }
                }
                Thread.Sleep(100);
            }
            return string.Empty;
        }

        [Fact]
        public void Init_TakesTheClientRouteForAWhiteListedTaxNumberOnly_AndFetchesTheClientLibrary()
        {
            // Deleting the fetched library lets the test see whether Init downloads it again.
            var library = Path.Combine(client.WorkDir, "AddIns", "SDChannel", "Third", "DigitalInvoiceClient.dll");
            File.Delete(library);

            // A number off the white list turns the route off, fetches nothing and logs exactly
            // one info line.
            channel.Init("91320000MA1XYZ0009");
            Assert.False(channel.IsClientRote());
            Assert.False(File.Exists(library));
            Assert.Equal(1, Logged("INFO 获取端浏览器模式失败：非白名单数据"));

            channel.Init(Listed);
            Assert.True(channel.IsClientRote());
            // The fetched library must match byte for byte the file the gateway serves from
            // out/gateway/download.
            Assert.Equal(File.ReadAllBytes(Path.Combine(Client.Root, "out", "gateway", "download", "DigitalInvoiceClient.dll")), File.ReadAllBytes(library));

            channel.Init("");
            Assert.False(channel.IsClientRote());
        }

        [Fact]
        public async Task Operate_IssuesABlueInvoiceOnceAndRecordsIt_AnswersOtherRequests_AndRefusesWhileLoadingOrBusy()
        {
            // The uuId is the jkid key under which the result is stored, so a repeat with the same
            // uuId is answered from the record.
            var uuId = Guid.NewGuid().ToString("N");
            var blue = "{\"method\":\"OpenBlueInvoice\",\"je\":\"100.00\"}";
            var issued = Operate(uuId, blue);
            Assert.True(issued.Success);
            Assert.Equal(0, issued.Code);
            var number = (string)JObject.Parse(issued.Result)["FPHM"];
            Assert.False(string.IsNullOrEmpty((string)JObject.Parse(issued.Result)["KPRQ"]));
            // The result is expected as a single row in SDRelations inside
            // AppData/BWBC/InvoiceBox/BWInvoice.db, holding exactly the returned JSON.
            var db = Path.Combine(client.AppData, "BWBC", "InvoiceBox", "BWInvoice.db");
            var rows = new SysSqlite().GetDataset("SELECT result FROM SDRelations WHERE jkid = @jkid", db, new Dictionary<string, object> { { "@jkid", uuId } }).Tables[0].Rows;
            Assert.Equal(issued.Result, (string)Assert.Single(rows.Cast<System.Data.DataRow>())["result"]);

            // The count of execution lines is taken first; the repeat must not add one, which
            // shows it never reached the component.
            var calls = Logged("INFO 数电执行结果：");
            var again = Operate(uuId, blue);
            Assert.True(again.Success);
            Assert.Equal(issued.Result, again.Result);
            Assert.Equal(calls, Logged("INFO 数电执行结果："));

            Assert.Contains("\"issued\":true", Operate(Guid.NewGuid().ToString("N"), "{\"method\":\"QueryInvoice\",\"FPHM\":\"" + number + "\"}").Result);
            // An unknown method fails with code 1001, and the error text carries that code.
            var refused = Operate(Guid.NewGuid().ToString("N"), "{\"method\":\"CancelEverything\"}");
            Assert.False(refused.Success);
            Assert.Equal(1001, refused.Code);
            Assert.Equal("数电组件执行失败：code - 1001", refused.Error);

            // Filled inside the DownloadingChecker callback, so the Operate call happens while
            // Init is still downloading and must be refused with the loading message.
            var loading = default((string Result, bool Success, string Error, int Code));
            host.Plugins["ENVCheckerUtil"] = new DownloadingChecker { During = () => loading = Operate(Guid.NewGuid().ToString("N"), blue) };
            channel.Init(Listed);
            Assert.Equal(("", false, "数电组件正在加载，请稍后重试"), (loading.Result, loading.Success, loading.Error));

            // started only shows the task has begun, not that its request already holds the
            // adapter, so the retry loop below allows for that gap; LongRunning gives the blocking
            // call a thread of its own.
            var started = new ManualResetEventSlim();
            var watch = Stopwatch.StartNew();
            var slow = Task.Factory.StartNew(() =>
            {
                started.Set();
                return Operate(Guid.NewGuid().ToString("N"), "{\"method\":\"QueryInvoice\",\"FPHM\":\"1\",\"wait\":8000}");
            }, TaskCreationOptions.LongRunning);
            started.Wait();
            var busy = Operate(Guid.NewGuid().ToString("N"), blue);
            // Up to 25 retries 200 ms apart, about 5 seconds, ending at the first refusal.
            for (var tries = 0; tries < 25 && busy.Success; tries++)
            {
                // Until the slow request holds the adapter, a request still goes through.
                Thread.Sleep(200);
                busy = Operate(Guid.NewGuid().ToString("N"), blue);
            }
            Assert.Equal(("", false, "上次请求执行中，请稍后重试"), (busy.Result, busy.Success, busy.Error));
            Assert.True((await slow).Success);
            // An elapsed time of at least 8000 ms shows the query really waited; once it ends, a
            // new request goes through again.
            Assert.True(watch.ElapsedMilliseconds >= 8000);
            Assert.True(Operate(Guid.NewGuid().ToString("N"), blue).Success);
        }

        [Fact]
        public void Operate_AfterATimeout_RefusesUntilTheLateCallEnds_ThenRunsAgain()
        {
            // The wait of 122000 ms outlasts the channel's limit, so Operate answers with the
            // timeout message while the call itself keeps running and holds the adapter; the loop
            // below then allows up to 50 tries 200 ms apart, about 10 more seconds.
            var late = Operate(Guid.NewGuid().ToString("N"), "{\"method\":\"QueryInvoice\",\"FPHM\":\"1\",\"wait\":122000}");
            Assert.Equal(("", false, "数电组件执行超时"), (late.Result, late.Success, late.Error));
            var blue = "{\"method\":\"OpenBlueInvoice\"}";
            Assert.Equal("上次请求执行中，请稍后重试", Operate(Guid.NewGuid().ToString("N"), blue).Error);
            var after = Operate(Guid.NewGuid().ToString("N"), blue);
            for (var tries = 0; tries < 50 && !after.Success; tries++)
            {
                Thread.Sleep(200);
                after = Operate(Guid.NewGuid().ToString("N"), blue);
            }
            Assert.True(after.Success);
        }

        [Fact]
        public void DigitalInvoiceClient_IsInstalledWithProgressPushedToThePage_ThenOpenedAndLoggedIn_ByPageCalls()
        {
            // Setting the window on the host lets the channel push its answers and progress there;
            // the using block disposes the window even when an assertion fails.
            using (var window = new CefWindow(host))
            {
                host.CefWindow = window;
                window.InitAndRegesitedCefResources("ElectronInvoice");
                // Not installed yet, because the test constructor deleted the client folder.
                Assert.Contains("\"Success\":true,\"CustomMsg\":null,\"ErrorCode\":0,\"ErrorMsg\":\"\",\"Data\":{\"IsInstalled\":false}", PageCall(window, "GetDigitalInvoiceClientInstalledStatus", "1", "{}"));

                Assert.Contains("\"Success\":true", PageCall(window, "InstallDigitalInvoiceClient", "2", "{}"));
                // Each WaitScript scans every script run so far, so the install and download
                // pushes are each found at 100 % whatever order they came in.
                var push = "jsApi('notify_sdclientresource_downloaded_progressbarInfo','";
                Assert.Contains("{\"ProgressTip\":\"资源安装中，请操作允许...\",\"ProgressValue\":100}", WaitScript(window, s => s.StartsWith(push) && s.Contains("资源安装中")));
                Assert.Contains("\"ProgressValue\":100", WaitScript(window, s => s.StartsWith(push) && s.Contains("下载内核资源")));
                // The install must leave an installed marker in the client folder that holds
                // exactly /S.
                Assert.Equal("/S", File.ReadAllText(Path.Combine(clientFolder, "installed")));
                Assert.Contains("\"Data\":{\"IsInstalled\":true}", PageCall(window, "GetDigitalInvoiceClientInstalledStatus", "3", "{}"));

                // The cookie is passed as the page parameter; after polling up to about 5 seconds
                // for the token log line with code 0, login.json must hold exactly that cookie.
                var cookie = "{\"token\":\"abc\",\"taxNo\":\"" + Listed + "\"}";
                Assert.Contains("\"Success\":true", PageCall(window, "OpenDigitalInvoiceClient", "4", cookie));
                for (var i = 0; i < 50 && Logged("TRACE 初始化数电客户端token,Code：0") == 0; i++)
                {
                    Thread.Sleep(100);
                }
                Assert.Equal(cookie, File.ReadAllText(Path.Combine(clientFolder, "login.json")));
            }
        }

        [Fact]
        public void ClientCalls_FailOnAnInstallWhoseClientLibraryWasNotFetched()
        {
            // A separate copy of the client is started in its own process after its Third folder
            // is removed, so the client library was never fetched there and the status call must
            // answer Success false.
            using (var copy = new ClientCopy())
            {
                if (Directory.Exists(copy.PathOf("AddIns/SDChannel/Third")))
                {
                    Directory.Delete(copy.PathOf("AddIns/SDChannel/Third"), true);
                }
                using (var process = new ClientProcess(copy, "Embedded"))
                {
                    Assert.NotNull(process.WaitFor("[page] load"));
                    process.Page("CefObject.CSharpInvokeAsync SDChannel_GetDigitalInvoiceClientInstalledStatus-1 {}");
                    Assert.Contains("\"Success\":false", process.WaitFor("[page] script getApiData('SDChannel_GetDigitalInvoiceClientInstalledStatus'"));
                }
            }
        }

        [Fact]
        public void InstallDigitalInvoiceClient_FailsWhenThePackageCannotBeDownloadedOrInstalled()
        {
            // The package name is replaced with one the gateway lacks, and finally writes back the
            // shipped text even when an assertion fails, so later tests see the normal config.
            var config = Path.Combine(client.WorkDir, "Config", "SDChannel", "SDClientConfig.json");
            var shipped = File.ReadAllText(config);
            File.WriteAllText(config, shipped.Replace("DigitalInvoiceClient.zip", "Missing.zip"));
            try
            {
                CefResponseMsg answer = channel.InstallDigitalInvoiceClient();
                Assert.False(answer.Success);
                Assert.False(Directory.Exists(clientFolder));
            }
            finally
            {
                File.WriteAllText(config, shipped);
            }

            // The installer fails: a file takes the name of the folder it installs into.
            File.WriteAllText(clientFolder, "");
            // The file at the folder's path makes the install fail; it is deleted afterwards so
            // the constructor's Directory.Exists check sees no folder.
            try
            {
                CefResponseMsg failed = channel.InstallDigitalInvoiceClient();
                Assert.False(failed.Success);
            }
            finally
            {
                File.Delete(clientFolder);
                // A progress push holds the next ones back for 500 ms, also those of the next install.
                Thread.Sleep(600);
            }
        }
    }
}
