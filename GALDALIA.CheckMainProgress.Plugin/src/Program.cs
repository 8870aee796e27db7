/*
 * Waits until a named process has exited, then posts device registration data to a server and,
 * when a token is given, sends a second post carrying that token. Main reads every value from
 * positional arguments and sends them through HttpRequest.PostData. The kill helpers stop
 * processes by image name, first through taskkill and then through Process.Kill. Any exception in
 * Main is swallowed, so the program exits quietly on failure.
 */
using System;
using System.Diagnostics;
using System.Linq;
using GALDALIA.CheckMainProgress.Plugin.Model;
using GALDALIA.CheckMainProgress.Plugin.Utils;
using System.Web.Script.Serialization;

namespace GALDALIA.CheckMainProgress.Plugin
{
    class Program
    {
        static void Main(string[] args)
        {
            HttpRequest request = new HttpRequest();
            JavaScriptSerializer javaScriptSerializer = new JavaScriptSerializer();
            try
            {
                // Argument layout: [0] process name to wait for, [1] register URL, [2]–[5] taxNo,
                // deviceNo, connectType, mac, [6] action, [7] version, [8] deviceType, [9] second
                // URL, [10] token.
                if (args.Count() > 0)
                {
                    // Polls once per second until no running process matches args[0]. An empty
                    // args[0] skips the wait.
                    while (FindProcessEqualName(args[0]))
                    {
                        System.Threading.Thread.Sleep(1000);
                    }

                    DeviceData data = new DeviceData();
                    data.taxNo = args[2];
                    data.deviceNo = args[3];
                    data.connectType = args[4];
                    data.mac = args[5];

                    RegisterModel registerModel = new RegisterModel();

                    registerModel.deviceType = args[8];
                    registerModel.action = args[6];
                    registerModel.version = args[7];
                    registerModel.data = data;
                    string registerStr = javaScriptSerializer.Serialize(registerModel);

                    HttpPostParams httpPostParams = new HttpPostParams();
                    httpPostParams.IsEncryption = true;
                    httpPostParams.IsCompress = false;
                    httpPostParams.URL = args[1];
                    httpPostParams.PostData = registerStr;
                    httpPostParams.Timeout = 30000;
                    // The second post is sent whether or not this one succeeded. With exactly ten
                    // arguments, this post goes out and then reading args[10] throws, which the
                    // catch swallows.
                    request.PostData(httpPostParams);
                    var token = args[10];
                    if (!string.IsNullOrEmpty(token))
                    {
                        // The second post reuses the same parameters with an empty payload and
                        // adds the token as a request header.
                        httpPostParams.PostData = string.Empty;
                        httpPostParams.URL = args[9];
                        request.PostData(httpPostParams, token);
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        private static bool FindProcessEqualName(string name)
        {
            try
            {
                if (name.Length == 0)
                {
                    return false;
                }
                Process[] ps = Process.GetProcesses();
                foreach (Process p in ps)
                {
                    // ProcessName has no ".exe", so args[0] must be given without it. The
                    // comparison ignores case. A process that exits while it is read is skipped.
                    try
                    {
                        if (p.ProcessName.ToUpper().Equals(name.ToUpper()))
                        {
                            return true;
                        }
                    }
                    catch
                    {
                    }
                }
            }
            catch
            {
                // If the process list cannot be read, the named process is treated as not running,
                // so the wait loop ends.
                return false;
            }
            return false;
        }

        private static void KillProcByNameAll(string applicationName)
        {
            try
            {
                // /F forces termination and /T includes child processes. Quotes are stripped from
                // the name so it stays a single quoted argument.
                string execmd = "/F /im \"" + applicationName.Replace("\"", string.Empty) + "\" /T ";
                Process p = new Process
                {
                    StartInfo =
                    {
                        FileName = "taskkill.exe",
                        Arguments = execmd,
                        UseShellExecute = false,
                        RedirectStandardInput = true,
                        RedirectStandardOutput = true,
                        RedirectStandardError = true,
                        CreateNoWindow = true
                    }
                };
                p.Start();
                // Reading all output blocks until taskkill has finished writing, so the follow-up
                // kill sees its result.
                p.StandardOutput.ReadToEnd();
                // Leftover processes are then killed by upper-case name without extension, e.g.
                // "app.exe" becomes "APP".
                FindAndKillProcessByUpperNameAll(applicationName.ToUpper().Replace(".EXE", string.Empty));
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// name must already be upper case and without ".exe", because only the process name is
        /// upper-cased before comparing. Every match is killed, and the result is true if at least
        /// one Kill call did not throw.
        /// </summary>
        public static bool FindAndKillProcessByUpperNameAll(string name)
        {
            bool result = false;
            if (string.IsNullOrEmpty(name))
                return false;
            //获取计算机进程
            Process[] ps = Process.GetProcesses();
            foreach (Process p in ps)
            {
                try
                {
                    if (p.ProcessName.ToUpper().Equals(name))
                    {
                        p.Kill();
                        result = true;
                    }
                }
                catch (Exception ex)
                {
                }
            }

            return result;
        }
    }
}
