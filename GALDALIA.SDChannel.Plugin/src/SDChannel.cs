/*
 * Bridges the host to a native invoicing library loaded from the AddIns\SDChannel\Third folder,
 * plus a separately installed desktop client. Init asks a gateway whitelist whether the tax number
 * uses the native component, and if so refreshes its DLLs. Operate then forwards JSON requests to
 * the library one at a time, with a two-minute limit. It answers repeated OPENBLUEINVOICE requests
 * from BwInvoiceSqlite and saves successful ones there. Other methods check, open and silently
 * install the desktop client through DigitalInvoiceService, reporting download progress to the
 * page through the host's JavaScript bridge. The open handle, busy flag and download flag are
 * static and shared by all instances.
 */
using GALDALIA.Basic.Util;
using GALDALIA.Cef.Core.Interface;
using GALDALIA.Plugin.Core;
using GALDALIA.Plugin.Core.Interface;
using GALDALIA.Plugin.Entity.CefModel;
using GALDALIA.Plugin.Entity.NetworkChannel;
using GALDALIA.SDChannel.Plugin.Models;
using GALDALIA.SDChannel.Plugin.Modules;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace GALDALIA.SDChannel.Plugin
{
    /// <summary>
    /// 数电发票
    /// </summary>
    [PluginExport(Name = "SDChannel", Sort = 0, State = 0)]
    public class SDChannel : ISDChannel
    {
        /// <summary>
        /// Host kept as dynamic, so members such as HttpServices, SysSqlite or Http are resolved at
        /// run time and a missing one throws only when reached.
        /// </summary>
        dynamic pluginDynamic;

        /// <summary>
        /// 是否白名单数据
        /// </summary>
        private static bool isClientRote = false;

        /// <summary>
        /// 状态
        /// </summary>
        private static int InitStatus = 0;

        /// <summary>
        /// 正在执行标志
        /// </summary>
        private static bool IsDowork = false;

        /// <summary>
        /// 正在执行标志的锁
        /// </summary>
        private static readonly object doworkLock = new object();

        /// <summary>
        /// 组件是否已下载（下载组件时为false）
        /// </summary>
        private static bool IsDownloaded = true;

        /// <summary>
        /// 接口初始化
        /// </summary>
        [DllImport("AddIns\\SDChannel\\Third\\JSAdaAPI.dll", EntryPoint = "JsAdaOpen",
          CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern int JsAdaOpen();

        /// <summary>
        /// 数据交互（同步）
        /// </summary>
        /// <param name="reqJson">请求报文</param>
        /// <param name="resJson">返回报文</param>
        /// <param name="resJsonLen">报文长度</param>

        [DllImport("AddIns\\SDChannel\\Third\\JSAdaAPI.dll", EntryPoint = "JsAdaSend",
          CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern int JsAdaSend(string reqJson,
            [MarshalAs(UnmanagedType.LPArray)] byte[] resJson, int resJsonLen);

        /// <summary>
        /// 释放资源。
        /// </summary>
        [DllImport("AddIns\\SDChannel\\Third\\JSAdaAPI.dll", EntryPoint = "JsAdaClose",
          CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern int JsAdaClose(int id);

        /// <summary>
        /// 错误码获取
        /// </summary>
        [DllImport("AddIns\\SDChannel\\Third\\JSAdaAPI.dll", EntryPoint = "JsAdaError",
          CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern int JsAdaError();

        /// <summary>
        /// Win32 call that adds a folder to the process DLL search path; passing null restores the
        /// default search order.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        static extern bool SetDllDirectory(string path);

        public IPluginHost Host
        {
            get { return pluginDynamic; }
            set { pluginDynamic = value; }
        }

        /// <summary>
        /// 构造，设置组件加载路径
        /// </summary>
        public SDChannel()
        {
            // Reset first, then point at the Third folder, so libraries that JSAdaAPI.dll depends
            // on are found when the first P/Invoke loads it.
            SetDllDirectory(null);
            SetDllDirectory(Path.Combine(Application.StartupPath, "AddIns\\SDChannel\\Third"));
        }
        /// <summary>
        /// 释放资源
        /// </summary>
        ~SDChannel() 
        {
            // The finalizer resets the search path for the whole process, not just for this
            // instance.
            SetDllDirectory(null);
        }
        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="taxNo"></param>
        public void Init(string taxNo)
        {
            // Cleared before any early return, so an empty tax number or a failed check leaves the
            // native component disabled.
            isClientRote = false;
            if (string.IsNullOrEmpty(taxNo))
            {
                return;
            }

            // Asks the gateway about this tax number; the model is read below as a dictionary
            // whose "code" entry must read true.
            var checkRes = ((IGatwayHttpService)pluginDynamic.HttpServices)?.GetSDClientWhiteList(taxNo);
            if (!checkRes.Success)
            {
                Host.Logger.Error("获取端浏览器模式失败：" + checkRes.ErrorMessage);
                return;
            }
            try
            {
                 var data =(Dictionary<string, object>)checkRes.Model;
                if (data == null || !data.ContainsKey("code"))
                {
                    Host.Logger.Info("获取数电端浏览器模式失败：非白名单数据");
                    return;
                }
                // Case-insensitive: "true" and "True" both enable the component; any other value
                // leaves it disabled.
                if (data["code"].ToString().ToUpper()!= "TRUE")
                {
                    Host.Logger.Info("获取端浏览器模式失败：非白名单数据");
                    return; 
                }
                isClientRote = true;
            }
            catch (Exception ex)
            {
                Host.Logger.Error("获取端浏览器模式失败：" + ex.ToString());
                return;
            }
            // Only whitelisted tax numbers reach the DLL download and update.
            var envChecker = (IEnvironmentChecker)pluginDynamic.ENVCheckerUtil;
            if (envChecker!= null)
            {
                // While this is false, Operate rejects calls with a retry message instead of using
                // DLLs that are being replaced; both calls run synchronously on this thread.
                IsDownloaded = false;
                envChecker.DownloadClientRoteDll();
                envChecker.UpdateClientRoteDll();
                IsDownloaded = true;
            }
            

        }

        /// <summary>
        ///是否使用数电组件
        /// </summary>
        public bool IsClientRote()
        {
            return isClientRote;
        }

        /// <summary>
        /// 执行
        /// </summary>
        /// <param name="uuId">唯一id</param>
        /// <param name="inputJson">入参 json串</param>
        /// <param name="isSuccess">是否成功</param>
        /// <param name="errorMsg">错误信息</param>
        public string Operate(string uuId, string inputJson, ref bool isSuccess, ref string errorMsg, ref int returnCode)
        {
            try
            {
                if (!IsDownloaded)
                {
                    errorMsg = "数电组件正在加载，请稍后重试";
                    Host.Logger.Info(errorMsg);
                    return string.Empty;
                }
                // Wires the store to the host's SQLite service on first use; this must happen
                // before InitDb, which calls through it.
                if (BwInvoiceSqlite.DbPlugin == null)
                {
                    BwInvoiceSqlite.DbPlugin = pluginDynamic.SysSqlite;
                }
                BwInvoiceSqlite.InitDb();
                // Matching is case-insensitive over the whole input text, so the method name
                // appearing anywhere in it counts.
                if (inputJson.ToUpper().Contains("OPENBLUEINVOICE"))
                {
                    //查询是否存在请求
                    string storedResult = BwInvoiceSqlite.SelectResultTable(uuId);
                    // A stored result for the same uuId is returned as a success without calling
                    // the library again.
                    if (!string.IsNullOrEmpty(storedResult))
                    {
                        isSuccess = true;
                        return storedResult;
                    }
                }
                // Zero means not opened; the value from JsAdaOpen is kept as the handle and reused
                // until a timeout closes it.
                if (InitStatus == 0)
                {
                    InitStatus = JsAdaOpen();
                }
                // Still zero means the open failed, and JsAdaError supplies the code for the
                // message.
                if (InitStatus == 0)
                {
                    int code = JsAdaError();
                    errorMsg = "数电组件初始化失败，请重试。code：" + code;
                    Host.Logger.Error(errorMsg);
                    return string.Empty;
                }
                int resultCode = 0;
                string result = string.Empty;
                // The lock makes checking and setting IsDowork one step, so a second concurrent
                // caller gets an in-progress message and an empty result.
                lock (doworkLock)
                {
                    if (IsDowork)
                    {
                        errorMsg = "上次请求执行中，请稍后重试";
                        Host.Logger.Info(errorMsg);
                        return result;
                    }
                    IsDowork = true;
                }
                // Runs on a task so this thread can stop waiting; resultCode is captured by the
                // lambda and written through the ref in OperateJson.
                var tsk = Task.Factory.StartNew(() =>
                {
                    return OperateJson(inputJson, ref resultCode);
                });
                // WaitAny returns 0 when the task finishes within 120000 ms (two minutes) and -1
                // on timeout.
                var finished = Task.WaitAny(new Task[] { tsk }, 120000) == 0;
                if (finished)
                {
                    IsDowork = false;
                    result = tsk.Result;
                    Host.Logger.Info("数电执行结果：" + result);
                    returnCode = resultCode;
                    //OpenBlueInvoice接口开票成功，则本地保存入库
                    if (resultCode == 0 && inputJson.ToUpper().Contains("OPENBLUEINVOICE")
                        && result.ToUpper().Contains("\"FPHM\":") && result.ToUpper().Contains("\"KPRQ\":"))
                    {
                        // Saved only when the code is 0, the input was OPENBLUEINVOICE, and the
                        // result contains both "FPHM": and "KPRQ":. For example, code 0 with FPHM
                        // but no KPRQ is not stored.
                        BwInvoiceSqlite.InsertResultInfo(uuId, result);
                    }
                }
                else
                {
                    //调用结束后释放资源，其间的请求仍提示执行中
                    tsk.ContinueWith(t =>
                    {
                        // The timed-out native call keeps running; only when it returns is the
                        // handle closed and the state reset, so the next Operate reopens. Until
                        // then IsDowork stays true and callers get the in-progress message.
                        JsAdaClose(InitStatus);
                        InitStatus = 0;
                        IsDowork = false;
                    });
                    errorMsg = "数电组件执行超时";
                    Host.Logger.Error(errorMsg);
                    return string.Empty;
                }
                // returnCode is set only when the task finished; isSuccess is set only on code 0,
                // otherwise the caller's value is left as it was.
                if (resultCode == 0)
                {
                    isSuccess = true;
                }
                else
                {
                    errorMsg = "数电组件执行失败：code - " + resultCode;
                    Host.Logger.Error(errorMsg);
                }
                return result;
            }
            catch (Exception ex)
            {
                // Any exception yields an empty result and a message, with isSuccess left
                // unchanged.
                Host.Logger.Info("获取端浏览器模式失败：" + ex.ToString());
                errorMsg = "数电组件执行失败：" + ex.Message;
                return string.Empty;
            }
        }

        /// <summary>
        /// 操作Jdon
        /// </summary>
        private string OperateJson(string inputJson, ref int resultCode)
        {
            // The library writes its reply into a 1048576-byte buffer; the bytes are decoded as
            // UTF-8 and trailing zero bytes are trimmed.
            byte[] res = new byte[1048576];
            resultCode = JsAdaSend(inputJson, res, res.Length);
            //预估调用完毕，返回结果
            string result = Encoding.UTF8.GetString(res).TrimEnd('\0');
            res = null;
            return result;
        }

        /// <summary>
        /// 判断manager是否已经安装
        /// </summary>
        public CefResponseMsg GetDigitalInvoiceClientInstalledStatus()
        {
            var result = new CefResponseMsg();
            var data = new ProgrameInstallStatus();
            try
            {
                // L_IsExist returning 0 means installed; other values leave IsInstalled at its
                // default. If it throws, Success stays at its default and the error is only
                // logged.
                if (DigitalInvoiceService.L_IsExist() == 0)
                {
                    data.IsInstalled = true;
                }
                result.Success = true;
                result.Data = data;
            }
            catch (Exception exception)
            {

                Host.Logger?.Error("数电客户端状态异常：", exception);
            }
            return result;
        }

        /// <summary>
        /// 打开数电客户端
        /// </summary>
        public CefResponseMsg OpenDigitalInvoiceClient(string json)
        {
            var result = new CefResponseMsg();
            // Success is set before the work starts and the method returns at once, so the
            // response never reflects open, show or login failures; those are only logged.
            result.Success = true;
            Task.Factory.StartNew(() =>
            {
                try
                {
                    Host.Logger?.Trace("开始初始化数电客户端");
                    var initRes = DigitalInvoiceService.L_Open();
                    // Only -1 from L_Open stops the sequence; any other code goes on to show and
                    // login.
                    if (initRes == -1)
                    {
                        Host.Logger?.Trace("初始化数电客户端失败。");
                        return;
                    }
                    Host.Logger?.Trace("初始化数电客户端,code：" + initRes);
                    byte[] resByteArray = new byte[1048576];
                    var showRes = DigitalInvoiceService.L_Show("", resByteArray, resByteArray.Length);
                    // A nonzero show code is logged and the login step still runs.
                    if (showRes != 0)
                    {
                        Host.Logger?.Trace("打开数电客户端失败。");
                    }
                    Host.Logger?.Trace("显示数电客户端，Code：" + showRes);
                    Host.Logger?.Trace("开始初始化数电客户端token");
                    byte[] res = new byte[1048576];
                    // The caller's json is passed through unchanged as the login input.
                    var loginRes = DigitalInvoiceService.L_LoginByCookie(json, res, res.Length);
                    if (loginRes != 0)
                    {
                        Host.Logger?.Trace("登录打开数电客户端失败：" + loginRes);
                    }

                    Host.Logger?.Trace("初始化数电客户端token,Code：" + loginRes);
                }
                catch (Exception exception)
                {
                    Host.Logger?.Error("打开数电客户端异常：", exception);
                }
            });
            return result;
        }

        /// <summary>
        /// sd插件安装
        /// </summary>
        public CefResponseMsg InstallDigitalInvoiceClient()
        {
            var result = new CefResponseMsg();
            try
            {
                // Already installed: report success without downloading.
                if (DigitalInvoiceService.L_IsExist() == 0)
                {
                    result.Success = true;
                    return result;
                }

                // The download URL comes from SDClientConfig.json in the plugin's config.
                string downloadUrl = ((IConfigsManagerPlugin)pluginDynamic.SysConfigsManager).ReadPluginConfig<SDClientConfig>("SDChannel", "SDClientConfig.json").DownloadedUrl;
                var rootPath = AppDomain.CurrentDomain.BaseDirectory;
                var tempSdPath = Path.Combine(rootPath, "tempResources", "digitalinvoiceclient");
                var unzipPath = Path.Combine(tempSdPath, "unzip");
                if (!Directory.Exists(tempSdPath))
                {
                    Directory.CreateDirectory(tempSdPath);
                }

                var downloadUri = new Uri(downloadUrl);
                // The last URL path segment becomes the file name; a URL ending in
                // /files/client.zip saves as client.zip.
                var downloadedFileName = downloadUri.Segments.LastOrDefault();
                var savePath = Path.Combine(tempSdPath, downloadedFileName);

                // The 300000 timeout argument goes to DownloadFile; each progress callback passes
                // total and downloaded bytes on to GetDownloadeSpeed.
                var downloadResult = ((IHttpChannelPlugin)pluginDynamic.Http)?.DownloadFile(savePath, downloadUrl, 300000, (t, d) =>
                {
                    GetDownloadeSpeed(t, d);
                });
                var installed = false;
                if (downloadResult.Success)
                {
                    // Progress shows 100 once the download ends, before unpacking and the
                    // installer run.
                    SetProgressbarInfo(100, "资源安装中，请操作允许...");
                    // 解压
                    ZipHelper zipHelper = new ZipHelper(Path.Combine(rootPath, "7z.exe"));
                    // Unpacked with 7z.exe from the application root into the unzip subfolder; the
                    // archive is deleted afterwards.
                    zipHelper.DecompressFileToDestDirectory2(savePath, unzipPath);
                    File.Delete(savePath);

                    // The first file GetFiles returns from the unzip folder is run as the
                    // installer.
                    var installerPath = Directory.GetFiles(unzipPath)?.FirstOrDefault();
                    installed = Run(installerPath);
                }
                // False when the download failed or the installer exited with a nonzero code.
                result.Success = installed;
            }
            catch (Exception ex)
            {
                result.Success = false;
                result.CustomMsg = "下载失败，请重试。";
                Host.Logger?.Error("sd下载失败：", ex);
            }

            return result;
        }

        /// <summary>
        /// Starts the installer with the /S switch and no window, and blocks until it exits.
        /// Success means exit code 0; a start failure is logged and returns false.
        /// </summary>
        private bool Run(string installerPath)
        {
            string silentInstallArgs = "/S";
            ProcessStartInfo startInfo = new ProcessStartInfo
            {
                FileName = installerPath, // 进程的文件路径
                Arguments = silentInstallArgs, // 静默安装参数
                UseShellExecute = false, // 不使用操作系统的Shell启动程序
                CreateNoWindow = true // 不显示命令行窗口
            };
            try
            {
                using (Process installerSoftware = Process.Start(startInfo))
                {
                    // 等待安装程序执行结束
                    installerSoftware.WaitForExit();
                    // 安装程序的退出码通常为0表示成功
                    int exitCode = installerSoftware.ExitCode;
                    return exitCode == 0;
                }
            }
            catch (Exception ex)
            {
                Host.Logger?.Error("sd安装失败：", ex);
                return false;
            }
        }

        /// <summary>
        /// Throttle: while one notification task is inside its 500 ms sleep, further progress
        /// callbacks are dropped.
        /// </summary>
        private static bool isNotify = false;

        /// <summary>
        /// 回调数据
        /// </summary>
        public void GetDownloadeSpeed(long total, long totalDoanload, int min = 0, int max = 100)
        {
            Task.Factory.StartNew(() =>
            {
                if (isNotify)
                {
                    return;
                }
                isNotify = true;
                // Sizes are shown in MB of 1048576 bytes, rounded to one decimal. For total
                // 104857600 and downloaded 26214400, the text is " 25M/100M", padded to the width
                // of "100", and the percent is floor(0.25*100)+0 = 25.
                var downloadedMb = Math.Round(totalDoanload / 1048576f, 1);
                var totalMb = Math.Round(total / 1048576f, 1).ToString();
                var sizeText = new StringBuilder().Append(downloadedMb.ToString().PadLeft(totalMb.Length, ' ')).Append("M/").Append(totalMb).Append("M").ToString();

                var percent = Math.Floor(totalDoanload / (total * 1f) * max) + min;
                SetProgressbarInfo((int)percent, $"下载内核资源 {sizeText} ...");
                System.Threading.Thread.Sleep(500);
                isNotify = false;
            });
        }

        /// <summary>
        /// Sends the value and tip to the page's notify_sdclientresource_downloaded_progressbarInfo
        /// function; an empty msg falls back to a default tip.
        /// </summary>
        private void SetProgressbarInfo(int progressValue, string msg)
        {
            var progressBarInfo = new ProgressbarInfo();
            progressBarInfo.ProgressTip = string.IsNullOrEmpty(msg) ? "下载中..." : msg;
            progressBarInfo.ProgressValue = progressValue;
            ((ICefCommunication)pluginDynamic.UniversalServices)?.InvokeJsApiJavaScript("notify_sdclientresource_downloaded_progressbarInfo", progressBarInfo, null, false);
        }
    }
}
