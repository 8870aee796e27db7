using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Windows.Forms;

namespace Program.Tests
{
    /// <summary>
    /// The install folder out/client and the programs in it, started as a user starts them.
    /// </summary>
    public static class Client
    {
        public static readonly string Root = FindRoot();
        public static readonly string Dir = Path.Combine(Root, "out", "client");

        private static string FindRoot()
        {
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "Program.sln")))
            {
                dir = dir.Parent;
            }
            return dir.FullName;
        }

        /// <summary>Starts an exe of out/client under Mono, in its folder.</summary>
        public static Process Start(string exe, params string[] args)
        {
            var info = new ProcessStartInfo("mono", "\"" + exe + "\" " + string.Join(" ", Array.ConvertAll(args, a => "\"" + a + "\"")))
            {
                WorkingDirectory = Dir,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            return Process.Start(info);
        }

        public static string TempDir()
        {
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "test-" + Guid.NewGuid().ToString("N"))).FullName;
        }

        /// <summary>Starts the gateway stand-in on a free port of 127.0.0.1; url is its address.</summary>
        public static Process StartGateway(out string url)
        {
            var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            listener.Start();
            url = "http://127.0.0.1:" + ((System.Net.IPEndPoint)listener.LocalEndpoint).Port + "/";
            listener.Stop();
            var gateway = Start(Path.Combine(Root, "out", "gateway", "Gateway.exe"), url);
            gateway.StandardOutput.ReadLine();
            return gateway;
        }

        /// <summary>Runs the body on the UI thread once the form is shown, then closes it.</summary>
        public static void OnShown(Form form, Action body)
        {
            ExceptionDispatchInfo error = null;
            form.Shown += (s, e) =>
            {
                try
                {
                    body();
                }
                catch (Exception ex)
                {
                    error = ExceptionDispatchInfo.Capture(ex);
                }
                form.Close();
            };
            Application.Run(form);
            error?.Throw();
        }

        /// <summary>The shipped settings files (Config/...) copied into workDir, with the gateway's address moved to gatewayUrl.</summary>
        public static void ShippedConfig(string workDir, string gatewayUrl, params string[] files)
        {
            foreach (var file in files)
            {
                var target = Path.Combine(workDir, "Config", file);
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.WriteAllText(target, File.ReadAllText(Path.Combine(Root, "GALDALIA.Main.Startup", "client", "Config", file)).Replace("http://127.0.0.1:18080/", gatewayUrl));
            }
        }

        public static string Base64(string text)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
        }

        public static string FromBase64(string text)
        {
            return Encoding.UTF8.GetString(Convert.FromBase64String(text));
        }
    }

    /// <summary>
    /// A client of a helper's pipe, which is named after the helper's process id.
    /// </summary>
    public sealed class PipeSession : IDisposable
    {
        public readonly Process Process;
        private readonly NamedPipeClientStream pipe;
        private readonly StreamReader reader;
        private readonly StreamWriter writer;

        public PipeSession(string exe)
        {
            Process = Client.Start(exe);
            pipe = new NamedPipeClientStream(".", Process.Id.ToString(), PipeDirection.InOut);
            pipe.Connect(20000);
            reader = new StreamReader(pipe);
            writer = new StreamWriter(pipe);
        }

        public void Send(string line)
        {
            writer.WriteLine(line);
            writer.Flush();
        }

        /// <summary>Sends one request as a Base64 line and answers the decoded reply, or null at the end of the pipe.</summary>
        public string Ask(string request)
        {
            Send(Client.Base64(request));
            var reply = reader.ReadLine();
            return reply == null ? null : Client.FromBase64(reply);
        }

        /// <summary>Closes the pipe and answers whether the helper then exited.</summary>
        public bool CloseAndWaitExit()
        {
            pipe.Dispose();
            return Process.WaitForExit(10000);
        }

        public void Dispose()
        {
            pipe.Dispose();
            if (!Process.WaitForExit(3000))
            {
                Process.Kill();
            }
        }
    }
}
