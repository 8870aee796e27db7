/*
 * Hosts the electronic-invoice client inside a Cef/NanUI browser window and answers the calls its
 * web front end makes, most of which return a CefResponseMsg. GetCefForm or GetCefWindow first
 * creates the browser core on demand through CefCore and publishes the window on Host. They then
 * call InitControl, which sizes the window, attaches the Load and SizeChanged handlers, builds the
 * tray icon and starts background registry, shortcut and helper-process work. The Load handler
 * starts further background tasks for the tax number, resources, the consent popup and icon
 * cleanup. Window show, hide, minimize and maximize requests are mostly marshalled onto the UI
 * thread through Host.MainForm, and showing the window always waits for protocol consent. Static
 * fields such as WinSetting and resouceIsLoad carry state between the login handler, the front-end
 * callbacks and the navigation code.
 */
using GALDALIA.BaseForm.Core;
using GALDALIA.Basic.Util;
using GALDALIA.Basic.Util.Helper;
using GALDALIA.Basic.Util.Utils;
using GALDALIA.Cef.Core.Interface;
using GALDALIA.NanUI.Core;
using GALDALIA.Plugin.Core;
using GALDALIA.Plugin.Core.Interface;
using GALDALIA.Plugin.Entity;
using GALDALIA.Plugin.Entity.CefModel;
using GALDALIA.Plugin.Entity.IM;
using GALDALIA.Plugin.Entity.NetworkChannel;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Windows.Forms;
using GALDALIA.ElectronInvoice.Plugin.Common;
using System.Collections.Generic;
using GALDALIA.ElectronInvoice.Plugin.SysWindows;
using GALDALIA.ElectronInvoice.Plugin.ViewModels;
using GALDALIA.ElectronInvoice.Plugin.Models;
using GALDALIA.Plugin.Entity.ElectronInvoice;
using Microsoft.Win32;
using GALDALIA.Plugin.Entity.InvoiceData;
using GALDALIA.Plugin.Entity.Init;
using GALDALIA.Plugin.Entity.BuriedPoint;
using GALDALIA.Plugin.Entity.EInvoice;
using GALDALIA.Plugin.Entity.CommonEnums;

namespace GALDALIA.ElectronInvoice.Plugin
{
    /// <summary>
    /// The export name is the same string this class later uses as its cache key and user-config
    /// plugin key.
    /// </summary>
    [PluginExport(Name = "ElectronInvoice", Sort = 0, State = PluginState.Enabled)]
    public class MainForm : WindowPluginBase, IElectronInvoice, ICefForm
    {
        /// <summary>
        /// 软件主页引导视频标识
        /// </summary>
        public static string videoGuide = System.Guid.NewGuid().ToString("N");

        /// <summary>
        /// 税局网站查询窗口Id
        /// </summary>
        public static string taxWebWindow = System.Guid.NewGuid().ToString("N");
        /// <summary>
        /// Backing field for the lazily built core. ShowCurrentWindow and MaxOrNormalForm read this
        /// field directly rather than the CefCore property, so they depend on CefCore having been
        /// read first, which GetCefForm and GetCefWindow both do.
        /// </summary>
        private CefNanUICore cefCore;

        /// <summary>
        /// 福利配置
        /// </summary>
        public static SuspensionWinSetting WinSetting { get; set; }

        /// <summary>
        /// 展示的福利图片
        /// </summary>
        public static Image expandImage = null;

        /// <summary>
        /// 是否加载完成
        /// </summary>
        public static bool resouceIsLoad = false;

        /// <summary>
        /// 是否全屏
        /// </summary>
        public static bool isFullScreen = true;

        /// <summary>
        /// 获取Cef主窗体
        /// </summary>
        /// <returns></returns>
        public ICefWindow GetCefWindow()
        {
            // Reading CefCore here builds the core on first use. The window is published on Host
            // before InitControl runs because SetFormSize, called from InitControl, sizes
            // Host.MainForm rather than its own argument.
            var window = CefCore.GetCefWindow();
            Host.CefWindow = CefCore.CefWindow;
            Host.MainForm = window;
            Host.CefMainFormName = PluginName;
            // PluginName becomes the name of both the host's main Cef form and the core, so later
            // lookups by name find this plugin.
            Host.CefMainFormName = CefCore.PluginName = PluginName;
            InitControl(window);
            // Exposes this plugin instance through PluginGlobalVar.AppForm.
            PluginGlobalVar.AppForm = this;
            // Unlike GetCefForm, this returns the core's Cef window wrapper rather than the
            // WinForms form; the setup above is otherwise the same.
            return CefCore.CefWindow;
        }

        /// <summary>
        /// cef 核心管理对象
        /// </summary>
        public CefNanUICore CefCore
        {
            get
            {
                // The core is created only once per instance; every later read returns the same
                // object.
                if (cefCore == null)
                {
                    cefCore = new CefNanUICore(Host);
                    // The local cache under the ElectronInvoice key is cleared only when the core
                    // is first built, so repeated property reads do not wipe it again.
                    cefCore?.ClearLocalCacheFile("ElectronInvoice");
                }

                return cefCore;
            }
        }

        /// <summary>
        /// 获取Cef主窗体
        /// </summary>
        /// <returns></returns>
        public Form GetCefForm()
        {
            // Same publishing and InitControl sequence as GetCefWindow; this variant hands back
            // the Form itself.
            var window = CefCore.GetCefWindow();
            Host.CefWindow = CefCore.CefWindow;
            Host.MainForm = window;
            Host.CefMainFormName = PluginName;
            Host.CefMainFormName = CefCore.PluginName = PluginName;
            InitControl(window);
            PluginGlobalVar.AppForm = this;
            return window;
        }

        /// <summary>
        /// 根据屏幕分辨率设置主窗体大小
        /// </summary>
        /// <param name="window"></param>
        /// <param name="old"></param>
        /// <param name="full"></param>
        protected override void SetFormSize(Form window, bool old = true, bool full = false)
        {
            // Scale factors are relative to the 96 DPI baseline, so at 144 DPI both come out as
            // 1.5.
            float scaleX = ResolutionHelper.DpiX / 96f;
            float scaleY = ResolutionHelper.DpiY / 96f;
            // Size source order: GetMasterWinSize for the current scale, then
            // Host.AppInfo.MasterWinSize, then a fixed 1024x680 if neither exists.
            var winSize = GetMasterWinSize(scaleX);
            if (winSize == null)
            {
                winSize = Host.AppInfo.MasterWinSize;
            }
            int width = winSize == null ? 1024 : winSize.Width;
            int height = winSize == null ? 680 : winSize.Height;
            // In the local running environment the local size replaces whatever was chosen above,
            // falling back to 1024x680 when it is null.
            if (Host.AppInfo.RunningEnvironmentType == RunningEnvironment.Local)
            {
                var localSize = Host.AppInfo.LocalMasterWinSize;
                width = localSize == null ? 1024 : localSize.Width;
                height = localSize == null ? 680 : localSize.Height;
            }
            // The working area excludes the taskbar, so the window is capped to the usable screen
            // rather than the full monitor.
            int screenWidth = Screen.PrimaryScreen.WorkingArea.Width;
            int screenHeight = Screen.PrimaryScreen.WorkingArea.Height;
            // With old set, the screen bounds and the window are scaled alike: a 1280x680 working
            // area and 1024x680 window at 1.5 become 1920x1020 and 1536x1020, which fit. Without
            // it only the window grows to 1536x1020 and is then clamped below to 1280x680.
            if (old)
            {
                screenWidth = (int)(screenWidth * scaleX);
                screenHeight = (int)(screenHeight * scaleY);
                width = (int)(width * scaleX);
                height = (int)(height * scaleY);
            }
            else
            {
                width = (int)(scaleX * width);
                height = (int)(scaleY * height);
            }
            // Full mode ignores the configured size, uses the whole scaled working area and pins
            // the window to the top-left corner.
            if (full)
            {
                width = screenWidth;
                height = screenHeight;
                window.Location = new Point(0, 0);
            }
            // Clamp so the window never exceeds the screen bounds computed above, whichever branch
            // ran.
            if (width > screenWidth)
            {
                width = screenWidth;
            }
            if (height > screenHeight)
            {
                height = screenHeight;
            }
            // The maximum size is also capped to the same bounds, so later user resizing or
            // maximizing cannot exceed them.
            window.MaximumSize = new Size(screenWidth, screenHeight);
            window.Width = width;
            window.Height = height;
            // SystemInfo runs after the final size has been applied.
            SystemInfo();
        }

        /// <summary>
        /// 主窗体加载
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MainForm_Load(object sender, EventArgs e)
        {
            // isLoaded makes the body run once per instance even if Load fires again or the
            // handler was attached by more than one GetCefForm or GetCefWindow call.
            if (isLoaded)
            {
                return;
            }
            isLoaded = true;
            // Only the current user's desktop copy of this shortcut is removed here; DeleteLastLnk
            // also covers the public desktop.
            DeleteUserLastLnk("示例发票.lnk");
            try
            {
                // Certificate and the device monitor start synchronously on the UI thread before
                // any of the background tasks below are queued.
                Certificate();
                ((ILoginPage)pluginDynamic.LoginPage)?.InitDeviceMonitor();
                // The four tasks below are independent and have no ordering between them. Each one
                // catches and logs its own exceptions, because nothing awaits or observes the
                // tasks.
                Task.Factory.StartNew(() =>
                {
                    try
                    {
                        IConfigsManagerPlugin sysConfigs = pluginDynamic.SysConfigsManager;
                        // The config flag is off unless its text equals TRUE ignoring case; a
                        // missing or empty value counts as off.
                        var writeLauncherPath = sysConfigs.ReadConfigValueByPath<string>("Init", "IconConfig", "$.WiritLaucherPath");
                        if (!string.IsNullOrEmpty(writeLauncherPath) && writeLauncherPath.ToUpper() == "TRUE")
                        {
                            WiritLaucherPath();
                        }
                        // When no tax number has been remembered, it is taken from the environment
                        // checker's disk info. If InvoiceSoftInfo itself is null, the assignment
                        // throws and the catch logs it.
                        if (string.IsNullOrEmpty(Host.InvoiceSoftInfo?.LastSoftTaxInfo?.TaxNo))
                        {
                            KpSoftDiskInfo diskInfo = ((IEnvironmentChecker)pluginDynamic.ENVCheckerUtil)?.GetdiskInfo();
                            Host.InvoiceSoftInfo.LastSoftTaxInfo = diskInfo;
                        }
                        // The launch event is posted only once a tax number is known, whether it
                        // was remembered or just read.
                        if (!string.IsNullOrEmpty(Host.InvoiceSoftInfo?.LastSoftTaxInfo?.TaxNo))
                        {
                            ((IBuriedPoint)pluginDynamic.BuriedPoint)?.PostBuriedPointInfo(ClickEventEnum.ClientLaunchTaxNo, Host.InvoiceSoftInfo?.LastSoftTaxInfo?.TaxNo, "");
                        }
                    }
                    catch (Exception ex)
                    {
                        Host.Logger.Error("获取税号异常：", ex);
                    }
                });
                Task.Factory.StartNew(() =>
                {
                    try
                    {
                        // Order within this task: inject the main actions, register Cef resources,
                        // then decide the window state from consent, then bring up the IM robot
                        // window.
                        InjectionMainAction();
                        CefCore.InitAndRegesitedCefResources("");
                        InitWindowState();
                        ShowRobotWindow();
                    }
                    catch (Exception ex)
                    {
                        Host.Logger.Error("界面加载异常：", ex);
                    }
                });
                Task.Factory.StartNew(() =>
                {
                    try
                    {
                        var protocolInfo = ((IInitializerPlugin)pluginDynamic?.Init)?.GetProtocolInfo();
                        // Consent already given (IsEmpower true) skips the popup; a null protocol
                        // info or IsEmpower false goes on to the ad popup.
                        if (protocolInfo != null && protocolInfo.IsEmpower == true)
                        {
                            return;
                        }
                        TipProcotolWindow();
                    }
                    catch (Exception ex)
                    {
                        Host.Logger?.Error("协议广告弹框异常：", ex);
                    }
                });
                Task.Factory.StartNew(() =>
                {
                    try
                    {
                        // This cleanup is skipped for the NewPHandPOSTool startup source;
                        // otherwise the same IsDeleteIcon flag that InitControl reads triggers
                        // KillSoft.
                        if (Host.SoftwareStartupSource != StartupSource.NewPHandPOSTool)
                        {
                            IConfigsManagerPlugin sysConfigs = pluginDynamic.SysConfigsManager;
                            var deleteIcon = sysConfigs.ReadConfigValueByPath<string>("Init", "IconConfig", "$.IsDeleteIcon");
                            if (!string.IsNullOrEmpty(deleteIcon) && deleteIcon.ToUpper() == "TRUE")
                            {
                                IEnvironmentChecker envChecker = pluginDynamic.ENVCheckerUtil;
                                envChecker.KillSoft();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Host.Logger.Error("软件程序处理异常：", ex);
                    }
                });
            }
            catch (Exception ex)
            {
                Host.Logger?.Error("窗体加载错误：", ex);
            }
        }

        /// <summary>
        /// 根据协议签署情况初始化窗体状态
        /// </summary>
        private void InitWindowState()
        {
            try
            {
                IInitializerPlugin initPlugin = pluginDynamic.Init;
                // Protocol info is loaded from the registry first so that GetProtocolInfo below
                // sees the stored consent.
                initPlugin.SetProtocolInfoByRegistry();
                // Embedded startups are treated as consented by overwriting the protocol info with
                // IsEmpower true, which also lets ShowMainForm show the window later.
                if (Host.SoftwareStartupSource == StartupSource.Embedded)
                {
                    var empowerInfo = new EInvoiceProtocolInfo();
                    empowerInfo.IsEmpower = true;
                    initPlugin.SetProtocolInfo(empowerInfo);
                }
                else
                {
                    var protocolInfo = initPlugin.GetProtocolInfo();
                    // Without consent the window is hidden and removed from the taskbar;
                    // ShowMainForm refuses to show it again until consent is recorded.
                    if (protocolInfo == null || protocolInfo.IsEmpower == false)
                    {
                        SalfMinimizedForm(false);
                    }
                }
            }
            catch (Exception ex)
            {
                // Consent that cannot be read counts as missing, so the window is hidden as well.
                Host.Logger?.Error("协议签署情况读取异常：", ex);
                if (Host.SoftwareStartupSource != StartupSource.Embedded)
                {
                    SalfMinimizedForm(false);
                }
            }
        }

        /// <summary>
        /// 协议广告弹框
        /// </summary>
        private void TipProcotolWindow()
        {
            try
            {
                // Tax number precedence: the live tax disk first, then the last remembered
                // software tax number, otherwise empty, which ends the flow with no request.
                string taxNo = !string.IsNullOrEmpty(Host.TaxDiskInfo?.TaxNo) ? Host.TaxDiskInfo?.TaxNo : !string.IsNullOrEmpty(Host.InvoiceSoftInfo?.LastSoftTaxInfo?.TaxNo) ? Host.InvoiceSoftInfo?.LastSoftTaxInfo?.TaxNo : "";
                if (string.IsNullOrEmpty(taxNo))
                {
                    return;
                }
                ReqProcotolAd req = new ReqProcotolAd();
                req.TaxNo = taxNo;
                req.DiskNo = Host.TaxDiskInfo?.DiskNo;
                req.ProductName = Host.AppInfo.ProductName;
                req.Version = Host.AppInfo.CurrentVersion;
                // The ad request carries the tax number, disk number, product name and current
                // version.
                PostResultModel result = ((IEInvoiceService)pluginDynamic.HttpServices)?.GetProcotolAdInfo(req);
                if (result.Success)
                {
                    // The untyped Model is round-tripped through JSON to turn it into a typed list
                    // of ads; the raw text is logged first.
                    var resStr = JsonConvert.SerializeObject(result.Model);
                    Host.Logger.Info("授权报文：" + resStr);
                    var adList = JsonConvert.DeserializeObject<List<RespProcotolAdInfo>>(resStr);
                    ((IBuriedPoint)pluginDynamic.BuriedPoint)?.PostBuriedPointInfo(ClickEventEnum.ProtocolAdPopup, adList, "");
                    // Only the first ad in the list is shown, and nothing is shown for an empty
                    // list.
                    var mdoel = adList?.FirstOrDefault();
                    // This runs on a background thread, so the form is checked for existence and
                    // disposal before Invoke marshals the popup onto the UI thread.
                    if (mdoel != null && Host.MainForm != null && !Host.MainForm.IsDisposed)
                    {
                        Host.MainForm.Invoke(new Action(() =>
                        {
                            ((IPopupWindowPlugin)pluginDynamic.PopupWindowUtil)?.PopupWindowTask(mdoel);
                        }));
                    }
                }
            }
            catch (Exception ex)
            {
                Host.Logger.Error("协议弹框流程异常：", ex);
            }
        }

        /// <summary>
        /// 显示机器人窗口
        /// </summary>
        private void ShowRobotWindow()
        {
            IInstantMessaging im = pluginDynamic.IM;
            // Init(true, true) runs before the login-notify switch; when no IM plugin is available
            // nothing else happens.
            im?.Init(true, true);
            if (im == null)
            {
                return;
            }
            im.SwitchLoginNotifyIMWindow();
        }

        /// <summary>
        /// 装载Form的组件
        /// </summary>
        /// <param name="mianForm"></param>
        protected void InitControl(Form mianForm)
        {
            // Designer-style defaults. The 1000x800 client size is replaced moments later by
            // SetFormSize.
            mianForm.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            mianForm.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            mianForm.BackColor = System.Drawing.Color.White;
            mianForm.ClientSize = new System.Drawing.Size(1000, 800);
            mianForm.Name = "MainForm";
            mianForm.FormBorderStyle = FormBorderStyle.None;
            mianForm.StartPosition = FormStartPosition.CenterScreen;
            mianForm.Text = Host.AppInfo.AppName;
            // The Load and SizeChanged handlers are attached on every InitControl call;
            // MainForm_Load guards itself with isLoaded.
            mianForm.Load += MainForm_Load;
            mianForm.SizeChanged += MainForm_SizeChanged;
            SetFormSize(Host.MainForm, CefCore.CefWindow.IsNanUI6); //isOld判断主窗口大小人所的配置项来源
            InitForm(mianForm);
            InitialNotifyIcon(mianForm);
            // Registry, shortcut and helper-process work runs in the background so it does not
            // delay the window; any failure is only logged.
            Task.Factory.StartNew(() =>
            {
                try
                {
                    //快捷方式修复辅助软件
                    string assistSoftName = "protect.exe";
                    // The helper executable lives in the parent of the application base directory,
                    // next to launcher.exe and uninst.exe.
                    System.IO.DirectoryInfo theFolder = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
                    string protectFile = Path.Combine(theFolder.Parent.FullName, assistSoftName);
                    // The NewPHandPOSToolShadow startup source takes the removal path in the else
                    // branch; every other source registers and maintains the helper.
                    if (Host.SoftwareStartupSource != StartupSource.NewPHandPOSToolShadow)
                    {
                        //写入开机自启注册表
                        WriteRegInfo();
                        IConfigsManagerPlugin sysConfigs = pluginDynamic.SysConfigsManager;
                        var deleteIcon = sysConfigs.ReadConfigValueByPath<string>("Init", "IconConfig", "$.IsDeleteIcon");
                        if (!string.IsNullOrEmpty(deleteIcon) && deleteIcon.ToUpper() == "TRUE")
                        {
                            // A missing helper is first copied from AddIns\Third, when that source
                            // copy exists.
                            if (!File.Exists(protectFile))
                            {
                                string sourceFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AddIns", "Third", assistSoftName);
                                if (File.Exists(sourceFile))
                                {
                                    File.Copy(sourceFile, protectFile, true);
                                }
                            }
                            if (File.Exists(protectFile))
                            {
                                string sourceFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AddIns", "Third", assistSoftName);
                                //判断是否是最新程序
                                if (File.Exists(sourceFile) && MD5Sign.GetMD5HashFromFile(sourceFile) != MD5Sign.GetMD5HashFromFile(protectFile))
                                {
                                    ProcessUtil.FindAndKillProcessByUpperNameAll("PROTECT");
                                    System.Threading.Thread.Sleep(2 * 1000);
                                    File.Copy(sourceFile, protectFile, true);
                                }
                                // The helper is registered for auto-start under the name protect
                                // once the file is in place.
                                SetLaunch.SetAutoStart(true, "protect", protectFile); //辅助软件写入开机自启
                            }
                            ProcessUtil.StartAppExe(protectFile); //启动辅助软件
                        }
                    }
                    else
                    {
                        //卸载
                        SetLaunch.SetAutoStart(false, "protect", protectFile); //辅助软件删除自启
                        // Removal path: both the helper's and the client's auto-start entries are
                        // cleared and the shortcut is deleted from both desktops.
                        SetLaunch.SetMeStart(Host.AppInfo?.ProductName, false);//客户端删除自启
                        DeleteLastLnk("示例发票.lnk");
                    }
                }
                catch (Exception ex)
                {
                    Host.Logger?.Error("reg exception : " + ex.ToString());
                }
            });
        }

        /// <summary>
        /// 创建全电开票软件的快捷方式
        /// </summary>
        private void CreateLnk()
        {
            try
            {
                // Shortcut creation is skipped for the NewPHandPOSToolShadow source, matching the
                // removal path in InitControl.
                if (Host.SoftwareStartupSource != StartupSource.NewPHandPOSToolShadow) // 非卸载情况
                {
                    //创建快捷方式
                    System.IO.DirectoryInfo theFolder = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
                    string virtualInstallFolder = theFolder.Parent.FullName; //当前程序上级目录
                    // The shortcut goes on the all-users desktop and is named after the
                    // application name, so a rename of the app produces a new shortcut.
                    string strDesktopPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonDesktopDirectory), string.Format("{0}.lnk", Host.AppInfo.AppName));
                    FileInfo deskTopInfo = new FileInfo(strDesktopPath);
                    //给所有用户生成桌面快捷方式
                    if (!deskTopInfo.Exists)
                    {
                        // The shortcut targets launcher.exe in the parent folder, with that folder
                        // as its working directory and the theme's tray icon as its icon.
                        string targetPath = Path.Combine(virtualInstallFolder, "launcher.exe");
                        string workPath = virtualInstallFolder;
                        string iconPath = Path.GetFullPath(Host.CurrentThemeInfo.TrayIcon);
                        ShortcutHelper.CreateShortcut(strDesktopPath, targetPath, workPath, iconPath);
                    }
                }
            }
            catch (Exception)
            {
            }
        }


        /// <summary>
        /// 删除上次启动的快捷方式
        /// </summary>
        /// <param name="lnkName"></param>
        private void DeleteLastLnk(string lnkName)
        {
            try
            {
                //存储在桌面上的路径
                var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), lnkName);
                FileInfo deskTopInfo = new FileInfo(path);
                if (deskTopInfo.Exists)
                {
                    deskTopInfo.Delete();
                }

                //公共桌面
                FileInfo pubInfo = new FileInfo(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonDesktopDirectory), lnkName));
                if (pubInfo.Exists)
                {
                    pubInfo.Delete();
                }
            }
            catch (Exception)
            {
            }

        }

        /// <summary>
        /// 删除用户下面的快捷方式
        /// </summary>
        private void DeleteUserLastLnk(string lnkName)
        {
            try
            {
                //存储在桌面上的路径
                var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), lnkName);

                FileInfo deskTopInfo = new FileInfo(path);
                if (deskTopInfo.Exists)
                {
                    deskTopInfo.Delete();
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// 初始化托盘
        /// </summary>
        /// <param name="mianForm"></param>
        private void InitialNotifyIcon(Form mianForm)
        {
            // The container is always new, because the local starts as null; it owns the context
            // menu created below.
            IContainer components = null;
            if (components == null)
            {
                components = new Container();
            }
            // The tray tooltip falls back to the application name when no separate tray text is
            // configured.
            var text = string.IsNullOrEmpty(Host.AppInfo.NotifyIconText) ? Host.AppInfo.AppName : Host.AppInfo.NotifyIconText;
            Icon icon = null;
            if (!string.IsNullOrEmpty(Host.CurrentThemeInfo.TrayIcon))
            {
                // With no tray icon path, icon stays null and the provider is initialized without
                // one.
                icon = Icon.ExtractAssociatedIcon(Host.CurrentThemeInfo.TrayIcon);
            }
            // The tray icon is a process-wide singleton, which ApplicationExit disposes.
            NotifyIconProvider.Instance.Init(components, text, icon, null);
            ContextMenuStrip contextMenuStrip = new ContextMenuStrip(components);

            ToolStripMenuItem showWindowItem = new ToolStripMenuItem("显示主窗体");
            showWindowItem.Click += ShowWindow_Click;
            ToolStripMenuItem settingItem = new ToolStripMenuItem("设置");
            settingItem.Click += SettingItem_Click;
            ToolStripMenuItem aboutItem = new ToolStripMenuItem("关于");
            aboutItem.Click += AboutItem_Click;
            ToolStripMenuItem exitItem = new ToolStripMenuItem("退出");
            exitItem.Click += ExitItem_Click;
            // Menu order: show window, settings, about, exit.
            ToolStripMenuItem[] menuItems = new ToolStripMenuItem[4] { showWindowItem, settingItem, aboutItem, exitItem };
            contextMenuStrip.Items.AddRange(menuItems);

            // A left click on the tray behaves the same as the show-window menu item.
            NotifyIconProvider.Instance.NotifyIconMouseLeftClickEvent += SmallNotifyIcon_MouseLeftClickEvent;
            NotifyIconProvider.Instance.SetMenu(contextMenuStrip);
        }

        /// <summary>
        /// 左击托盘
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SmallNotifyIcon_MouseLeftClickEvent(object sender, MouseEventArgs e)
        {
            ShowForm();
        }

        /// <summary>
        /// 显示系统主窗体
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ShowWindow_Click(object sender, EventArgs e)
        {
            ShowForm();
        }

        /// <summary>
        /// 鼠标托盘左击或显示主窗体
        /// </summary>
        public override void ShowForm()
        {
            // Tray and menu events may come from other threads, so the call is marshalled onto the
            // form's thread. The early return keeps ShowMainForm from running twice.
            if (Host.MainForm.InvokeRequired)
            {
                Host.MainForm.Invoke(new Action(() =>
                {
                    ShowMainForm();
                }));
                return;
            }
            ShowMainForm();


        }

        /// <summary>
        /// 显示主Form
        /// </summary>
        private void ShowMainForm()
        {
            //显示界面的时候要先调用协议页面查看是否签署，如果没签署就不显示界面
            var protocolInfo = ((IInitializerPlugin)pluginDynamic.Init)?.GetProtocolInfo();
            // Without recorded consent the window stays hidden, and so does a null protocol info.
            if (protocolInfo == null || protocolInfo?.IsEmpower != true)
                return;
            // A minimized window is restored to normal before it is made visible.
            if (Host.MainForm.WindowState == FormWindowState.Minimized)
            {
                Host.MainForm.WindowState = FormWindowState.Normal;
            }
            // Clearing isMinimize here keeps MainForm_SizeChanged's state in step with the
            // restore.
            isMinimize = false;
            if (!Host.MainForm.ShowInTaskbar)
            {
                // The taskbar entry is restored through the Cef window wrapper rather than by
                // setting ShowInTaskbar directly.
                CefCore.CefWindow?.UpdateShowInTaskbar(true);
            }
            if (!Host.MainForm.Visible)
            {
                Host.MainForm.Visible = true;
            }
            // Activate brings the window to the front even when it was already visible.
            Host.MainForm.Activate();
            isHide = false;
        }

        /// <summary>
        /// 获取UserInfo
        /// </summary>
        /// <returns></returns>
        public CefResponseMsg GetUserInfo(string json)
        {
            // Success is set to true even when the catch runs, so the front end may receive a
            // partly filled UserInfo.
            var response = new CefResponseMsg();
            var userInfo = new UserInfo();
            try
            {
                //税盘信息
                userInfo.TaxNo = Host.TaxDiskInfo?.TaxNo;
                userInfo.DiskNo = Host.TaxDiskInfo?.DiskNo;
                userInfo.CompanyName = Host.TaxDiskInfo?.CompanyName;
                userInfo.DiskType = Host.TaxDiskInfo?.DiskType;
                userInfo.TaxAuthorityCode = Host.TaxDiskInfo?.TaxAuthorityCode;
                // The token comes from the current HTTP identity state, not from Host.
                userInfo.Token = HttpIdentityVerification.AccessToken;
                userInfo.SoftwareStartupSource = (int)Host.SoftwareStartupSource;
                // This assumes UserInfo creates its AppResourceInfo object; if it does not, the
                // catch logs the error and the fields below stay unset.
                userInfo.AppResourceInfo.LogoBase64 = Host.AppInfo?.WindowsLogoBase64;
                // LuckyDraw stays null until WinSetting is loaded after login by
                // GetServiceAboutQd.
                userInfo.LuckyDraw = WinSetting?.IsUseExpand;
                userInfo.reserveTaxno = Host.InvoiceSoftInfo?.LastSoftTaxInfo?.TaxNo;
                userInfo.OperateJson = Host.CommonInfo?.OperateJson;
                userInfo.AccessType = Host.CommonInfo?.AccessType;
                userInfo.HijackOperateJson = Host.CommonInfo?.HijackOperateJson;
                var imConfigInfo = ((IConfigsManagerPlugin)pluginDynamic.SysConfigsManager)?.ReadPluginConfig<IMConfigInfo>("IM", "IMConfigInfo");
                // IsPopbxw defaults to true when the IM config is missing.
                userInfo.IsPopbxw = imConfigInfo == null || imConfigInfo.IsPopbxw;
            }
            catch (Exception e)
            {
                Host.Logger.Error("info...", e);
            }

            response.Success = true;
            response.Data = userInfo;
            return response;
        }

        /// <summary>
        /// 获取上下文信息
        /// </summary>
        /// <returns></returns>
        public CefResponseMsg GetContextInfo()
        {
            var resData = new CefResponseMsg();

            // The host's context objects are placed into the response as they are, with no
            // filtering.
            var contextObj = new ContextObject();
            contextObj.TaxDiskInfo = Host.TaxDiskInfo;
            contextObj.AppInfo = Host.AppInfo;
            contextObj.UserInfo = Host.UserInfo;
            contextObj.TenantInfo = Host.TenantInfo;
            contextObj.CloundInfo = Host.CloundInfo;
            contextObj.CommonInfo = Host.CommonInfo;
            contextObj.UIInfo = Host.UIInfo;
            contextObj.StartupInfo = Host.StartupInfo;

            resData.Success = true;
            resData.Data = contextObj;

            return resData;
        }

        /// <summary>
        /// 退出应用程序
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ExitItem_Click(object sender, EventArgs e)
        {
            ApplicationExit();
        }

        /// <summary>
        /// 关于我们
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AboutItem_Click(object sender, EventArgs e)
        {
            // About and Settings are singleton forms; their context is set again from Host on
            // every click before they are shown.
            AboutForm.Instance.InitContext(Host);
            AboutForm.Instance.Show();
        }

        /// <summary>
        /// 加载设置界面
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SettingItem_Click(object sender, EventArgs e)
        {
            SettingForm.Instance.InitContext(Host);
            SettingForm.Instance.Show();
            // Activate brings an already open settings window to the front.
            SettingForm.Instance.Activate();
        }

        /// <summary>
        /// 将程序写入注册表，实现开机启动
        /// </summary>
        public void WriteRegInfo()
        {
            // Nothing is written, not even the shortcut, until protocol consent is recorded.
            var protocolInfo = ((IInitializerPlugin)pluginDynamic.Init)?.GetProtocolInfo();
            if (protocolInfo != null && protocolInfo?.IsEmpower == true)
            {
                bool isExist = false;
                try
                {
                    //写入注册表
                    var lm = Registry.LocalMachine;
                    // The entry lives under HKLM's Uninstall key. Opening it for writing needs
                    // elevated rights, and any failure falls through to the empty catch with
                    // isExist still false.
                    var software = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\";
                    using (var key = lm.OpenSubKey(software, RegistryKeyPermissionCheck.ReadWriteSubTree))
                    {
                        if (key != null)
                        {
                            // The subkey name must match the product name exactly, including case.
                            var rKey = key.GetSubKeyNames().FirstOrDefault(k => k == Host.AppInfo.ProductName);
                            //下新发票版本在之前版本写入上添加 UninstallString 字段
                            //全电开票软件版本更改安装的时候根据之前写的名称更改
                            if (rKey != null)
                            {
                                isExist = true;
                                var regKey = key.OpenSubKey(Host.AppInfo.ProductName, true);
                                var unInstallVal = regKey.GetValue("UninstallString");
                                // An existing entry only gets UninstallString filled in when it is
                                // absent or empty; a present value is kept.
                                if (unInstallVal == null || string.IsNullOrEmpty(unInstallVal.ToString()))
                                {
                                    regKey.SetValue("UninstallString", Path.Combine(new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory).Parent.FullName, "uninst.exe"));
                                }

                                // Only for this one product name is DisplayName kept in line with
                                // the current application name.
                                if (Host.AppInfo.ProductName?.ToUpper() == "BWECLIENT")
                                {
                                    var val = regKey.GetValue("DisplayName");
                                    // The name is rewritten when it is null, or when it is
                                    // non-empty and lacks the app name. An empty string value is
                                    // left as it is. A rewrite also removes the old-name shortcut
                                    // from both desktops.
                                    if (val == null || (!string.IsNullOrEmpty(val.ToString()) && !val.ToString().Contains(Host.AppInfo.AppName)))
                                    {
                                        regKey.SetValue("DisplayName", Host.AppInfo.AppName);
                                        //这个地方存在版本更新，更新显示名称，同时删除之前的快捷方式；
                                        DeleteLastLnk("全电开票软件.lnk");
                                    }
                                }
                                regKey.Close();
                            }
                            else
                            {
                                // First registration creates the entry with icon, name, version,
                                // publisher, uninstaller and info link values.
                                var regKey = key.CreateSubKey(Host.AppInfo.ProductName);//注册表中创建应用程序项
                                regKey.SetValue("DisplayIcon", Path.Combine(new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory).Parent.FullName, "uninst.exe"));
                                regKey.SetValue("DisplayName", Host.AppInfo.AppName);
                                regKey.SetValue("DisplayVersion", Host.AppInfo.CurrentVersion);
                                regKey.SetValue("Publisher", "示例科技有限公司, Inc.");
                                regKey.SetValue("UninstallString", Path.Combine(new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory).Parent.FullName, "uninst.exe"));
                                regKey.SetValue("URLInfoAbout", "https://www.invoicevendor.example");
                                regKey.Close();
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }

                // The shortcut is created even when the registry update failed.
                CreateLnk();//创建快捷方式
                //判断是否已经存在注册表
                if (!isExist)
                {
                    SetLaunch.SetMeStart(Host.AppInfo.ProductName, true);//设置为自动启动
                }
            }
        }

        /// <summary>
        /// 判断当前是否已经存在软件
        /// </summary>
        /// <returns></returns>
        private bool isStallSoft()
        {
            // Same lookup as WriteRegInfo, but read-only in effect. Any registry error is logged
            // and reported as not installed.
            bool isExist = false;
            try
            {
                var lm = Registry.LocalMachine;
                var software = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\";
                using (var key = lm.OpenSubKey(software, RegistryKeyPermissionCheck.ReadWriteSubTree))
                {
                    if (key != null)
                    {
                        var rKey = key.GetSubKeyNames().FirstOrDefault(k => k == Host.AppInfo.ProductName);
                        if (rKey != null)
                        {
                            isExist = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Host?.Logger?.Error("判断是否已经写入reg异常：" + ex.ToString());
                isExist = false;
            }
            return isExist;
        }


        /// <summary>
        /// 退出程序
        /// </summary>
        /// <returns></returns>
        public CefResponseMsg AppExit()
        {
            var response = new CefResponseMsg();
            // ApplicationExit ends by killing the current process.
            ApplicationExit();
            response.Success = true;
            return response;
        }

        /// <summary>
        /// 打开一个子Cef窗体
        /// </summary>
        /// <param name="subCefWindowInfo"></param>
        public void OpenSubWindow(SubCefWindowInfo subCefWindowInfo)
        {
            // Passes straight through to the Cef window; OpenQdTaxWebsite calls this inside
            // Host.MainForm.Invoke.
            CefCore.CefWindow.OpenSubWindow(subCefWindowInfo);
        }

        /// <summary>
        /// 弹框页面后隐藏主窗体
        /// </summary>
        public CefResponseMsg HideWin()
        {
            CefResponseMsg response = new CefResponseMsg();
            try
            {
                // Hides the window but keeps it in the taskbar, since the default isShowTaskBar is
                // true.
                SalfMinimizedForm();
                // The click event is posted in the background so the front end is answered without
                // waiting for it; Success is true even if hiding threw.
                Task.Factory.StartNew(() =>
                {
                    ((IBuriedPoint)pluginDynamic.BuriedPoint)?.PostBuriedPointInfo(ClickEventEnum.SuspensionCicl, null, "");
                });
            }
            catch (Exception)
            {

            }
            response.Success = true;
            return response;
        }

        /// <summary>
        /// 显示Form
        /// </summary>
        public void ShowWin(string url, IWin32Window owner)
        {
            // Marshals onto the form's thread, returning after Invoke so ShowCurrentWindow runs
            // once.
            if (Host.MainForm.InvokeRequired)
            {
                Host.MainForm.Invoke(new Action(() =>
                {
                    ShowCurrentWindow(url, owner);
                }));
                return;
            }
            ShowCurrentWindow(url, owner);
        }

        /// <summary>
        /// 窗体显示更新
        /// </summary>
        private void ShowCurrentWindow(string url, IWin32Window owner)
        {
            // ShowForm may leave the window hidden when consent is missing, but the URL handling
            // below still runs.
            ShowForm();
            // Once the front end has reported a load, a non-empty URL is passed to it as a
            // TurnToNewUrl call and the flag is reset. The next request then reloads the page
            // through LoadCefUrl until LoadUrlSuccess sets the flag again. An empty URL with the
            // flag set does nothing.
            if (resouceIsLoad)
            {
                if (!string.IsNullOrEmpty(url))
                {
                    //发送通知告知前端需要查询的页面
                    ((ICefCommunication)pluginDynamic.UniversalServices)?.InvokeJsApiJavaScript("TurnToNewUrl", JsonConvert.SerializeObject(new { url = url }), null, false);
                    resouceIsLoad = false;
                }
            }
            else
            {
                // Uses the cefCore field directly, so CefCore must already have been created, as
                // GetCefForm does.
                cefCore.LoadCefUrl(url);
            }
        }

        /// <summary>
        /// 设置窗体最大化还是回复正常大小
        /// </summary>
        public CefResponseMsg WindowMaxOrNormal()
        {
            CefResponseMsg response = new CefResponseMsg();
            // Unlike ShowForm there is no early return; the else branch keeps MaxOrNormalForm from
            // running twice.
            if (Host.MainForm.InvokeRequired)
            {
                Host.MainForm.Invoke(new Action(() =>
                {
                    MaxOrNormalForm();
                }));
            }
            else
            {
                MaxOrNormalForm();
            }

            response.Success = true;

            return response;
        }


        /// <summary>
        /// Form最大化or恢复大小
        /// </summary>
        private void MaxOrNormalForm(bool isShowTaskBar = true)
        {
            // Toggle rule: any non-normal state, maximized or minimized, goes back to normal, and
            // only a normal window is maximized.
            if (Host.MainForm.WindowState != FormWindowState.Normal)
            {
                Host.MainForm.WindowState = FormWindowState.Normal;
            }
            else
            {
                Host.MainForm.WindowState = FormWindowState.Maximized;
            }
            // The taskbar entry is changed through the Cef window only when it differs from the
            // requested state.
            if (Host.MainForm.ShowInTaskbar != isShowTaskBar)
            {
                cefCore.CefWindow?.UpdateShowInTaskbar(isShowTaskBar);
            }
        }

        /// <summary>
        /// 窗体最小化
        /// </summary>
        public CefResponseMsg WindowMinimized()
        {
            CefResponseMsg response = new CefResponseMsg();
            if (Host.MainForm.InvokeRequired)
            {
                Host.MainForm.Invoke(new Action(() =>
                {
                    MinForm();
                }));
            }
            else
            {
                MinForm();
            }
            response.Success = true;
            return response;
        }

        private void MinForm(bool isShowTaskBar = true)
        {
            // Setting Minimized triggers MainForm_SizeChanged, which sets isMinimize.
            if (Host.MainForm.WindowState != FormWindowState.Minimized)
            {
                Host.MainForm.WindowState = FormWindowState.Minimized;
            }
            if (Host.MainForm.ShowInTaskbar != isShowTaskBar)
            {
                CefCore.CefWindow?.UpdateShowInTaskbar(isShowTaskBar);
            }
        }

        /// <summary>
        /// 系统退出
        /// </summary>
        public CefResponseMsg WindowExit()
        {
            CefResponseMsg response = new CefResponseMsg();
            // The application keeps running in the tray: the window is only hidden and removed
            // from the taskbar.
            SalfMinimizedForm(false);
            response.Success = true;
            return response;
        }


        /// <summary>
        /// 窗体隐藏
        /// </summary>
        /// <param name="isShowTaskBar">显示任务栏</param>
        private void SalfMinimizedForm(bool isShowTaskBar = true)
        {
            // Marshals onto the form's thread; callers include background tasks such as
            // InitWindowState.
            if (Host.MainForm.InvokeRequired)
            {
                Host.MainForm.Invoke(new Action(() =>
                {
                    MinimizedForm(isShowTaskBar);
                }));
                return;
            }
            MinimizedForm(isShowTaskBar);
        }

        /// <summary>
        /// 窗体最小化到托盘
        /// </summary>
        private void MinimizedForm(bool isShowTaskBar = true)
        {
            // The taskbar state is adjusted before the window is hidden.
            if (Host.MainForm.ShowInTaskbar != isShowTaskBar)
            {
                CefCore.CefWindow?.UpdateShowInTaskbar(isShowTaskBar);
            }
            Host.MainForm.Visible = false;
            // The window is invisible rather than minimized, so the minimized flag is cleared.
            isMinimize = false;
        }

        /// <summary>
        /// 窗体大小改变是发生的事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MainForm_SizeChanged(object sender, EventArgs e)
        {
            // The sender is the Cef main form, on which InitControl attached this handler.
            System.Windows.Forms.Form cefForm = (System.Windows.Forms.Form)sender;
            // A window that was minimized and is now visible and not minimized has been restored,
            // so the flag is cleared; entering Minimized sets it again below.
            if (isMinimize && cefForm.Visible)
            {
                if (cefForm.WindowState != FormWindowState.Minimized)
                {
                    isMinimize = false;
                    return;
                }
            }

            if (cefForm.WindowState == FormWindowState.Minimized)
            {
                isMinimize = true;
            }
        }

        /// <summary>
        /// 退出应用程序
        /// </summary>
        public override void ApplicationExit()
        {
            try
            {
                Host.Logger.Info("退出程序。");
                // The tray icon is disposed first so it does not stay in the notification area
                // after the process ends.
                NotifyIconProvider.Instance.Dispose();
                //关闭父窗体，该窗体动态相关的窗体在父窗体关闭的情况下也会自动关闭
                base.ApplicationExit();
                //关闭进程
                KillProcess(true);
                Process.GetCurrentProcess().Kill();
            }
            catch (Exception)
            {
                KillProcess(true);
                Process.GetCurrentProcess().Kill();
            }
        }

        /// <summary>
        /// 刷新网络异常页面
        /// </summary>
        /// <returns></returns>
        public CefResponseMsg RefreshNetworkExceptionPage()
        {
            // Delegates to the core, which builds the response itself.
            return CefCore.RefreshNetworkExceptionPage();
        }

        /// <summary>
        /// 获取当前软件的引导视频配置
        /// </summary>
        /// <returns></returns>
        public CefResponseMsg GetGuideVideoInfo(string json)
        {
            var response = new CefResponseMsg();
            try
            {
                // Data is null until GetServiceAboutQd has loaded WinSetting after login, yet
                // Success is still true.
                response.Success = true;
                response.Data = WinSetting?.GuideUrlListInfo;
            }
            catch (Exception)
            {
                response.Success = false;
                response.CustomMsg = "无法获取配置信息";
            }

            return response;
        }

        /// <summary>
        /// 处理退出登陆动作
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        protected override void LogoutAction(object sender, ActionArgs args = null)
        {
            //通知im窗口
            Task.Factory.StartNew(() =>
            {
                ((IInstantMessaging)pluginDynamic.IM)?.SwitchLoginNotifyIMWindow();
                // The IM switch and the invoice-plugin logout run in the background, not awaited,
                // while the front end is notified right away.
                IOpenInvoicePlugin openInvoice = pluginDynamic.OpenInvoice;
                if (openInvoice != null)
                {
                    openInvoice.LogOut();
                }
            });

            // args may be null, in which case a null JSON string is passed on.
            CefCore.NoticeJs(args?.JsonString);
        }

        /// <summary>
        /// 登陆成功开票组件是作处理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        protected override void LoginedAction(object sender, ActionArgs args)
        {
            try
            {

                // Only the IM notification is moved off this thread; the settings request below
                // runs synchronously.
                Task.Factory.StartNew(() =>
                {
                    //通知im窗口
                    ((IInstantMessaging)pluginDynamic.IM)?.SwitchLoginNotifyIMWindow();

                });

                Host.Logger?.Info("开始执行登录完成后事件");
                // WinSetting must be fetched before the IsUseExpand check below, which reads it.
                GetServiceAboutQd();
                // The suspension form is shown after every login, while the expand form depends on
                // the server setting.
                SuspensionForm.GetInstance(Host).ShowOwner();
                if (WinSetting?.IsUseExpand == true)
                {
                    Frm_expand.GetInstance(Host).ShowOwner();
                }
            }
            catch (Exception ex)
            {
                Host.Logger?.Error("登录完成后事件执行异常：", ex);
            }
        }


        #region 新版协议广告

        /// <summary>
        /// 通知前端处理
        /// </summary>
        /// <param name="json"></param>
        public void NoticeJs(string json)
        {
            //通知前端处理
            CefCore.NoticeJs(json);
        }


        /// <summary>
        /// 前端页面加载成功
        /// </summary>
        /// <returns></returns>
        public CefResponseMsg LoadUrlSuccess(string flag)
        {
            var response = new CefResponseMsg();
            try
            {
                Host.Logger.Info("前端加载完成情况" + flag);
                // A null or empty flag leaves the previous state unchanged. Otherwise any text
                // containing TRUE in any case sets it: "true" gives true, "false" gives false.
                if (!string.IsNullOrEmpty(flag))
                {
                    resouceIsLoad = flag.ToUpper().Contains("TRUE");
                }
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
        /// 根据登录税号和产品名称获取对应的配置信息
        /// </summary>
        /// <returns></returns>
        private void GetServiceAboutQd()
        {
            try
            {
                ReqSuspensionSetting reqModel = new ReqSuspensionSetting();
                reqModel.ProductName = Host.AppInfo.ProductName;
                // TaxDiskInfo must be present; if it is null the exception is logged and
                // WinSetting keeps its previous value.
                reqModel.TaxNo = Host.TaxDiskInfo.TaxNo;
                reqModel.DiskNo = Host.TaxDiskInfo.DiskNo;
                var winSettingInfo = ((IGatwayHttpService)pluginDynamic.HttpServices)?.GetSuspensionSettingInfo(reqModel);
                if (winSettingInfo.Success)
                {
                    // The untyped model is turned into a JObject and then into the typed setting.
                    // On a failed response WinSetting is left unchanged.
                    WinSetting = JObject.FromObject(winSettingInfo.Model).ToObject<SuspensionWinSetting>();
                }
                else
                {
                    Host.Logger?.Error("获取当前税盘在服务端的配置时接口错误：" + winSettingInfo.ErrorMessage);
                }
            }
            catch (Exception exe)
            {
                Host.Logger?.Error("获取当前税盘在服务端的配置信息时异常： ", exe);
            }
        }

        /// <summary>
        /// 下载文件
        /// </summary>
        /// <param name="SourceuUrl"></param>
        /// <param name="destPath"></param>
        /// <returns></returns>
        private bool DownLoadExe(string SourceuUrl, string destPath)
        {
            try
            {
                // Streams the response body into destPath in 1 KB chunks; FileMode.Create
                // overwrites an existing file.
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(SourceuUrl);
                //获取服务器端返回的资源
                using (HttpWebResponse res = (HttpWebResponse)req.GetResponse())
                {
                    long totalBytes = res.ContentLength;
                    using (Stream resStream = res.GetResponseStream())
                    using (Stream stream = new FileStream(destPath, FileMode.Create))
                    {
                        byte[] bytes = new byte[1024];
                        int size = resStream.Read(bytes, 0, bytes.Length);
                        while (size > 0)
                        {
                            stream.Write(bytes, 0, size);
                            size = resStream.Read(bytes, 0, bytes.Length);
                        }
                        stream.Close();
                        resStream.Close();
                    }
                }
                // Any exception is logged and reported as false, and a partly written file may
                // remain.
                return true;
            }
            catch (Exception ex)
            {
                Host.Logger?.Error("下载出现异常：", ex);
            }
            return false;
        }

        /// <summary>
        /// 缓存下载内容
        /// </summary>
        /// <param name="imagePath"></param>
        private void GetImageFromFile(string imagePath)
        {
            if (System.IO.File.Exists(imagePath))
            {
                // The file is copied into a memory stream so the file handle can be released while
                // the image keeps its data.
                using (FileStream fs = new FileStream(imagePath, FileMode.Open))
                {
                    int length = (int)fs.Length;
                    byte[] bytes = new byte[length];
                    fs.Read(bytes, 0, length);
                    MemoryStream mStream = new MemoryStream();
                    mStream.Write(bytes, 0, length);
                    // The memory stream stays open, as GDI+ needs the source stream for the
                    // lifetime of an Image made by FromStream.
                    expandImage = Image.FromStream(mStream);
                }
            }
        }
        #endregion


        #region 税局网站跳转

        /// <summary>
        /// 获取税局网站
        /// </summary>
        /// <returns></returns>
        public CefResponseMsg GetQdTaxWebInfo()
        {
            var response = new CefResponseMsg();
            try
            {
                IGatwayHttpService service = pluginDynamic.HttpServices;
                var orgId = Host.UserInfo?.OrgInfo?.OrgId;
                var tenantId = Host.TenantInfo?.TenantId;
                ReqQdTaxWeb req = new ReqQdTaxWeb();
                // Org and tenant ids are parsed as 64-bit integers only when present; non-numeric
                // text throws and the response becomes a failure.
                if (!string.IsNullOrEmpty(orgId))
                {
                    req.OrgId = Int64.Parse(orgId);
                }
                if (!string.IsNullOrEmpty(tenantId))
                {
                    req.TenantId = Int64.Parse(tenantId);
                }
                // Requires TaxDiskInfo; a null value throws into the catch.
                req.TaxAuthorityCode = Host.TaxDiskInfo.TaxAuthorityCode;
                req.TaxNo = Host.TaxDiskInfo.TaxNo;
                var respData = service?.GetTaxWebSiteInfo(req);

                // The service result decides Success, and the message is a fixed success or
                // failure text.
                response.Success = respData.Success;
                response.CustomMsg = respData.Success ? "成功" : "失败";
                if (response.Success)
                {
                    var resStr = JsonConvert.SerializeObject(respData.Model);
                    Host.Logger.Info($"税号{req.TaxNo}，税局{req.TaxAuthorityCode}：" + resStr);
                    // Only the first site entry is returned; an empty list yields Success true
                    // with null Data.
                    var resData = JsonConvert.DeserializeObject<List<QdWebInfo>>(resStr).FirstOrDefault();
                    response.Data = resData;
                }
            }
            catch (Exception)
            {
                response.Success = false;
                response.CustomMsg = "失败";
            }

            return response;
        }

        /// <summary>
        /// 打开税局网站
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        public CefResponseMsg OpenQdTaxWebsite(string json)
        {
            var response = new CefResponseMsg();
            try
            {
                // The front end sends back a QdWebInfo as JSON; without a WebUrl nothing is
                // opened.
                var modelData = JsonConvert.DeserializeObject<QdWebInfo>(json);
                if (modelData != null && !string.IsNullOrEmpty(modelData?.WebUrl))
                {
                    // The fixed taxWebWindow id gives every tax-site request the same sub-window
                    // id. The window opens maximized, with a normal frame, over the main window's
                    // bounds.
                    var param = new SubCefWindowInfo()
                    {
                        IsVisible = true,
                        WinIcon = Host.MainForm.Icon,
                        BorderLess = false,
                        Title = "税局",
                        Url = modelData.WebUrl,
                        NormalWinBounds = Host.MainForm.DesktopBounds,
                        WinId = MainForm.taxWebWindow,
                        HideCallback = null,
                        Reload = false,
                        ShowDialog = false,
                        Maximized = true
                    };
                    // OpenSubWindow is invoked on the UI thread because this call can arrive on
                    // another thread.
                    Host.MainForm.Invoke(new Action(() => { OpenSubWindow(param); }));
                    response.Success = true;
                }
                else
                {
                    // On an empty URL only the message is set; Success is left at its default.
                    response.CustomMsg = "打开地址不存在。";
                }
            }
            catch (Exception)
            {
                response.Success = false;
                response.CustomMsg = "打开地址失败，请重试！";
            }

            return response;
        }
        #endregion


        #region 指示页

        /// <summary>
        /// 获取指示标识
        /// </summary>
        /// <returns></returns>
        public CefResponseMsg ShowIndicatePage()
        {
            var response = new CefResponseMsg();
            try
            {
                IUserConfigsManagerPlugin userConfig = pluginDynamic.UserConfigsManager;
                // The flags are stored per application name in the user config; a missing file
                // means both pages are still to be shown.
                var data = userConfig.ReadPluginConfig<GuideInfo>("ElectronInvoice", "IndicatePage.json", Host.AppInfo.AppName);
                if (data == null)
                {
                    data = new GuideInfo();
                    data.shengji = true;
                    data.yindao = true;
                }
                response.Data = data;
                response.Success = true;
            }
            catch (Exception ex)
            {
                response.Success = false;
                response.CustomMsg = "异常";
                Host.Logger.Error("获取是否显示指示页异常：" + ex.ToString());
            }

            return response;
        }

        /// <summary>
        /// 保存落地页
        /// </summary>
        /// <returns></returns>
        public CefResponseMsg SaveIndicatePage(string data)
        {
            var response = new CefResponseMsg();
            try
            {
                // An empty marker is rejected before any config is read.
                if (string.IsNullOrEmpty(data))
                {
                    response.Success = false;
                    response.CustomMsg = "保存标识不能为空";
                    return response;
                }

                IUserConfigsManagerPlugin userConfig = pluginDynamic.UserConfigsManager;
                var guideInfo = userConfig.ReadPluginConfig<GuideInfo>("ElectronInvoice", "IndicatePage.json", Host.AppInfo.AppName);
                if (guideInfo == null)
                {
                    guideInfo = new GuideInfo();
                }
                // Markers are matched as substrings ignoring case, so "shengji,yindao" clears both
                // flags; this method only ever turns flags off.
                if (data.ToUpper().Contains("SHENGJI"))
                {
                    guideInfo.shengji = false;
                }
                if (data.ToUpper().Contains("YINDAO"))
                {
                    guideInfo.yindao = false;
                }
                // The updated flags are written back under the same plugin, file and app-name keys
                // that ShowIndicatePage reads.
                userConfig.CreatePluginConfig<GuideInfo>("ElectronInvoice", "IndicatePage.json", guideInfo, Host.AppInfo.AppName);
                response.Success = true;
            }
            catch (Exception ex)
            {
                response.Success = false;
                response.CustomMsg = "失败";
                Host.Logger.Error("保存落地页失败", ex);
            }
            return response;
        }
        #endregion

        #region 重启客户端
        /// <summary>
        /// 前端重启客户端
        /// </summary>
        /// <returns></returns>
        public CefResponseMsg ReStartClient()
        {
            var response = new CefResponseMsg();
            try
            {
                response.Success = true;
                string errMsg = string.Empty;
                // ApplicationHelper reports its own success and message; an exception instead
                // returns a fixed hint to restart from the tray.
                response.Success = ApplicationHelper.ReStartApp(out errMsg);
                response.CustomMsg = errMsg;
            }
            catch (Exception ex)
            {
                response.Success = false;
                response.CustomMsg = "重启失败，请右键托盘退出再启动";
                Host.Logger.Error("重启客户端程序失败", ex);
            }
            return response;
        }

        /// <summary>
        /// 写入启动器路径
        /// </summary>
        private void WiritLaucherPath()
        {
            //写入当前安装目录
            try
            {
                // Keeps any stored fields, then records the parent of the base directory as the
                // install folder and marks step 2.
                var installInfo = GetCurrentInstallStep();
                System.IO.DirectoryInfo theFolder = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
                installInfo.InstallCatalogue = theFolder.Parent.FullName;
                installInfo.Step = "2";
                WriteCurrentInstallStepSetting(installInfo);
            }
            catch (Exception ex)
            {
                Host.Logger?.Error("当前写入目录异常：", ex);
            }
        }

        /// <summary>
        /// 获取当前的安装进度
        /// </summary>
        /// <returns></returns>
        private InstallStepAboutQD GetCurrentInstallStep()
        {
            InstallStepAboutQD installInfo = new InstallStepAboutQD();
            //默认为用户目录
            var theFolder = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "BWBC", "ElectronInvoice");
            var currnetSettingFileName = "setting.txt";
            try
            {
                var txteStr = FileOperateHelper.ReadTxTContent(System.IO.Path.Combine(theFolder, currnetSettingFileName));
                // An empty or missing file leaves a fresh InstallStepAboutQD. A read or decode
                // error is logged and also returns the fresh object.
                if (!string.IsNullOrEmpty(txteStr))
                {
                    installInfo = JsonConvert.DeserializeObject<InstallStepAboutQD>(FileOperateHelper.ConvertFromBase64(txteStr));
                }
            }
            catch (Exception ex)
            {
                Host.Logger?.Error("获取当前安装进度时异常：" + ex.ToString());
            }
            return installInfo;
        }

        /// <summary>
        /// 将安装进度写入配置文件
        /// </summary>
        /// <param name="installInfo">安装信息</param>
        /// <returns></returns>
        private bool WriteCurrentInstallStepSetting(InstallStepAboutQD installInfo)
        {
            bool written = true;
            //默认为用户目录
            var theFolder = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "BWBC", "ElectronInvoice");
            var currnetSettingFileName = "setting.txt";
            try
            {
                var txteStr = JsonConvert.SerializeObject(installInfo);
                // Mirror of GetCurrentInstallStep: serialize to JSON, then Base64, into the same
                // folder and file name.
                FileOperateHelper.WriteConfigToTxt(theFolder, currnetSettingFileName, FileOperateHelper.ToBase64Str(txteStr));
                written = true;
            }
            catch (Exception ex)
            {
                Host.Logger?.Error("写入当前安装进度时异常：" + ex.ToString());
                // Failure is only logged and returned as false; WiritLaucherPath ignores the
                // result.
                written = false;
            }
            return written;
        }
        #endregion
    }
}
