/*
 * Appends timestamped text to daily files in a Log folder beside the application, but only while a
 * flag.txt file exists in the base directory; otherwise every call returns at once. All three
 * methods share one static lock, so writes from different threads in the process do not
 * interleave. Error entries go to a daily Err file. General entries go to a daily file whose name
 * ends with a suffix the caller chooses.
 */
using System;
using System.IO;

namespace WelneFen.Module
{
    public class Logger
    {
        /// <summary>
        /// Every method uses this lock, so only one thread at a time creates the folder or appends
        /// to a file.
        /// </summary>
        private static readonly object logLock = new object();

        public static void WriteErrLog(string msg)
        {
            // The check runs on each call, so creating or deleting flag.txt turns logging on or
            // off without a restart.
            if (!File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "flag.txt"))) return;

            lock (logLock)
            {
                String path = AppDomain.CurrentDomain.BaseDirectory + "Log";

                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }

                // Names the file by day, as yyyy-MM-ddErr.txt, so each day starts a new file and
                // later calls that day append to it.
                String newfilepath = AppDomain.CurrentDomain.BaseDirectory + "Log\\" + DateTime.Now.ToString("yyyy-MM-dd") + "Err.txt";
                try
                {
                    using (StreamWriter w = File.AppendText(newfilepath))
                    {
                        w.WriteLine("异常时间：" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                        w.WriteLine("异常消息：" + msg);
                        w.WriteLine();

                        w.Flush();
                        w.Close();
                        w.Dispose();
                    }
                }
                catch (IOException ex)
                {
                    // If the first append throws an IOException, a second append to the same file
                    // records that I/O message instead. If the second append also fails, the
                    // exception leaves the method, and other exception types are never caught. The
                    // "yyy" pattern gives the same four-digit year as "yyyy".
                    using (StreamWriter w = File.AppendText(newfilepath))
                    {
                        w.WriteLine("异常时间：" + DateTime.Now.ToString("yyy-MM-dd HH:mm:ss"));
                        w.WriteLine("异常：" + ex.Message);
                        w.WriteLine();

                        w.Flush();
                        w.Close();
                        w.Dispose();
                    }
                }
            }
        }

        public static void WriteErrLog(string msg, Exception ex)
        {
            if (!File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "flag.txt"))) return;

            lock (logLock)
            {
                String path = AppDomain.CurrentDomain.BaseDirectory + "Log";

                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }

                String newfilepath = AppDomain.CurrentDomain.BaseDirectory + "Log\\" + DateTime.Now.ToString("yyyy-MM-dd") + "Err.txt";
                try
                {
                    using (StreamWriter w = File.AppendText(newfilepath))
                    {
                        // The exception's full text, including its stack trace, is joined to msg
                        // with no separator.
                        msg += ex.ToString();
                        w.WriteLine("异常时间：" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                        w.WriteLine("异常消息：" + msg);
                        w.WriteLine();

                        w.Flush();
                        w.Close();
                        w.Dispose();
                    }
                }
                catch (IOException e)
                {
                    using (StreamWriter w = File.AppendText(newfilepath))
                    {
                        w.WriteLine("异常时间：" + DateTime.Now.ToString("yyy-MM-dd HH:mm:ss"));
                        w.WriteLine("异常：" + e.Message);
                        w.WriteLine();

                        w.Flush();
                        w.Close();
                        w.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// path is a file-name suffix, not a folder: WriteLog(m, "Print") writes to
        /// Log\yyyy-MM-ddPrint.txt, and the default gives yyyy-MM-ddLog.txt.
        /// </summary>
        public static void WriteLog(String msg, String path = "Log")
        {
            if (!File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "flag.txt"))) return;
            lock (logLock)
            {
                // Folder creation sits outside the try block, so a failure here propagates to the
                // caller.
                String path1 = AppDomain.CurrentDomain.BaseDirectory + "Log";
                if (!Directory.Exists(path1))
                {
                    Directory.CreateDirectory(path1);
                }

                String newfilepath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log", DateTime.Now.ToString("yyyy-MM-dd") + path + ".txt");

                try
                {
                    using (StreamWriter w = File.AppendText(newfilepath))
                    {
                        w.WriteLine("时间：" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                        w.WriteLine(msg);
                        w.WriteLine();
                        w.Flush();
                        w.Close();
                        w.Dispose();
                    }
                }
                catch (IOException e)
                {
                    using (StreamWriter w = File.AppendText(newfilepath))
                    {
                        w.WriteLine("时间：" + DateTime.Now.ToString("yyy-MM-dd HH:mm:ss"));
                        w.WriteLine("异常：" + e.Message);
                        w.WriteLine();
                        w.Flush();
                        w.Close();
                        w.Dispose();
                    }
                }
            }
        }

    }
}
