/*
 * Starts an external helper process described by a plugin config (bxwAppInfo) and relays messages
 * between it and the embedded web front end. Init reads the config, creates a shared memory block
 * with a background listener, and then, on a worker task, finds the helper's launcher. If the
 * launcher is missing, Init downloads and silently installs it, then launches it with tax details.
 * Outgoing changes are written as JSON into the same shared block and signalled through one named
 * event handle; incoming data is signalled through the other, then read, cleared and forwarded to
 * the page. Static flags hold front-end load, chat-window and unread-message state, set by the
 * front-end callbacks.
 */
using GALDALIA.Basic.Util;
using GALDALIA.Basic.Util.Utils;
using GALDALIA.Cef.Core.Interface;
using GALDALIA.IM.Plugin.Common;
using GALDALIA.IM.Plugin.Model;
using GALDALIA.Plugin.Core;
using GALDALIA.Plugin.Entity;
using GALDALIA.Plugin.Entity.BuriedPoint;
using GALDALIA.Plugin.Entity.CefModel;
using GALDALIA.Plugin.Entity.CommonEnums;
using GALDALIA.Plugin.Entity.IM;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32;
using GALDALIA.Plugin.Core.Interface;
using System.Drawing;
using System.Windows.Forms;
using GALDALIA.IM.Plugin.Windows;

namespace GALDALIA.IM.Plugin
{
    /// <summary>
    /// Plugin entry class; every outgoing notification goes through StartBXWProcess, so it does
    /// nothing until Init has set IsNeedRobot.
    /// </summary>
    [PluginExport(Name = "IM", Sort = 0, State = InstalledState.Install)]
    public class InstantMessaging : IInstantMessaging
    {
        #region global data
        /// <summary>
        /// 分配水印事件等待句柄
        /// </summary>
        private EventWaitHandle bwfpEventWaitHandle = EventWaitHandleHelper.CreaetEventWaitHandle(false, EventResetMode.ManualReset, "PrisaVikShareSingleOut");
        /// <summary>
        /// Waited on by the listener loop in ShareMemoryOperate, which resets it after each read so
        /// the next signal triggers a new read.
        /// </summary>
        private EventWaitHandle imEventWaitHandle = EventWaitHandleHelper.CreaetEventWaitHandle(false, EventResetMode.ManualReset, "IMShareSingleOut");

        /// <summary>
        /// Backing field for Host, typed dynamic so members such as BuriedPoint, Http,
        /// UniversalServices and RobotWolf are looked up at runtime and cast to an interface at
        /// each use.
        /// </summary>
        protected dynamic pluginDynamic;

        public IPluginHost Host
        {
            get { return pluginDynamic; }
            set { pluginDynamic = value; }
        }
        /// <summary>
        /// 资源文件是否已加载
        /// </summary>
        public static bool IMResouceIsLoaded = false;

        /// <summary>
        /// 最后一条消息
        /// </summary>
        public static string lastMsg = string.Empty;

        /// <summary>
        /// 智能机器人配置
        /// </summary>
        private static BXWAppInfo bxwAppInfo = null;
        /// <summary>
        /// 是否授权   关闭智能客服窗体时，智能客服半屏模式【显示（授权、未授权）/隐藏（不显示）】
        /// </summary>
        public static bool IsEmpower = false;

        /// <summary>
        /// 子窗体聊天是否显示
        /// </summary>
        public static bool IsChatSubWindowShow { get; set; }

        /// <summary>
        /// 是否有客服信息
        /// </summary>
        public static bool IsHaveServerMsg = false;
        #endregion
        #region interfaces
        /// <summary>
        /// 是否需要智能机器人
        /// </summary>
        private bool IsNeedRobot
        {
            // Stays false unless Init passes both the startup-source check and the config read;
            // StartBXWProcess returns false while it is false.
            get;
            set;
        }
        /// <summary>
        /// Ends early, leaving IsNeedRobot false, for a plugin-driven startup or a missing config;
        /// otherwise it sets up shared memory and then finds, installs and launches the helper off
        /// the calling thread.
        /// </summary>
        public void Init(bool downloadInstall = true, bool runing = true)
        {
            //更新程序不处理
            if (Host.SoftwareStartupSource == StartupSource.ByPlugin)
            {
                IsNeedRobot = false;
                return;
            }
            IsNeedRobot = true;//表示此次初始化后，是需要智能机器人正常使用的
            ((IBuriedPoint)pluginDynamic.BuriedPoint)?.PostBuriedPointInfo(ClickEventEnum.PlCreateBxwSharedMemory);
            // A null config stops Init here, so no shared memory or listener is created and no
            // launch happens.
            bxwAppInfo = ((IConfigsManagerPlugin)pluginDynamic.SysConfigsManager)?.ReadPluginConfig<BXWAppInfo>("IM", "BXWAppConfig.json");
            if (bxwAppInfo == null)
            {
                IsNeedRobot = false;
                return;
            }
            // Runs before the launch task is queued, so the block and its listener exist by the
            // time the helper is started.
            ShareMemoryOperate();
            if (runing)
            {
                downloadInstall = runing;
            }
            // The task yields true only when a launcher path resolves, either at once or after a
            // successful download and install; any exception is swallowed and yields false.
            Task.Factory.StartNew(() =>
            {
                try
                {
                    if (!string.IsNullOrEmpty(GetProcessPathByName(bxwAppInfo.RegistryKeyName)))
                    {
                        return true;
                    }
                    if (!DownloadedInstall(true))
                    {
                        return false;
                    }
                    // A successful install is not enough on its own; the launcher path has to
                    // resolve after it before the launch goes ahead.
                    if (!string.IsNullOrEmpty(GetProcessPathByName(bxwAppInfo.RegistryKeyName)))
                    {
                        return true;
                    }
                }
                catch (Exception)
                {
                }
                return false;
            }).ContinueWith(task =>
            {
                try
                {
                    // The antecedent catches its own exceptions, so reading Result here gives a
                    // plain true or false.
                    if (task.Result)
                    {
                        // Tax number fallback: the tax disk's number, else the last soft tax
                        // info's number, else an empty string, which ResetProcess turns into
                        // "empty".
                        string taxNo = !string.IsNullOrEmpty(Host.TaxDiskInfo?.TaxNo) ? Host.TaxDiskInfo?.TaxNo : (!string.IsNullOrEmpty(Host.InvoiceSoftInfo?.LastSoftTaxInfo?.TaxNo) ? Host.InvoiceSoftInfo?.LastSoftTaxInfo?.TaxNo : "");
                        // This first launch passes an empty disk number, whereas StartBXWProcess
                        // passes the host's DiskNo.
                        bool isLaunch =  ResetProcess(Host.AppInfo.ProductName, taxNo, Host.TaxDiskInfo?.CompanyName, "", "");
                        IMLaunchBuried(isLaunch);
                    }
                }
                catch (Exception ex)
                {
                    Host.Logger?.Error("启动IM异常", ex);
                }
            });
        }

        private void IMLaunchBuried(bool isLaunch) {
            // JSON built by string concatenation; bool.ToString gives "True" or "False", so a
            // successful launch sends "IsLaunch":"True" as a string.
            var buriedPointData = "{\"Version\":\"" + Host.AppInfo.Version + "\",\"IsLaunch\":\"" + isLaunch.ToString() + "\"}";
            ((IBuriedPoint)pluginDynamic.BuriedPoint)?.PostBuriedPointInfo(ClickEventEnum.IMLaunch, buriedPointData);
        }

        /// <summary>
        /// 共享内存数据操作
        /// </summary>
        private void ShareMemoryOperate()
        {
            // 5,000,000 bytes, the same size ShareMemeory uses, because both directions use the
            // one block named by PluginGlobalVar.shareMemoryName.
            int memorySize = 5000000;
            string msg = string.Empty;
            // A failed creation is only logged; the listener below still starts.
            bool result = PluginGlobalVar.InitSharedMemory(PluginGlobalVar.shareMemoryName, memorySize, ref msg);
            if (!result)
            {
                Host.Logger.Error("共享内存创建异常：" + msg);
            }
            //监听智能机器人事件  读取共享内存数据透传给前端
            Task.Factory.StartNew(() =>
            {
                // Endless listener: WaitOne has no timeout, so it blocks until the other side sets
                // the handle, and each pass then sleeps 500 ms.
                while (true)
                {
                    if (imEventWaitHandle.WaitOne())
                    {
                        msg = string.Empty;
                        // Reads the whole block from offset 0; any error text comes back through
                        // msg and is only traced.
                        string info = PluginGlobalVar.ReadSharedMemory(PluginGlobalVar.shareMemoryName, 0, memorySize, ref msg);
                        if (!string.IsNullOrEmpty(msg))
                        {
                            Host.Logger.Trace("获取内容异常：" + msg);
                        }
                        // Overwrites the whole block with zero bytes after reading, so the same
                        // content is not picked up again on the next signal.
                        byte[] bytes = new byte[memorySize];
                        PluginGlobalVar.WriteInSharedMemory(PluginGlobalVar.shareMemoryName, bytes, 0, bytes.Length);
                        // Reset comes after the clear, so a signal raised during the read is lost,
                        // but the handle is armed again before the next write.
                        imEventWaitHandle.Reset();
                        Host.Logger.Trace("info：" + info);
                        if (!string.IsNullOrEmpty(info))
                        {
                            ((ICefCommunication)pluginDynamic.UniversalServices)?.InvokeJsApiJavaScript("notify_IMDataToBWFP", info, null, false);
                            Host.Logger.Trace("IMDataToBWFP:" + info);
                        }
                    }
                    Thread.Sleep(500);
                }
            });
        }
        /// <summary>
        /// 启动智能机器人
        /// </summary>
        private bool StartBXWProcess(string taxNo)
        {
            // Returns true when the helper is already running or a launch was attempted at a
            // resolved path; callers send nothing when it returns false.
            if (!IsNeedRobot)
            {
                return false;
            }
            bool isLaunch = false;
            // A true result is taken to mean a matching process already exists, so no second
            // launch is made.
            if (!ProcessUtil.FindAndKillProcessByContailsUpperName(bxwAppInfo.ProcessName, false))//false启动时不关闭
            {
                isLaunch = ResetProcess(Host.AppInfo.ProductName, taxNo, Host.TaxDiskInfo?.CompanyName, Host.TaxDiskInfo?.DiskNo, "");
                IMLaunchBuried(isLaunch);
            }
            else {
                isLaunch = true;
            }
            return isLaunch;
        }

        public void PCSwitchLoginNotifyIMWindow()
        {
            // Same tax number fallback as Init; the resulting value goes into both the launch and
            // the message.
            string taxNo = !string.IsNullOrEmpty(Host.TaxDiskInfo?.TaxNo) ? Host.TaxDiskInfo?.TaxNo : (!string.IsNullOrEmpty(Host.InvoiceSoftInfo?.LastSoftTaxInfo?.TaxNo) ? Host.InvoiceSoftInfo?.LastSoftTaxInfo?.TaxNo : "");
            if (!StartBXWProcess(taxNo))
            {
                return;
            }
            // Message for an account switch: Operate is "UpdateData" and the fields are copied
            // from the host.
            TaxDiskInfo taxDiskInfo = new TaxDiskInfo();
            taxDiskInfo.CompanyName = Host.TaxDiskInfo?.CompanyName;
            taxDiskInfo.DiskNo = Host.TaxDiskInfo?.DiskNo;
            taxDiskInfo.TaxNo = taxNo;
            taxDiskInfo.AccessType = Host.CommonInfo.AccessType;
            taxDiskInfo.Operate = "UpdateData";
            taxDiskInfo.ProductName = Host.AppInfo.ProductName;
            // Query-style text, for example taxNo=A&corpName=B&accessType=C&errCode=&errMessage=,
            // Base64-encoded before it is stored in OperateJson.
            string operateJson = "taxNo=" + taxDiskInfo.TaxNo + "&corpName=" + taxDiskInfo.CompanyName + "&accessType=" + taxDiskInfo.AccessType + "&errCode=&errMessage=";
            operateJson = Base64Util.Base64Encode(operateJson);
            taxDiskInfo.OperateJson = operateJson;
            var dicJson = JsonConvert.SerializeObject(taxDiskInfo);
            //变更后的税盘信息，利用共享内存进行传递
            ShareMemeory(dicJson);

        }
        /// <summary>
        /// 切换抬头生的通知
        /// </summary>
        public void SwitchLoginNotifyIMWindow()
        {
            string taxNo = !string.IsNullOrEmpty(Host.TaxDiskInfo?.TaxNo) ? Host.TaxDiskInfo?.TaxNo : (!string.IsNullOrEmpty(Host.InvoiceSoftInfo?.LastSoftTaxInfo?.TaxNo) ? Host.InvoiceSoftInfo?.LastSoftTaxInfo?.TaxNo : "");
            if (!StartBXWProcess(taxNo))
            {
                return;
            }
            // Operation "B" message; it carries whether the front end reported its resources as
            // loaded.
            Dictionary<string, object> dict = new Dictionary<string, object>
            {
                { "operate", "B" },
                { "IMResouceIsLoaded", IMResouceIsLoaded },
                { "taxNo", taxNo},
                { "ProductName", Host.AppInfo.ProductName }//用于处理IM宿主多个的情况下，以基础产品ProductName建boss和指定软件双开进程的情况
            };
            TaxDiskInfo diskInfo = new TaxDiskInfo();
            diskInfo.CompanyName = Host.TaxDiskInfo?.CompanyName;
            diskInfo.DiskNo = Host.TaxDiskInfo?.DiskNo;
            diskInfo.TaxNo = taxNo;
            // The disk info is serialized and then Base64-encoded, so it travels as one string
            // inside the outer JSON.
            var jsondiskInfo = JsonConvert.SerializeObject(diskInfo);
            jsondiskInfo = Base64Util.Base64Encode(jsondiskInfo);
            dict.Add("base64TaxDiskInfo", jsondiskInfo);
            var dicJson = JsonConvert.SerializeObject(dict);
            //变更后的税盘信息，利用共享内存进行传递
            ShareMemeory(dicJson);
        }
        /// <summary>
        /// /IM切屏显示
        /// </summary>
        public void SwitchIMVisibale(bool visiable, string json = "")
        {
            string taxNo = !string.IsNullOrEmpty(Host.TaxDiskInfo?.TaxNo) ? Host.TaxDiskInfo?.TaxNo : (!string.IsNullOrEmpty(Host.InvoiceSoftInfo?.LastSoftTaxInfo?.TaxNo) ? Host.InvoiceSoftInfo?.LastSoftTaxInfo?.TaxNo : "");
            if (!StartBXWProcess(taxNo))
            {
                return;
            }
            // Operation "A" message carrying the requested visibility and the IsNeedRobot flag.
            Dictionary<string, object> dict = new Dictionary<string, object>
            {
                { "operate", "A" },
                { "isVisiable", visiable },
                { "IsNeedRobot", IsNeedRobot },
                { "ProductName", Host.AppInfo.ProductName }//用于处理IM宿主多个的情况下，以基础产品ProductName建boss和指定软件双开进程的情况
            };
            TaxDiskInfo diskInfo = new TaxDiskInfo();
            diskInfo.CompanyName = Host.TaxDiskInfo?.CompanyName;
            diskInfo.DiskNo = Host.TaxDiskInfo?.DiskNo;
            diskInfo.TaxNo = taxNo;
            var jsondiskInfo = JsonConvert.SerializeObject(diskInfo);
            jsondiskInfo = Base64Util.Base64Encode(jsondiskInfo);
            dict.Add("base64TaxDiskInfo", jsondiskInfo);
            // The caller's json is passed through unchanged, defaulting to an empty string.
            dict.Add("json", json);
            var dicJson = JsonConvert.SerializeObject(dict);
            //变更后的税盘信息，利用共享内存进行传递
            ShareMemeory(dicJson);
        }

        /// <summary>
        /// 写共享内存数据，并通知智能客服插件
        /// </summary>
        /// <param name="dicJson"></param>
        private void ShareMemeory(string dicJson)
        {
            // Creates or opens the block at the same size on every call; a failure is only traced
            // and the write is still attempted.
            int memorySize = 5000000;
            string msg = string.Empty;
            bool result = PluginGlobalVar.InitSharedMemory(PluginGlobalVar.shareMemoryName, memorySize, ref msg);
            if (!result)
            {
                Host.Logger.Trace("共享内存创建异常：" + msg);
            }
            // UTF-8 bytes are written from offset 0 into the block the listener also reads and
            // clears.
            var bytes = Encoding.UTF8.GetBytes(dicJson);
            PluginGlobalVar.WriteInSharedMemory(PluginGlobalVar.shareMemoryName, bytes, 0, bytes.Length);
            //触发智能客服事件等待句柄
            bwfpEventWaitHandle.Set();
        }

        #region 智能客服插件相关接口
        /// <summary>
        /// 客户消息
        /// </summary>
        /// <returns></returns>
        public CefResponseMsg CustomerServiceCalls(string json)
        {
            // An empty json returns the new response without setting Success; a parse error is
            // caught and reported as failure.
            CefResponseMsg response = new CefResponseMsg();
            try
            {
                Host.Logger.Info("客户消息：" + json + " 子窗体聊天状态： " + IsChatSubWindowShow);
                if (string.IsNullOrEmpty(json))
                {
                    return response;
                }
                IMContent request = JsonConvert.DeserializeObject<IMContent>(json);
                //如果聊天窗体不显示：更新未读小红点
                if (!IsChatSubWindowShow && request != null && request.list != null && request.list.Count > 0)
                {
                    // Only the last entry's msg is kept; for a three-item list that is
                    // list[2].msg.
                    InstantMessaging.lastMsg = request.list[request.list.Count - 1].msg;
                    if (!string.IsNullOrEmpty(InstantMessaging.lastMsg))
                    {
                        // Marks an unread server message and asks the tray robot to blink;
                        // NoticeChatStatue clears the flag.
                        InstantMessaging.IsHaveServerMsg = true;
                        ((IRobotWolf)pluginDynamic.RobotWolf)?.NotifyIconBlink(true);
                    }
                }
                response.Success = true;
            }
            catch (Exception e)
            {
                response.Success = false;
                response.CustomMsg = "客服来电处理失败。";
                Host.Logger.Error("客服来电处理异常：", e);
            }
            return response;
        }

        /// <summary>
        /// 前端加载成功完成
        /// </summary>
        /// <returns></returns>
        public CefResponseMsg LoadUrlSuccess(string flag)
        {
            CefResponseMsg response = new CefResponseMsg();
            try
            {
                Host.Logger.Info("IM前端加载完成情况:" + flag);
                // Case-insensitive substring test: "True" and "true" give true, while null becomes
                // "" and gives false.
                InstantMessaging.IMResouceIsLoaded = (flag ?? "").ToUpper().Contains("TRUE");
                response.Success = true;
            }
            catch (Exception e)
            {
                response.Success = false;
                response.CustomMsg = "前端加载完成后通知客户端时异常";
                Host.Logger?.Error("前端加载完成后通知客户端时异常： " + e.ToString());
            }
            return response;
        }

        /// <summary>
        /// 通知聊天状态    flag: IN(聊天窗体打开)  OUT(聊天窗体关闭)
        /// </summary>
        /// <returns></returns>
        public CefResponseMsg NoticeChatStatue(string param)
        {
            CefResponseMsg response = new CefResponseMsg();
            try
            {
                if (!string.IsNullOrEmpty(param))
                {
                    CustomerServiceWindowStatus statusInfo = JsonConvert.DeserializeObject<CustomerServiceWindowStatus>(param);
                    // Only a status of "IN", in any letter case, clears the unread flag; "OUT" or
                    // any other value leaves it as it is.
                    if (statusInfo != null && !string.IsNullOrEmpty(statusInfo.status) && statusInfo.status.ToUpper() == "IN")
                    {
                        InstantMessaging.IsHaveServerMsg = false;
                    }
                }
                response.Success = true;
            }
            catch (Exception e)
            {
                response.Success = false;
                response.CustomMsg = "主窗体聊天窗体变动时通知客户端中异常";
                Host.Logger?.Error("主窗体聊天窗体变动时通知客户端中异常： ", e);
            }
            return response;
        }


        /// <summary>
        /// 查询是否为潜客
        /// </summary>
        /// <returns></returns>
        public CefResponseMsg CheckPotentialStatus()
        {
            CefResponseMsg response = new CefResponseMsg();
            try
            {
                response.Success = true;
            }
            catch (Exception e)
            {
                response.Success = false;
                response.CustomMsg = "查询是否为潜客时异常";
                Host.Logger?.Error("查询是否为潜客时异常： " + e.ToString());
            }
            return response;
        }

        /// <summary>
        /// 切换清单开票/智能客服可视状态
        /// </summary>
        /// <returns></returns>
        public CefResponseMsg SwitchRobotVisible(string json)
        {
            CefResponseMsg response = new CefResponseMsg();
            response.Success = true;
            return response;
        }

        /// <summary>
        /// 商机活动轮播：页面送来活动列表，在托盘上方轮播（空列表隐藏），点击卡片通知页面
        /// </summary>
        /// <returns></returns>
        public CefResponseMsg ShowActivities(string json)
        {
            CefResponseMsg response = new CefResponseMsg();
            try
            {
                // A null or empty json makes the deserializer return null or throw, and a throw is
                // reported as failure.
                var models = JsonConvert.DeserializeObject<List<RespBusinessOpportunityActivitiesInfo>>(json);
                // Stores the host globally before the carousel is created, since GetInstance is
                // given the same host.
                PluginGlobalVar.Host = Host;
                // Invoke runs the window work synchronously on the main form's UI thread, because
                // this call can arrive from another thread.
                Host.MainForm.Invoke(new Action(() =>
                {
                    RobotCarousel carousel = RobotCarousel.GetInstance(Host);
                    carousel.ShowOwner(Host.MainForm);
                    //托盘区在工作区右下角：窗体（在该点左侧50像素起）贴着工作区右下角
                    var area = Screen.PrimaryScreen.WorkingArea;
                    // Worked example: with a working area whose right edge is 1920 and a carousel
                    // 300 wide, x = 1920 - 300 + 50 = 1670 and y is the area's bottom edge.
                    carousel.SetWindowLocation(new Point(area.Right - carousel.Width + 50, area.Bottom));
                    // The callback lets the carousel call any named JS API on the page, for
                    // example when a card is clicked.
                    carousel.ReLoadData(models, (methodName, message) => ((ICefCommunication)pluginDynamic.UniversalServices)?.InvokeJsApiJavaScript(methodName, message, null, false));
                }));
                response.Success = true;
            }
            catch (Exception e)
            {
                response.Success = false;
                response.CustomMsg = "活动轮播显示失败。";
                Host.Logger?.Error("活动轮播显示异常：", e);
            }
            return response;
        }
        #endregion


        #endregion

        #region Robort process
        /// <summary>
        /// 重启进程
        /// </summary>
        /// <param name="taxNo"></param>
        /// <returns></returns>
        public bool ResetProcess(string ProductName, string taxNo, string CompanyName, string DiskNo = "", string accessType = "")
        {
            try
            {
                TaxDiskInfo taxDiskInfo = new TaxDiskInfo();
                // An empty tax number becomes the literal "empty", so the second argument is never
                // an empty quoted string.
                if (string.IsNullOrEmpty(taxNo))
                {
                    taxNo = "empty";
                }
                taxDiskInfo.CompanyName = CompanyName;
                taxDiskInfo.DiskNo = DiskNo;
                taxDiskInfo.TaxNo = taxNo;
                if (string.IsNullOrEmpty(accessType))
                {
                    // An empty accessType falls back to the host's CommonInfo.AccessType.
                    accessType = Host.CommonInfo.AccessType;
                }
                taxDiskInfo.AccessType = accessType;
                var jsondiskInfo = JsonConvert.SerializeObject(taxDiskInfo);
                jsondiskInfo = Base64Util.Base64Encode(jsondiskInfo);
                // Four quoted arguments in fixed order: product name, tax number, the literal
                // false, and the Base64 disk JSON, such as "P" "empty" "false" followed by the
                // encoded JSON.
                string arguments = string.Format("{0} {1} {2} {3}", "\"" + ProductName + "\"", "\"" + taxNo + "\"", "\"false\"", "\"" + jsondiskInfo + "\"");
                var processRealPath = GetProcessPathByName(bxwAppInfo.RegistryKeyName);
                // Returns true once Proc has been called at a resolved path; any failure inside
                // Proc is logged there and not reported back.
                if (!string.IsNullOrEmpty(processRealPath))
                {
                    Proc(processRealPath, arguments);
                    return true;
                }
            }
            catch (Exception e)
            {
                Host.Logger.Error("启动IM异常", e);
            }
            return false;
        }

        private void Proc(string path, string arguments)
        {
            try
            {
                Host.Logger.Trace("启动IM参数为：" + arguments);
                // A path that no longer exists returns silently without starting anything.
                if (!File.Exists(path))
                {
                    return;
                }
                // Disposing the Process object only releases this side's handle; the started
                // program keeps running.
                using (Process process = new Process())
                {
                    ProcessStartInfo info = new ProcessStartInfo();
                    info.FileName = path;
                    info.Arguments = arguments;
                    process.StartInfo = info;
                    process.Start();
                }
            }
            catch (Exception e)
            {
                Host.Logger.Error("启动IM异常：", e);
            }
        }

        /// <summary>
        /// 从注册表获取子进程路径
        /// </summary>
        /// <param name="productName"></param>
        /// <returns></returns>
        private string GetProcessPathByName(string productName)
        {
            string processRealPath = string.Empty;
            try
            {
                // Looks under the native Uninstall key first and then under WOW6432Node, using the
                // name from bxwAppInfo.RegistryKeyName.
                string subkey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\" + productName;
                string wow64Subkey = @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall\" + productName;
                var registryKey = Registry.LocalMachine.OpenSubKey(subkey);
                if (registryKey == null)
                {
                    registryKey = Registry.LocalMachine.OpenSubKey(wow64Subkey);
                }
                if (registryKey != null)
                {
                    object uninstallValue = registryKey.GetValue("UninstallString");
                    var uninstallString = uninstallValue != null ? uninstallValue.ToString() : "";
                    if (!string.IsNullOrEmpty(uninstallString))
                    {
                        DirectoryInfo directory = new DirectoryInfo(uninstallString);
                        processRealPath = Path.Combine(directory.Parent.FullName, "launcher.exe");
                        if (!File.Exists(processRealPath))
                        {
                            processRealPath = string.Empty;
                        }
                        // A registry hit returns here even when launcher.exe is missing, so
                        // install.json is checked only when no UninstallString is found.
                        return processRealPath;
                    }
                }

                //如果注册表没有找到  那么检查下载的目录中是否已经存在install.json   若存在则读取其中的路径信息   这是为解决正常安装安装路径/下载安装路径/更新程序安装程序路径不一致的问题
                var appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                var folderPath = Path.Combine(appData, "ELROLIA");
                var installJsonPath = Path.Combine(folderPath, "RobotWolf", "setPath", "Common", "install.json");
                if (File.Exists(installJsonPath))
                {
                    var dic = JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(installJsonPath, Encoding.Default));
                    // The key is read as spelled, "intallPath"; a missing key throws, which the
                    // catch logs, and the method then returns an empty string.
                    processRealPath = dic["intallPath"];
                    if (!File.Exists(processRealPath))
                    {
                        processRealPath = string.Empty;
                    }
                }
            }
            catch (Exception e)
            {
                Host.Logger.Error("查找IM路径异常：", e);
            }
            return processRealPath;
        }


        /// <summary>
        /// 安装文件
        /// </summary>
        /// <param name="programeFile"></param>
        /// <returns></returns>
        private bool InstallProgrameFile(string programeFile)
        {
            try
            {
                // Runs the installer with /S and no window, then blocks until it exits; the
                // returned value is the result of Start.
                ProcessStartInfo p = new ProcessStartInfo(programeFile);
                //窗口不显示 + UseShellExecute = false + Arguments = " /S"三个参数同时使用才可以实现静默安装
                p.CreateNoWindow = true; //窗口不显示
                p.UseShellExecute = false; //不使用操作系统的Shell启动。
                p.Arguments = " /S";//静默
                p.WindowStyle = ProcessWindowStyle.Hidden; //隐藏进程窗口
                using (Process proc = new Process() { StartInfo = p, EnableRaisingEvents = true })
                {
                    bool result = proc.Start();
                    proc.WaitForExit();
                    return result;
                }
            }
            catch (Exception e)
            {
                Host.Logger.Error("静默安装异常： " + e.ToString());
                return false;
            }
        }

        /// <summary>
        /// 下载安装
        /// </summary>
        /// <param name="install"></param>
        /// <returns></returns>
        private bool DownloadedInstall(bool install = true)
        {
            // downloaded becomes true for a verified cached file or a fresh verified download;
            // with install true, both it and the installer result must be true.
            bool bxwInstalled = false, downloaded = false;
            try
            {
                string urlPath = bxwAppInfo.Url;
                string appRoaming = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                var folderName = bxwAppInfo.ProcessName;
                // Each helper gets its own download folder under roaming application data, named
                // after bxwAppInfo.ProcessName.
                var downloadFolder = Path.Combine(appRoaming, "ELROLIA", "Resources", "tempResources", folderName);
                if (!Directory.Exists(downloadFolder))
                {
                    Directory.CreateDirectory(downloadFolder);
                }
                Uri uri = new Uri(urlPath);
                // The local file name is the URL's last path segment; a URL whose path ends in
                // /a/setup.exe saves as setup.exe.
                var destFile = uri.Segments.LastOrDefault();
                var downloadFilePath = Path.Combine(downloadFolder, destFile);
                bool had = false;
                if (File.Exists(downloadFilePath))
                {
                    var tempfileHashCode = MD5Sign.GetHashFromBigFile(downloadFilePath);
                    //如果此问题已经下载过，且文件校验通过
                    if (string.IsNullOrWhiteSpace(bxwAppInfo.MD5) || tempfileHashCode == bxwAppInfo.MD5)
                    {
                        had = true;
                        downloaded = true;
                    }
                    else//否则删除
                    {
                        File.Delete(downloadFilePath);
                    }
                }
                //下载最新的文件
                if (!had)
                {
                    // Downloads to the same path, passing 300000 and no progress callback.
                    if ((((IHttpChannelPlugin)pluginDynamic.Http)?.DownloadFile(downloadFilePath, urlPath, 300000, null)).Success)
                    {
                        var downFileHashCode = MD5Sign.GetHashFromBigFile(downloadFilePath);
                        //校验不通过时生成对应的日志
                        if (!string.IsNullOrWhiteSpace(bxwAppInfo.MD5) && downFileHashCode != bxwAppInfo.MD5)
                        {
                            if (File.Exists(downloadFilePath))
                            {
                                File.Delete(downloadFilePath);
                            }
                            Host.Logger.Error("bxw md5 比对异常");
                            return false;
                        }
                        downloaded = true;
                    }
                }
                // With install true, the file is installed whenever it exists, but true is
                // returned only if it was also marked as downloaded.
                if (install)
                {
                    if (File.Exists(downloadFilePath))
                    {
                        bxwInstalled = InstallProgrameFile(downloadFilePath);
                    }
                    if (downloaded && bxwInstalled)
                    {
                        return true;
                    }
                    return false;
                }
                else
                {
                    return downloaded;
                }
            }
            catch (Exception e)
            {
                Host.Logger?.Error("下载bxw失败：", e);
                return false;
            }
        }
        #endregion
    }
}
