/*
 * Restarts another running program: the first argument is a process id, whose executable path is
 * read before the process is killed and awaited, then that executable is launched again. Any
 * failure up to the launch ends silently, while a failed launch is reported.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace GALDALIA.Restart.Program
{
    class Program
    {
        static void Main(string[] args)
        {
            try
            {
                if (args == null)
                {
                    return;
                }


                int pid = 0;

                if (!int.TryParse(args[0], out pid))
                {
                    return;
                }


                var process = Process.GetProcessById(pid);

                if (process == null)
                {
                    return;
                }

                // The path is read here, while the process is still running and before Kill.
                var path = process.MainModule.FileName;

                process.Kill();
                // Kill only requests the end; the new instance starts once the old one has exited.
                process.WaitForExit();

                Run(path);
            }
            catch (Exception)
            {

            }
        }

        static void Run(string filePath)
        {
            try
            {
                var file = new FileInfo(filePath);

                var startInfo = new ProcessStartInfo();


                startInfo.FileName = filePath;
                // The new instance runs from its executable's own folder rather than from this
                // program's current directory.
                startInfo.WorkingDirectory = file.DirectoryName;

                var process = new Process();
                process.StartInfo = startInfo;

                process.Start();
            }
            catch (Exception ex)
            {
                // Unlike the silent catch in Main, launch errors go to standard error and give a
                // nonzero exit code.
                Console.Error.WriteLine(ex);
                Environment.ExitCode = 1;
            }
        }
    }
}
