/*
 * Appends log lines for every level to a per-day UTF-8 text file in a Log folder under the
 * application's base directory. All level methods funnel into Write, which formats a millisecond
 * timestamp, the bracketed level and the message.
 */
using System;
using System.IO;
using System.Text;
using GALDALIA.Plugin.Core;

namespace GALDALIA.Logger.Plugin
{
    /// <summary>
    /// 系统日志：按日期写入程序目录Log下的sys{yyyyMMdd}.txt
    /// </summary>
    [PluginExport(Name = "SysLog", Sort = 0)]
    public class SysLog : IPlugin, ILogging
    {
        /// <summary>
        /// Static, so every SysLog instance serializes its appends to the shared file.
        /// </summary>
        private static readonly object locker = new object();

        public IPluginHost Host { get; set; }

        public void Trace(string msg)
        {
            Write("TRACE", msg);
        }

        public void Debug(string msg)
        {
            Write("DEBUG", msg);
        }

        public void Info(string msg)
        {
            Write("INFO", msg);
        }

        public void Warn(string msg)
        {
            Write("WARN", msg);
        }

        public void Error(string msg)
        {
            Write("ERROR", msg);
        }

        public void Error(string msg, Exception ex)
        {
            // The exception text is concatenated directly after msg, with no separator.
            Write("ERROR", msg + ex);
        }

        private void Write(string level, string msg)
        {
            try
            {
                string logPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log");
                // The file name uses the local date at the time of the call, so writes after
                // midnight go to the next day's file.
                string logFile = Path.Combine(logPath, "sys" + DateTime.Now.ToString("yyyyMMdd") + ".txt");
                lock (locker)
                {
                    Directory.CreateDirectory(logPath);
                    File.AppendAllText(logFile, string.Format("{0} [{1}] {2}{3}", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss fff"), level, msg, Environment.NewLine), Encoding.UTF8);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
