using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

namespace Program.Tests
{
    /// <summary>
    /// A copy of the install folder (client/ with Launcher.ini beside it) and a home folder of its own.
    /// </summary>
    public sealed class ClientCopy : IDisposable
    {
        public readonly string Root = Path.Combine(Path.GetTempPath(), "client-" + Guid.NewGuid().ToString("N"));
        public readonly string Dir;
        public readonly string Home;

        public ClientCopy()
        {
            Dir = Path.Combine(Root, "client");
            Home = Path.Combine(Root, "home");
            Directory.CreateDirectory(Home);
            foreach (var file in Directory.GetFiles(Client.Dir, "*", SearchOption.AllDirectories))
            {
                var relative = file.Substring(Client.Dir.Length + 1);
                if (!relative.StartsWith("Log") && !relative.EndsWith(".log"))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(Dir, relative)));
                    File.Copy(file, Path.Combine(Dir, relative));
                }
            }
            File.Copy(Path.Combine(Client.Dir, "..", "Launcher.ini"), Path.Combine(Root, "Launcher.ini"));
        }

        /// <summary>A file of the copy, relative to client/ ("../Launcher.ini" for the launcher's).</summary>
        public string PathOf(string relative)
        {
            return Path.GetFullPath(Path.Combine(Dir, relative));
        }

        public string Read(string relative)
        {
            return File.ReadAllText(PathOf(relative));
        }

        public void Write(string relative, string text)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(PathOf(relative)));
            File.WriteAllText(PathOf(relative), text);
        }

        /// <summary>An executable script that writes a line into mark, beside it.</summary>
        public void WriteScript(string relative, string mark)
        {
            Write(relative, "#!/bin/sh\necho " + mark + " >> \"$(dirname \"$0\")/" + mark + "\"\n");
            Process.Start("chmod", "+x \"" + PathOf(relative) + "\"").WaitForExit();
        }

        /// <summary>
        /// The copy is removed when the tests end: a plug-in loaded from it stays loaded in this process, and Mono finds its
        /// native stand-ins relative to where it was loaded.
        /// </summary>
        public void Dispose()
        {
            AppDomain.CurrentDomain.ProcessExit += (sender, e) =>
            {
                try
                {
                    Directory.Delete(Root, true);
                }
                catch (IOException)
                {
                }
            };
        }
    }

    /// <summary>
    /// The client started from a copy as the README starts it; the default engine's stand-in plays the page on its console.
    /// </summary>
    public sealed class ClientProcess : IDisposable
    {
        public readonly Process Process;
        private readonly List<string> output = new List<string>();

        public ClientProcess(ClientCopy copy, params string[] args)
        {
            var info = new ProcessStartInfo("mono", "GALDALIA.Main.Startup.exe " + string.Join(" ", args))
            {
                WorkingDirectory = copy.Dir,
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            info.EnvironmentVariables["HOME"] = copy.Home;
            info.EnvironmentVariables.Remove("XDG_CONFIG_HOME");
            Process = Process.Start(info);
            Process.OutputDataReceived += (sender, e) =>
            {
                lock (output)
                {
                    output.Add(e.Data);
                }
            };
            Process.BeginOutputReadLine();
        }

        /// <summary>The first console line that contains text, waiting up to the time-out; null if none came.</summary>
        public string WaitFor(string text, int timeoutMs = 30000)
        {
            var watch = Stopwatch.StartNew();
            while (watch.ElapsedMilliseconds < timeoutMs)
            {
                lock (output)
                {
                    var line = output.FirstOrDefault(l => l != null && l.Contains(text));
                    if (line != null)
                    {
                        return line;
                    }
                }
                Thread.Sleep(100);
            }
            return null;
        }

        /// <summary>Whether count console lines contain text within the time-out.</summary>
        public bool WaitCount(string text, int count, int timeoutMs = 30000)
        {
            var watch = Stopwatch.StartNew();
            do
            {
                lock (output)
                {
                    if (output.Count(l => l != null && l.Contains(text)) >= count)
                    {
                        return true;
                    }
                }
                Thread.Sleep(100);
            }
            while (watch.ElapsedMilliseconds < timeoutMs);
            return false;
        }

        /// <summary>The main window's state as the stand-in prints it on "?", e.g. "visible=True state=Normal taskbar=True size=1180x700".</summary>
        public string Window()
        {
            int before;
            lock (output)
            {
                before = output.Count(l => l != null && l.StartsWith("[page] window "));
            }
            Page("?");
            WaitCount("[page] window ", before + 1, 10000);
            lock (output)
            {
                return output.Last(l => l != null && l.StartsWith("[page] window ")).Substring("[page] window ".Length);
            }
        }

        /// <summary>A call made as the page makes it, e.g. "CefObject.CSharpInvoke ElectronInvoice_GetUserInfo {}".</summary>
        public void Page(string call)
        {
            Process.StandardInput.WriteLine(call);
            Process.StandardInput.Flush();
        }

        public void Dispose()
        {
            if (!Process.HasExited)
            {
                Process.Kill();
                Process.WaitForExit(5000);
            }
        }
    }
}
