/*
 * Starts a WinForms host application and keeps it to a single running instance. It sets up crash
 * handling, then reads config.ini and ../Launcher.ini into GlobalService.HostService.AppInfo. It
 * starts and refreshes the updater and launcher executables, then claims a named mutex built from
 * the product name. When another instance already holds that mutex, the startup source decides the
 * outcome: kill the older processes, exit quietly, or signal the older instance through a
 * shared-memory block and exit. The surviving instance polls that same shared-memory name, so
 * later launches can bring its master form forward, and then passes the master CefForm to
 * CefInitializer.LoadCef.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.IO;
using GALDALIA.Basic.Util;
using System.Windows.Forms;
using GALDALIA.Plugin.Entity;
using GALDALIA.Plugin.Entity.RunningEnvironmentModel;
using GALDALIA.Plugin.Core;
using System.Security.Cryptography;
using System.Text;
using GALDALIA.Cef.Core.Interface;
using GALDALIA.NanUI.Core;
using Newtonsoft.Json;
using System.Runtime.InteropServices;
using GALDALIA.Basic.Util.Utils;
using Newtonsoft.Json.Linq;

namespace GALDALIA.Main.Startup
{
    /// <summary>
    /// Holds the whole startup sequence plus the helpers for single-instance signalling, updater
    /// upkeep and file logging, all as static members around the shared mutex field.
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// Named single-instance mutex created in Main with initial ownership. It is static so both
        /// crash handlers can close it, and Main closes it once LoadCef returns.
        /// </summary>
        public static Mutex mutex;

        /// <summary>
        /// Win32 SetErrorMode; the previous mode it returns is ignored by Main.
        /// </summary>
        [DllImport("kernel32.dll")]
        static extern ErrorModes SetErrorMode(ErrorModes uMode);

        /// <summary>
        /// Entry point. The order matters: ProductName must be loaded from config.ini before the
        /// mutex name and the shared-memory name are built from it, and the plugin's InitProgramArg
        /// runs before the startup source is examined.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            // 设置错误模式 
            SetErrorMode(ErrorModes.SEM_NOGPFAULTERRORBOX | ErrorModes.SEM_NOOPENFILEERRORBOX);

            // 致命线程异常 
            Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
            // With CatchException mode set, an exception on the UI thread goes to
            // Application_ThreadException instead of ending the process.
            Application.ThreadException += new System.Threading.ThreadExceptionEventHandler(Application_ThreadException);
            // 致命类库异常 
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // Pins the working directory to the exe folder. The "." and ".." paths used by the ini
            // readers, SaveAppdataPath and JudgeBXW depend on it, so a shortcut with another
            // working directory would otherwise read the wrong files.
            System.Environment.CurrentDirectory = Application.StartupPath;

            try
            {
                LogTime("开始启动应用程序");
                // Must run before the mutex name is built, since a name value from config.ini
                // replaces AppInfo.ProductName.
                InitializationConfigIni();
                InitializationLauncherIni();

                // Starts the updater if present and queues background tasks; the file copies
                // happen later on worker threads.
                UpdateFile();
                var host = GlobalService.HostService;
                // Reads the Init member through dynamic binding. If the host has no such member,
                // the runtime binder throws and the outer catch logs it and rethrows.
                IInitializerPlugin iniplugin = ((dynamic)host).Init;
                LogTime("初始化ini插件");
                LogTime("初始化ini插件完毕");
                if (iniplugin != null)
                {
                    // Runs before the mutex check, so whatever it derives from the arguments is
                    // already in place when SoftwareStartupSource is read below.
                    iniplugin.InitProgramArg(args);
                    LogTime("ini插件args执行完毕");
                }
                var createdNew = false;
                // Appends the product name to a fixed GUID, so builds configured with different
                // product names do not block each other: for ProductName "A" the name is the GUID
                // text followed by "A".
                var mutexName = new Guid("3abf0a01-20ee-4de2-8a3d-ec68805d706a") + host.AppInfo.ProductName; // 唯一标识符
                // With initiallyOwned true, this process owns the mutex only when createdNew comes
                // back true.
                mutex = new System.Threading.Mutex(true, mutexName, out createdNew);
                LogTime("初始化config等系统ini完毕" + "mutexName:" + mutexName + ";createdNew:" + createdNew);
                if (!createdNew)
                {
                    // For Menu or Launcher starts the newest launch wins: earlier copies of the
                    // same exe are killed and this process carries on with startup.
                    if (host.SoftwareStartupSource == Plugin.Entity.CommonEnums.StartupSource.Menu || host.SoftwareStartupSource == Plugin.Entity.CommonEnums.StartupSource.Launcher)
                    {
                        try
                        {
                            Process current = Process.GetCurrentProcess();
                            // Matches on both process name and full executable path, so copies of
                            // the same exe installed in another folder are left running. Reading
                            // MainModule can throw for inaccessible processes, which the catch
                            // below logs.
                            List<Process> processes = Process.GetProcesses().Where(p => p.Id != current.Id && p.ProcessName == current.ProcessName && current.MainModule.FileName == p.MainModule.FileName).ToList();
                            if (processes != null) // 如果有上一个实例，则结束那个进程
                            {
                                foreach (var process in processes)
                                {
                                    try
                                    {
                                        // Two kill attempts per process, taskkill through
                                        // ProcessUtil and then Process.Kill; a failure on one
                                        // process does not stop the loop.
                                        ProcessUtil.KillProcById(process.Id.ToString());
                                        process.Kill(); //结束进程
                                    }
                                    catch (Exception) { }
                                }
                                // Gives the killed processes a second to exit before this instance
                                // continues.
                                Thread.Sleep(1000);
                            }
                        }
                        catch (Exception ex)
                        {
                            LogTime("mutex kill:" + ex.ToString());
                        }
                    }
                    else if (host.SoftwareStartupSource == Plugin.Entity.CommonEnums.StartupSource.Tax_Click)
                    {
                        //税网点击当前不执行关闭操作
                        Process.GetCurrentProcess().Kill();
                        return;
                    }
                    else
                    {
                        // Any other startup source writes a show-form request into shared memory,
                        // where the older instance's AppMutilateRunCheck poller picks it up; this
                        // process then ends itself.
                        MutilateRunApp(args);
                        LogTime("多次启动应用程序，通知上次启动程序，关闭当前启动程序。");
                        Process.GetCurrentProcess().Kill();
                        return;
                    }
                }
                if (iniplugin != null)
                {
                    // Full plugin initialisation happens only in the process that continues past
                    // the instance check.
                    iniplugin.Init("");
                    LogTime("ini插件执行完毕");
                }
                // When multiple CEF versions are enabled, startup stops with a message box unless
                // the CEF resources report as initialised.
                if (host.CefCustomSettingInfo.UseMultiCefVersion && !host.InitResourcesInfo.CefIsInitialized)
                {
                    LogTime("未初始化ini Cef ");
                    MessageBox.Show("cef资源未初始化，请联系服务提供商。", "提示");
                    return;
                }

                var startupInfo = GlobalService.HostService.StartupInfo;

                // With no StartupInfo, Main finishes without showing any form.
                if (startupInfo != null)
                {
                    SaveAppdataPath(startupInfo.Master);
                    // The poller is started before LoadCef is called, so signals from later
                    // launches are read on a background task while the form runs.
                    AppMutilateRunCheck();
                    LogTime("获取主窗体并启动");
                    ICefForm cefForm = GlobalService.HostService.GetStartCefForm(startupInfo.Master);
                    CefInitializer cefInitializer = new CefInitializer(GlobalService.HostService);
                    LogTime("获取主窗体并启动初始化Cef资源");
                    cefInitializer.LoadCef(cefForm);
                    // Releases the instance mutex once LoadCef returns, freeing the name for the
                    // next launch.
                    if (mutex != null)
                    {
                        mutex.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                LogTime("启动程序异常：" + ex.ToString());
                throw ex;
            }
        }

        /// <summary>
        /// Writes the per-app data folder, ApplicationData\BWBC\&lt;appName&gt;, as plain text into
        /// AppConfigPath.bwconf one folder above the exe, overwriting it on each start. For appName
        /// "Main" the file holds the ApplicationData path followed by BWBC\Main. Any failure
        /// propagates to Main's catch and stops startup.
        /// </summary>
        private static void SaveAppdataPath(string appName)
        {
            try
            {
                var filepath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "BWBC", appName);
                File.WriteAllText("../AppConfigPath.bwconf", filepath);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Reads the name, ver and updateurl keys from the [Version] section of config.ini next to
        /// the exe. Each key overwrites its AppInfo property only when non-empty, so missing keys
        /// keep the host's defaults. Errors are logged rather than thrown, so startup goes on
        /// without these values.
        /// </summary>
        static void InitializationConfigIni()
        {
            try
            {
                string iniFile = Path.Combine(Path.GetFullPath("."), "config.ini");
                if (File.Exists(iniFile))
                {
                    string name = IniFileHelper.IniReadvalue(iniFile, "Version", "name", 100);
                    if (!string.IsNullOrEmpty(name))
                        GlobalService.HostService.AppInfo.ProductName = name;
                    var ver = IniFileHelper.IniReadvalue(iniFile, "Version", "ver", 100);
                    if (!string.IsNullOrEmpty(ver))
                        GlobalService.HostService.AppInfo.CurrentVersion = ver;
                    var updateurl = IniFileHelper.IniReadvalue(iniFile, "Version", "updateurl", 100);
                    if (!string.IsNullOrEmpty(updateurl))
                        GlobalService.HostService.AppInfo.UpdateUrl = updateurl;
                }
            }
            catch (Exception ex)
            {
                ILogging logger = GlobalService.HostService.Logger;
                logger?.Error("获取config配置信息出现异常：", ex);
            }
        }

        /// <summary>
        /// Loads the channel, channel code and running environment from Launcher.ini in the parent
        /// folder. Where values are migrated or derived, it writes them back so later starts read
        /// them directly. Errors are logged and startup continues.
        /// </summary>
        static void InitializationLauncherIni()
        {
            try
            {
                string iniFile = Path.Combine(Path.GetFullPath(".."), "Launcher.ini");
                if (File.Exists(iniFile))
                {
                    string channel = IniFileHelper.IniReadvalue(iniFile, "Version", "Channel", 100);
                    if (!string.IsNullOrEmpty(channel))
                    {
                        // Case-insensitive match: "eInvoiceBoxCloud" is also replaced by "yzmd",
                        // and the new value is saved back to Launcher.ini.
                        if (channel.ToUpper()== "EINVOICEBOXCLOUD")
                        {
                            channel = "yzmd";
                            IniFileHelper.WritePrivateProfileString("Version", "Channel", channel,iniFile);
                        }
                        GlobalService.HostService.AppInfo.Channel = channel;
                    }
                    else
                    {  //兼容上个版本
                        // When Channel is empty, falls back to the older ChannelName key and
                        // copies it into Channel, so the next start takes the first branch.
                        channel = IniFileHelper.IniReadvalue(iniFile, "Version", "ChannelName", 100);
                        if (!string.IsNullOrEmpty(channel))
                        {
                            IniFileHelper.WritePrivateProfileString("Version", "Channel", channel, iniFile);
                            GlobalService.HostService.AppInfo.Channel = channel;
                        }
                    }
                    // ChannelCode is read on its own, whatever happened with the channel keys.
                    var channelCode = IniFileHelper.IniReadvalue(iniFile, "Version", "ChannelCode", 100);
                    if (!string.IsNullOrEmpty(channelCode))
                        GlobalService.HostService.AppInfo.ChannelCode = channelCode;
                    // A missing or unreadable LocalDeploymentConfig.json throws from ReadAllText
                    // into the inner catch. The channel values already set are kept, and no
                    // running environment is set.
                    try
                    {
                        string configPath = System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "AddIns", "Third", "LocalDeploymentConfig.json");
                        string text = System.IO.File.ReadAllText(configPath);
                        LocalDeploymentConfig model = JsonConvert.DeserializeObject<LocalDeploymentConfig>(text);
                        // An explicit RunningEnvironment in Launcher.ini always wins. The
                        // deployment list is consulted only when that key is empty, and the
                        // channel checked may itself be empty if neither channel key was present.
                        string runningEnvironment = IniFileHelper.IniReadvalue(iniFile, "Version", "RunningEnvironment", 100);
                        if (!string.IsNullOrEmpty(runningEnvironment))
                        {
                            GlobalService.HostService.AppInfo.RunningEnvironment = runningEnvironment;
                        }
                        else
                        {
                            if (model != null)
                            {
                                if (model.LocalChannelList != null)
                                {
                                    if (model.LocalChannelList.Contains(channel))
                                    {
                                        // Marks a listed channel as LocalOaTest, then saves
                                        // AppInfo.RunningEnvironment as it reads after that
                                        // assignment, so the next start uses the explicit-key
                                        // branch.
                                        GlobalService.HostService.AppInfo.RunningEnvironmentType = Plugin.Entity.CommonEnums.RunningEnvironment.LocalOaTest;
                                        IniFileHelper.WritePrivateProfileString("Version", "RunningEnvironment", GlobalService.HostService.AppInfo.RunningEnvironment, iniFile);
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception x)
                    {
                        ILogging logger = GlobalService.HostService.Logger;
                        logger?.Error("获取本地部署配置信息出现异常：", x);
                    }
                }
            }
            catch (Exception x)
            {
                ILogging logger = GlobalService.HostService.Logger;
                logger?.Error("获取luncher配置信息出现异常：", x);
            }
        }
        #region 系统级别异常
        /// <summary>
        /// Handles UI-thread exceptions: it closes the mutex and logs, and the process keeps
        /// running because of the CatchException mode. Failures inside the handler are swallowed.
        /// </summary>
        static void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
        {
            try
            {
                if (mutex != null)
                {
                    mutex.Close();
                }
                ILogging logger = GlobalService.HostService.Logger;
                if (logger != null)
                {
                    logger.Error("Application系统级别错误:", e.Exception);
                }
            }
            catch { }
        }

        /// <summary>
        /// Runs for exceptions not caught on any thread, including the rethrow at the end of Main.
        /// It closes the mutex and logs the exception text, swallowing its own errors.
        /// </summary>
        static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            try
            {
                if (mutex != null)
                {
                    mutex.Close();
                }
                ILogging logger = GlobalService.HostService.Logger;
                if (logger != null)
                {
                    logger.Error("CurrentDomain系统级别错误:" + e.ExceptionObject.ToString());
                }
            }
            catch (Exception) { }
        }
        #endregion
        /// <summary>
        /// If BCUpgrade.exe is in the exe folder, starts it and adds a watchdog task. It also
        /// queues two tasks that, after five seconds, refresh launcher.exe and BCUpgrade.exe from
        /// AddIns\Third when their MD5 hashes differ.
        /// </summary>
        static void UpdateFile()
        {
            string UpdateFilePath = Path.Combine(Application.StartupPath, "BCUpgrade.exe");
            if (File.Exists(UpdateFilePath))
            {
                try
                {
                    try
                    {
                        Process p = new Process();
                        p.StartInfo.FileName = UpdateFilePath;
                        p.StartInfo.UseShellExecute = false;
                        p.StartInfo.Arguments = "";
                        p.Start();
                    }
                    catch (Exception) { }
                }
                finally
                {
                    // The finally block starts the watchdog even when starting the updater threw.
                    // The watchdog loops for the life of the process.
                    Task.Factory.StartNew(() =>
                    {
                        while (true)
                        {
                            // 60000 * 3 = 180000 ms, so the updater check runs every three
                            // minutes.
                            Thread.Sleep(60000 * 3);
                            CheckUpdateExe();
                        }
                    });
                }
            }
            // The launcher copy goes to the folder above the exe (see CopyLaucher), so it does not
            // replace anything in the running folder.
            Task.Factory.StartNew(() =>
            {
                System.Threading.Thread.Sleep(5000);
                string applicationName = "launcher.exe";
                string updatePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AddIns", "Third", "launcher.exe");
                if (File.Exists(updatePath))
                {
                    CopyLaucher(applicationName, updatePath);
                }
            });

            Task.Factory.StartNew(() =>
            {
                System.Threading.Thread.Sleep(5000);
                try
                {
                    string applicationName = "BCUpgrade.exe";
                    string updatePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AddIns", "Third", "BCUpgrade.exe");
                    if (!File.Exists(updatePath))
                    {
                        return;
                    }
                    string applicationPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, applicationName);
                    // A missing target hashes as "0", which matches neither a 32-character hex
                    // digest nor the empty string given for an empty file, so a missing target is
                    // always copied.
                    string oldUpdateMd5 = File.Exists(applicationPath) ? ComputeHash(applicationPath) : "0";
                    string updateMd5 = ComputeHash(updatePath);
                    if (oldUpdateMd5 == updateMd5)
                    {
                        return;
                    }
                    // The running updater holds its exe open, so it is killed under both its long
                    // name and its 8.3 short form. The five-second wait lets the file be released
                    // before File.Copy overwrites it.
                    ProcessUtil.KillProcByName("BCUpgrade.exe");
                    ProcessUtil.KillProcByName("BCUPGR~1.exe");
                    System.Threading.Thread.Sleep(5000);
                    File.Copy(updatePath, applicationPath, true);

                    // Restarts the freshly copied updater from the exe folder.
                    if (File.Exists(Application.StartupPath + "\\BCUpgrade.exe"))
                    {
                        Process p = new Process();
                        p.StartInfo.FileName = Application.StartupPath + "\\BCUpgrade.exe";
                        p.StartInfo.UseShellExecute = false;
                        p.StartInfo.Arguments = "";
                        p.Start();
                    }
                }
                catch 
                { }
            });
        }

        /// <summary>
        /// Copies the packaged launcher one folder above the exe folder: with base C:\App\Main\ the
        /// target is C:\App\launcher.exe. The copy happens only when the MD5 hashes differ, and any
        /// error, such as the launcher being in use, is swallowed.
        /// </summary>
        private static void CopyLaucher(string applicationName, string updatePath)
        {
            string applicationPath = Path.Combine(new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory).Parent.FullName, applicationName);
            try
            {
                string oldUpdateMd5 = File.Exists(applicationPath) ? ComputeHash(applicationPath) : "0";
                string updateMd5 = ComputeHash(updatePath);
                if (oldUpdateMd5 == updateMd5)
                {
                    return;
                }
                File.Copy(updatePath, applicationPath, true);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Returns the file's MD5 as lowercase hex, two characters per byte, 32 characters in all;
        /// a missing or empty file gives the empty string. It is used only to compare two files for
        /// change.
        /// </summary>
        static string ComputeHash(string filePath)
        {
            byte[] buffer = FileToBytes(filePath);
            if (buffer == null || buffer.Length < 1)
            {
                return string.Empty;
            }
            MD5 md5 = MD5.Create();
            byte[] btyHash = md5.ComputeHash(buffer);
            StringBuilder sb = new StringBuilder();
            foreach (byte item in btyHash)
            {
                sb.Append(item.ToString("x2"));
            }

            return (sb.ToString());
        }

        /// <summary>
        /// Loads the whole file into memory with one Read call. A missing file gives an empty
        /// array, which ComputeHash treats as no hash.
        /// </summary>
        static byte[] FileToBytes(string path)
        {
            if (!File.Exists(path))
            {
                return new byte[0];
            }
            FileInfo fi = new FileInfo(path);
            byte[] buff = new byte[fi.Length];
            FileStream fs = fi.OpenRead();
            fs.Read(buff, 0, Convert.ToInt32(fs.Length));
            fs.Close();
            return buff;
        }
        #region 重复启动处理
        /// <summary>
        /// If any other process shares this process name, writes the JSON {"MutilateRunApp":"true"}
        /// into the 1 MB shared block named ProductName + "MutilateRunAppInfo" and stops at the
        /// first match. The matching process only gates the write, since the block name depends on
        /// the product name alone. It returns true when Write returns 0, and false when no other
        /// process is found.
        /// </summary>
        static bool MutilateRunApp(string[] args = null)
        {
            bool blres = false;
            ShareMemoryUtil share_memory = null;
            try
            {
                Process current = Process.GetCurrentProcess();
                Process[] processlst = Process.GetProcessesByName(current.ProcessName);
                share_memory = new ShareMemoryUtil();
                foreach (Process process in processlst)
                {
                    if (process.Id != current.Id)
                    {
                        var shareName = new StringBuilder(GlobalService.HostService.AppInfo.ProductName).Append("MutilateRunAppInfo").ToString();
                        share_memory.Init(shareName, 1024 * 1024);
                        byte[] data = new byte[1024 * 1024];
                        Dictionary<string, string> param = new Dictionary<string, string>();
                        param.Add("MutilateRunApp", "true");
                        var codeString = JsonConvert.SerializeObject(param);
                        data = Encoding.UTF8.GetBytes(codeString);
                        int iret = share_memory.Write(data, 0, data.Length);
                        if (iret == 0)
                        {
                            blres = true;
                        }
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                try{
                    if (share_memory != null)
                        share_memory.Close();
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
            return blres;
        }
        #endregion
 
        #region 报销无忧通知数科发票挂号
        /// <summary>
        /// Compares args[1] with the taxNo key in config.ini. When they are equal this process
        /// kills itself; otherwise it kills the earlier instance found by BXWMutilateRunApp. args
        /// ["123","taxNo"] gives an empty url, args ["A","B","C"] gives "B", and fewer than two
        /// arguments throws on args[1].
        /// </summary>
        static void JudgeBXW(string[] args)
        {
            int BXWid = 0;
            BXWMutilateRunApp(ref BXWid);
            string taxCode = string.Empty;
            string url = args[1] == "taxNo" ? "" : args[1];
            if (args.Length >= 3)
            {
                taxCode = args[0];
                url = args[1];
            }
            string configPath = Path.Combine(Path.GetFullPath("."), "config.ini");
            bool islaunchernew = islauncherNew(url, configPath);
            LogTime(islaunchernew.ToString());
            if (!islaunchernew)
            {
                Process.GetCurrentProcess().Kill();
            }
            else
            {
                KillProcById(BXWid.ToString());
            }
        }

        /// <summary>
        /// Same shared-memory signal as MutilateRunApp, but it also returns the id of the other
        /// process through BXWid, which stays 0 when none is found.
        /// </summary>
        private static bool BXWMutilateRunApp(ref int BXWid)
        {
            bool blres = false;
            ShareMemoryUtil share_memory = null;
            try
            {
                Process current = Process.GetCurrentProcess();
                Process[] processlst = Process.GetProcessesByName(current.ProcessName);
                share_memory = new ShareMemoryUtil();
                foreach (Process process in processlst)
                {
                    if (process.Id != current.Id)
                    {
                        BXWid = process.Id;
                        var shareName = new StringBuilder(GlobalService.HostService.AppInfo.ProductName).Append("MutilateRunAppInfo").ToString();
                        share_memory.Init(shareName, 1024 * 1024);
                        byte[] data = new byte[1024 * 1024];
                        Dictionary<string, string> param = new Dictionary<string, string>();
                        param.Add("MutilateRunApp", "true");
                        var codeString = JsonConvert.SerializeObject(param);
                        data = Encoding.UTF8.GetBytes(codeString);
                        int iret = share_memory.Write(data, 0, data.Length);
                        if (iret == 0)
                        {
                            blres = true;
                        }
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                try
                {
                    if (share_memory != null)
                        share_memory.Close();
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
            return blres;
        }

        /// <summary>
        /// Returns false only when config.ini exists and its taxNo equals the given value. A
        /// missing file or a different value returns true, and both values are logged first.
        /// </summary>
        private static bool islauncherNew(string taxCode, string configPath)
        {
            if (File.Exists(configPath))
            {
                var OldTaxCode = IniFileHelper.IniReadvalue(configPath, "Version", "taxNo", 100);
                LogTime("taxCode：" + taxCode);
                LogTime("oldTaxCode:" + OldTaxCode);
                if (taxCode == OldTaxCode)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
            else
            {
                return true;
            }
        }
        #endregion
        /// <summary>
        /// Background poller: every 1.5 seconds it reads the 1 MB shared block named from the
        /// product name. A JSON dictionary with MutilateRunApp set to "true" brings the master form
        /// forward. Any exception, such as text that is not JSON, ends the polling.
        /// </summary>
        private static void AppMutilateRunCheck()
        {
            Task.Factory.StartNew(() =>
            {
                try
                {
                    var share_memory = new ShareMemoryUtil();
                    var shareName = new StringBuilder().Append(GlobalService.HostService.AppInfo.ProductName).Append("MutilateRunAppInfo").ToString();
                    share_memory.Init(shareName, 1024 * 1024);
                    while (true)
                    {
                        byte[] data = new byte[1024 * 1024];
                        share_memory.Read(ref data, 0, data.Length);
                        // A cleared block decodes to NUL characters, and trimming them leaves an
                        // empty string, which means no pending signal.
                        string str = Encoding.UTF8.GetString(data).Trim('\0');
                        if (!string.IsNullOrEmpty(str))
                        {
                            Dictionary<string, string> param = JsonConvert.DeserializeObject<Dictionary<string, string>>(str);
                            string mutilateRunApp = string.Empty;
                            // A missing key leaves mutilateRunApp null, so the form is shown only
                            // for an explicit "true".
                            param.TryGetValue("MutilateRunApp", out mutilateRunApp);
                            if (mutilateRunApp == "true")
                            {
                                ShowStartFormByStartupInfo();
                            }
                            // Zeroes the whole block after any non-empty read, so each signal is
                            // handled once even when its content was not a show request.
                            share_memory.Write(new byte[1024 * 1024], 0, 1024 * 1024);
                        }
                        Thread.Sleep(1500);
                    }
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            });
        }

        /// <summary>
        /// Marshals onto the UI thread through MainForm.BeginInvoke and shows the plugin named by
        /// StartupInfo.Master, cast to IAppForm. Nothing happens when MainForm is null; failures
        /// raised while posting the call are logged.
        /// </summary>
        private static void ShowStartFormByStartupInfo()
        {
            Task.Factory.StartNew(() => {
                try
                {
                    var Host = GlobalService.HostService;
                    Host.MainForm?.BeginInvoke(new MethodInvoker(() =>
                    {
                        var startupInfo = Host.StartupInfo;
                        if (startupInfo != null)
                        {
                            var mainPlugin = (GALDALIA.Plugin.Core.Interface.IAppForm)Host.GetPluginByName(startupInfo.Master);
                            if (mainPlugin != null)
                                mainPlugin.ShowForm();
                        }
                    }));
                }
                catch (Exception ex)
                {
                    LogTime("共享启动异常" + ex.Message);
                }
            });
        }
        /// <summary>
        /// Appends a timestamped entry, framed by dash lines, to Log\log&lt;yyyyMMdd&gt;.txt under
        /// the base directory, one file per day. The folder is created on first use, and all errors
        /// are swallowed so logging never interrupts startup.
        /// </summary>
        private static void LogTime(string msg)
        {
            try
            {
                var date = DateTime.Now.ToString("yyyyMMdd");
                string sProductPath = System.AppDomain.CurrentDomain.BaseDirectory;
                string sLogPath = Path.Combine(sProductPath, "Log");
                string sLog = Path.Combine(sLogPath, new StringBuilder("log").Append(date).Append(".txt").ToString());
                if (!Directory.Exists(sLogPath))
                    Directory.CreateDirectory(sLogPath);
                using (var sw = File.AppendText(sLog))
                {
                    sw.Write("\r\n------------------");
                    sw.WriteLine(string.Format("{0}:{1}", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss fff"), msg));
                    sw.WriteLine("-------------------------------");
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Ignores ids that are not integers. Otherwise it runs taskkill /F /T through a hidden
        /// cmd.exe, ending the process and its child tree. Reading standard output to the end waits
        /// for the command to finish, and FindAndKillProcessById then runs as a second attempt.
        /// </summary>
        public static void KillProcById(string applicationId)
        {
            //杀软件
            try
            {
                int processId;
                if (!int.TryParse(applicationId, out processId))
                {
                    return;
                }
                string clOption = "taskkill /F /PID " + processId + " /T ";
                Process myPro = new Process();
                myPro.StartInfo.FileName = "cmd.exe";
                myPro.StartInfo.Arguments = "/c " + clOption;
                myPro.StartInfo.UseShellExecute = false;
                myPro.StartInfo.RedirectStandardInput = true;
                myPro.StartInfo.RedirectStandardOutput = true;
                myPro.StartInfo.RedirectStandardError = true;
                myPro.StartInfo.CreateNoWindow = true;
                myPro.Start();
                myPro.StandardOutput.ReadToEnd();
                FindAndKillProcessById(applicationId);
            }
            catch (System.Exception)
            {
            }
        }
        /// <summary>
        /// Scans every process and kills any whose id text equals Id; per-process errors are
        /// ignored and an empty Id returns at once.
        /// </summary>
        public static void FindAndKillProcessById(string Id)
        {
            if (string.IsNullOrEmpty(Id)) return;
            foreach (var p in Process.GetProcesses())
            {
                try
                {
                    if (p.Id.ToString().Equals(Id))
                    {
                        p.Kill();
                    }
                }
                catch (System.Exception)
                {

                }
            }
        }
        /// <summary>
        /// Relaunches BCUpgrade.exe from the exe folder when no BCUpgrade process from this folder
        /// is running. All errors are swallowed, including those thrown by CheckUpdatProcessExit.
        /// </summary>
        private static void CheckUpdateExe()
        {
            try
            {
                if (!CheckUpdatProcessExit("BCUpgrade"))
                {
                    Process p = new Process();
                    p.StartInfo.FileName = Application.StartupPath + "\\BCUpgrade.exe";
                    p.StartInfo.UseShellExecute = false;
                    p.StartInfo.Arguments = "";
                    p.Start();
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// True when a process named BCUpgrade has a main-module path containing the exe folder,
        /// compared after ToUpper: startup C:\App\Main matches c:\app\main\BCUpgrade.exe. Access
        /// errors on MainModule are rethrown to the caller.
        /// </summary>
        private static bool CheckUpdatProcessExit(string processName)
        {
            bool blRes = false;
            try
            {
                Process[] processList = System.Diagnostics.Process.GetProcessesByName(processName);
                if (processList == null)
                {
                    return false;
                }
                foreach (Process pro in processList)
                {
                    if (pro.MainModule.FileName.ToUpper().Contains(Application.StartupPath.ToUpper()))
                    {
                        blRes = true;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return blRes;
        }

        /// <summary>
        /// Win32 error-mode flags for SetErrorMode. Main combines SEM_NOGPFAULTERRORBOX (0x2) and
        /// SEM_NOOPENFILEERRORBOX (0x8000) into 0x8002, which suppresses the system crash dialog
        /// and the file-open error box.
        /// </summary>
        [Flags]
        public enum ErrorModes : uint
        {
            SYSTEM_DEFAULT = 0x0,
            SEM_FAILCRITICALERRORS = 0x0001,
            SEM_NOALIGNMENTFAULTEXCEPT = 0x0004,
            SEM_NOGPFAULTERRORBOX = 0x0002,
            SEM_NOOPENFILEERRORBOX = 0x8000
        }
    }
}
