/*
 * Finds, kills and starts processes by name or ID. Name matching compares upper-cased ProcessName
 * values, which never include an extension. Errors for a single process, such as access denial or
 * early exit, are swallowed so the scan continues.
 */
using System;
using System.Diagnostics;

namespace GALDALIA.Basic.Util.Utils
{
    /// <summary>
    /// 进程查找、结束与启动
    /// </summary>
    public class ProcessUtil
    {
        /// <summary>
        /// 按进程ID结束进程
        /// </summary>
        public static void KillProcById(string id)
        {
            try
            {
                // An ID that is not numeric, or that has no running process, throws and is
                // ignored.
                Process.GetProcessById(int.Parse(id)).Kill();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 按程序文件名（可带.exe）结束所有同名进程
        /// </summary>
        public static void KillProcByName(string exeName)
        {
            // Removes every ".EXE" occurrence after upper-casing, so "notepad.exe" becomes
            // "NOTEPAD".
            FindAndKillProcessByUpperNameAll(exeName.ToUpper().Replace(".EXE", string.Empty));
        }

        /// <summary>
        /// 结束进程名（大写、无扩展名）相同的所有进程，有一个结束即返回true
        /// </summary>
        public static bool FindAndKillProcessByUpperNameAll(string name)
        {
            bool result = false;
            if (string.IsNullOrEmpty(name))
            {
                return false;
            }
            foreach (Process p in Process.GetProcesses())
            {
                try
                {
                    // Only an exact match on the whole name counts here, unlike the substring
                    // search below.
                    if (p.ProcessName.ToUpper().Equals(name))
                    {
                        p.Kill();
                        result = true;
                    }
                }
                catch (Exception)
                {
                }
            }
            return result;
        }

        /// <summary>
        /// 查找进程名（大写）包含name的进程，kill为true时结束它们；找到即返回true
        /// </summary>
        public static bool FindAndKillProcessByContailsUpperName(string name, bool kill)
        {
            bool found = false;
            foreach (Process p in Process.GetProcesses())
            {
                try
                {
                    // This is a substring match, so "BROWSER" also hits a process named
                    // XBROWSERHOST. A null name throws inside the try for every process, so the
                    // method returns false.
                    if (p.ProcessName.ToUpper().Contains(name.ToUpper()))
                    {
                        found = true;
                        if (kill)
                        {
                            p.Kill();
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
            return found;
        }

        /// <summary>
        /// 在程序所在目录启动程序
        /// </summary>
        public static void StartAppExe(string exePath)
        {
            var startInfo = new ProcessStartInfo(exePath);
            // The working directory becomes the executable's folder, so relative paths inside the
            // program resolve there.
            startInfo.WorkingDirectory = System.IO.Path.GetDirectoryName(exePath);
            Process.Start(startInfo);
        }
    }
}
