/*
 * Starts the restart program from the application's base directory and passes this process's ID as
 * its only argument.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace GALDALIA.Basic.Util.Helper
{
    /// <summary>
    /// 应用程序重启：由重启程序结束本进程并重新启动
    /// </summary>
    public static class ApplicationHelper
    {
        public static bool ReStartApp(out string errMsg)
        {
            errMsg = string.Empty;
            try
            {
                var restart = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "GALDALIA.Restart.Program.exe");
                var startInfo = new ProcessStartInfo(restart, Process.GetCurrentProcess().Id.ToString());
                startInfo.UseShellExecute = false;
                startInfo.WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory;
                // Returns true as soon as the launch succeeds, without waiting for the program; a
                // missing program or a start failure returns false with the exception message.
                Process.Start(startInfo);
                return true;
            }
            catch (Exception ex)
            {
                errMsg = ex.Message;
                return false;
            }
        }
    }
}
