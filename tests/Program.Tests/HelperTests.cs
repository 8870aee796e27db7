/*
 * Starts each helper executable from the client's output folder and checks its behaviour only from
 * outside. The restarter is tested against a copied native program, and the watchdog against a
 * local HttpListener. The print and UDisk channels are driven through a PipeSession that sends
 * requests and reads replies. Evidence comes from process lists, pipe replies, received HTTP
 * requests and the log files the helpers write into Client.Dir. Native programs are copied under
 * random names so that looking up processes by name finds only this test's instances.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Web.Script.Serialization;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// The helper programs GALDALIA.Restart.Program, GALDALIA.PrintChannel.Plugin, GALDALIA.CheckMainProgress.Plugin and GALDALIA.UDiskChannelAppDomain.Plugin, each started from out/client.
    /// </summary>
    public class HelperTests
    {
        /// <summary>
        /// Copies a system binary into the temp folder with a six-character random suffix and marks
        /// it executable. The result is a process name no other test or system process shares.
        /// </summary>
        private static string NativeCopy(string name, string source)
        {
            var path = Path.Combine(Path.GetTempPath(), name + Guid.NewGuid().ToString("N").Substring(0, 6));
            File.Copy(source, path);
            Process.Start("chmod", "+x \"" + path + "\"").WaitForExit();
            return path;
        }

        [Fact]
        public void Restarter_KillsTheProcessAndStartsItsExecutableAgain()
        {
            var exe = NativeCopy("rst", "/bin/cat");
            var name = Path.GetFileName(exe);
            // Standard input is redirected and left open, so cat waits for input instead of
            // exiting and stays alive until the restarter acts on it.
            var target = Process.Start(new ProcessStartInfo(exe) { UseShellExecute = false, RedirectStandardInput = true });
            // The restarter runs under mono from the client folder and gets the target's process
            // id as its only argument.
            var info = new ProcessStartInfo("mono", "GALDALIA.Restart.Program.exe " + target.Id)
            {
                WorkingDirectory = Client.Dir,
                UseShellExecute = false,
                RedirectStandardInput = true
            };
            var restarter = Process.Start(info);
            try
            {
                // The restarter must finish, the original process must exit, and exactly one other
                // process with the copied name must exist; that new instance is killed so it does
                // not outlive the test.
                Assert.True(restarter.WaitForExit(20000));
                Assert.True(target.WaitForExit(5000));
                var again = Process.GetProcessesByName(name).Where(p => p.Id != target.Id).ToList();
                Assert.Single(again);
                again[0].Kill();
            }
            finally
            {
                // Runs even when an assertion above fails, closing the restarter's redirected
                // input.
                restarter.StandardInput.Close();
            }
        }

        [Fact]
        public void PrintChannel_AnswersEachJobFromThePrintComponent_AndABadRequestWithItsError()
        {
            // A GUID in the title makes this job's log line unique, since PrintChannel.log sits in
            // the shared output folder and keeps lines from earlier runs.
            var xml = "<print><title>发票" + Guid.NewGuid().ToString("N") + "</title></print>";
            using (var session = new PipeSession("GALDALIA.PrintChannel.Plugin.exe"))
            {
                var reply = session.Ask("{\"dylx\":\"3\",\"app\":\"1\",\"inXml\":\"" + xml + "\",\"type\":\"A4\"}");
                Assert.Contains("<returncode>0</returncode>", reply);
                Assert.Contains("<dylx>3</dylx><type>A4</type><app>1</app>", reply);
                // The log must hold a tab-separated line with the job's fields in the order dylx,
                // type, app, xml.
                Assert.Contains(File.ReadAllLines(Path.Combine(Client.Dir, "PrintChannel.log")), l => l == "dylx=3\ttype=A4\tapp=1\txml=" + xml);
                // Longer than JavaScriptSerializer's default limit: the job that gets the 10 MiB buffer.
                Assert.Contains("<length>2100000</length>", session.Ask("{\"dylx\":\"3\",\"app\":\"1\",\"inXml\":\"" + new string('x', 2100000) + "\",\"type\":\"A4\"}"));

                // A request without inXml must be answered with an error naming the key. The
                // following good request must still succeed, so one bad job does not end the
                // session.
                Assert.Contains("key", session.Ask("{\"dylx\":\"3\",\"app\":\"1\",\"type\":\"A4\"}"));
                Assert.Contains("<returncode>0</returncode>", session.Ask("{\"dylx\":\"3\",\"app\":\"1\",\"inXml\":\"<a/>\",\"type\":\"A4\"}"));
                // Closing the pipe must make the helper exit.
                Assert.True(session.CloseAndWaitExit());
            }
        }

        [Fact]
        public void Watchdog_PostsTheRegisterAfterTheProcessExits_ThenTheTokenPost()
        {
            // A copy of sleep running for 60 seconds; the watchdog watches it by process name.
            var watched = Process.Start(NativeCopy("wd", "/bin/sleep"), "60");
            // A random port from 20000 to 39999 lowers the chance of clashing with another run.
            var port = 20000 + new Random().Next(20000);
            var requests = new List<Tuple<string, string, string>>();
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
                listener.Start();
                var serving = new Thread(() =>
                {
                    // Serves exactly two requests and then ends. Each one records its path, its
                    // token header and its body, and is answered with a JSON success body and
                    // closed without keep-alive.
                    while (requests.Count < 2)
                    {
                        var context = listener.GetContext();
                        using (var body = new StreamReader(context.Request.InputStream))
                        {
                            lock (requests)
                            {
                                requests.Add(Tuple.Create(context.Request.Url.AbsolutePath, context.Request.Headers["token"], body.ReadToEnd()));
                            }
                        }
                        var answer = System.Text.Encoding.UTF8.GetBytes("{\"Code\":\"0\",\"Success\":true}");
                        context.Response.KeepAlive = false;
                        context.Response.OutputStream.Write(answer, 0, answer.Length);
                        context.Response.Close();
                    }
                }) { IsBackground = true };
                serving.Start();

                var url = "http://127.0.0.1:" + port;
                // Arguments: the watched process name, the register URL, seven register values,
                // the heart URL and the token TK9.
                var watchdog = Client.Start("GALDALIA.CheckMainProgress.Plugin.exe", watched.ProcessName, url + "/register", "91320000TAX", "D001", "2", "00-11-22", "upgrade", "3.1.0", "UKEY", url + "/heart", "TK9");
                // While the watched process lives, nothing may be posted during these three
                // seconds.
                Thread.Sleep(3000);
                Assert.Empty(requests);
                watched.Kill();
                watched.WaitForExit();

                // The failure message reports how many of the two posts arrived before the
                // timeout.
                Assert.True(watchdog.WaitForExit(30000), requests.Count + " of 2 posts arrived");
                Assert.True(serving.Join(5000));
                Assert.Equal("/register", requests[0].Item1);
                // The register request body is an envelope whose postData is itself a JSON string,
                // so it is deserialized twice; action and data.taxNo come from the arguments.
                var envelope = new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(requests[0].Item3);
                var register = new JavaScriptSerializer().Deserialize<Dictionary<string, object>>((string)envelope["postData"]);
                Assert.Equal("upgrade", register["action"]);
                Assert.Equal("91320000TAX", ((Dictionary<string, object>)register["data"])["taxNo"]);
                // The second post goes to the heart URL with the token in its token header.
                Assert.Equal(Tuple.Create("/heart", "TK9"), Tuple.Create(requests[1].Item1, requests[1].Item2));
            }
        }

        private static string Business(string id)
        {
            return "<?xml version=\"1.0\" encoding=\"gbk\"?><business id=\"" + id + "\" comment=\"发票开具\"><body><fpxx>1</fpxx></body></business>";
        }

        /// <summary>
        /// UkeyChannel.log lines start with the channel's process id and a tab, so filtering by pid
        /// keeps only this session's calls; the second field is the business id handled.
        /// </summary>
        private static string[] UkeyCalls(int pid)
        {
            return File.ReadAllLines(Path.Combine(Client.Dir, "UkeyChannel.log")).Where(l => l.StartsWith(pid + "\t")).ToArray();
        }

        [Fact]
        public void UDiskChannel_ImportsTheRegistrationCodeOnce_AndExitsWhenThePipeCloses()
        {
            using (var session = new PipeSession("GALDALIA.UDiskChannelAppDomain.Plugin.exe"))
            {
                // Sent before any business request; the code is imported when the first business
                // arrives.
                session.Send("<regcode>R1</regcode>");
                Assert.Contains("<returncode>0</returncode>", session.Ask(Business("13002")));
                var reply = session.Ask(Business("13003"));
                Assert.Contains("<business id=\"13003\">", reply);
                Assert.Contains("<zcm>R1</zcm>", reply);
                // 11001 is the import, logged before 13002; only one 11001 appears, so the code is
                // imported once, and the 13003 reply carries it as zcm.
                Assert.Equal(new[] { "11001", "13002", "13003" }, UkeyCalls(session.Process.Id).Select(l => l.Split('\t')[1]));
                Assert.True(session.CloseAndWaitExit());
            }
        }

        [Fact]
        public void UDiskChannel_RetriesAFailedImport_AndPassesTheDeviceError()
        {
            using (var session = new PipeSession("GALDALIA.UDiskChannelAppDomain.Plugin.exe"))
            {
                // A blank code makes the import fail.
                session.Send("<regcode> </regcode>");
                Assert.Contains("<returnmsg>注册码未导入</returnmsg>", session.Ask(Business("13002")));
                Assert.Contains("<returnmsg>业务编号缺失</returnmsg>", session.Ask("<business><body/></business>"));
                // The log order 11001, 13002, 11001, - shows that the failed import is tried again
                // on the next request, and that a business without an id is passed on and logged
                // as -.
                Assert.Equal(new[] { "11001", "13002", "11001", "-" }, UkeyCalls(session.Process.Id).Select(l => l.Split('\t')[1]));
            }
        }
    }
}
