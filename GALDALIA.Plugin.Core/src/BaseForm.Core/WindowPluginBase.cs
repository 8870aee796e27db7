/*
 * Gives window-based plugins shared support on top of the plugin host: host storage, a name read
 * from the export attribute, and main-window sizing by screen width. It also sets the form icon
 * from the theme's tray icon, applies process-wide TLS settings and provides login/logout hooks.
 * Subclasses override SetFormSize, LoginedAction and LogoutAction, and InjectionMainAction wires
 * the last two to the host's login page. ShowForm and ApplicationExit act on the host's main form.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Windows.Forms;
using GALDALIA.Basic.Util.Helper;
using GALDALIA.Basic.Util.Utils;
using GALDALIA.Plugin.Core;
using GALDALIA.Plugin.Core.Interface;
using GALDALIA.Plugin.Entity;
using GALDALIA.Plugin.Entity.CefModel;

namespace GALDALIA.BaseForm.Core
{
    /// <summary>
    /// 有主窗体的插件基类：宿主、插件名称、窗体大小与登录、退出动作
    /// </summary>
    public abstract class WindowPluginBase : IPlugin, IAppForm
    {
        /// <summary>
        /// Holds the host as dynamic, so members outside IPluginHost, such as LoginPage, resolve at
        /// runtime against the host's actual type.
        /// </summary>
        protected dynamic pluginDynamic;

        protected bool isLoaded;

        protected bool isMinimize;

        protected bool isHide;

        public IPluginHost Host
        {
            get { return pluginDynamic; }
            set { pluginDynamic = value; }
        }

        /// <summary>
        /// 插件名称，取自PluginExport
        /// </summary>
        public string PluginName
        {
            get
            {
                // Inherited attributes are searched too; a type without PluginExport yields a null
                // name.
                var export = GetType().GetCustomAttributes(typeof(PluginExport), true).FirstOrDefault() as PluginExport;
                return export?.Name;
            }
        }

        /// <summary>
        /// 按屏幕宽度（按缩放比例换算）取配置的主窗体大小
        /// </summary>
        public WinSize GetMasterWinSize(float scale = 1)
        {
            var list = Host.AppInfo.MasterWinSizeList;
            if (list != null && list.Count > 0)
            {
                // Dividing by scale maps the screen width into the configured ranges: 2560 pixels
                // at scale 1.25 gives 2048, which matches an entry with StartingRange 1920 and
                // EndRange 2560.
                var screenWidth = Screen.PrimaryScreen.Bounds.Width / scale;
                // The lower bound is exclusive and the upper bound inclusive; if no range matches,
                // the result is null.
                return list.FirstOrDefault(e => e.StartingRange < screenWidth && screenWidth <= e.EndRange);
            }
            return null;
        }

        /// <summary>
        /// 网络证书校验与安全协议
        /// </summary>
        protected void Certificate()
        {
            // These settings are process-wide: every later ServicePointManager connection accepts
            // only certificates with no SSL policy errors and may use TLS 1.0, 1.1 or 1.2.
            ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, errors) => errors == SslPolicyErrors.None;
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
        }

        /// <summary>
        /// 记录系统信息
        /// </summary>
        protected void SystemInfo()
        {
            Host.Logger?.Info(string.Format("系统：{0}，屏幕：{1}，DPI：{2}", Environment.OSVersion, Screen.PrimaryScreen.Bounds.Size, ResolutionHelper.DpiX));
        }

        /// <summary>
        /// 主窗体图标：主题的托盘图标
        /// </summary>
        protected void InitForm(Form form)
        {
            var iconFile = Host.CurrentThemeInfo?.TrayIcon;
            if (!string.IsNullOrEmpty(iconFile) && System.IO.File.Exists(iconFile))
            {
                form.Icon = Icon.ExtractAssociatedIcon(iconFile);
            }
        }

        /// <summary>
        /// 登录、退出登录时执行对应动作（登录插件的事件）
        /// </summary>
        protected void InjectionMainAction()
        {
            // If the host has no LoginPage member, the dynamic lookup throws at runtime; a null
            // page just skips the wiring.
            ILoginPage loginPage = pluginDynamic.LoginPage;
            if (loginPage != null)
            {
                // Calling this method twice subscribes each handler twice.
                loginPage.Logined += LoginedAction;
                loginPage.Logouted += LogoutAction;
            }
        }

        /// <summary>
        /// 结束浏览器子进程，kill为false时只查找
        /// </summary>
        protected void KillProcess(bool kill)
        {
            // Matches any process whose upper-cased name contains BROWSERSUBPROCESS.
            ProcessUtil.FindAndKillProcessByContailsUpperName("BROWSERSUBPROCESS", kill);
        }

        protected virtual void SetFormSize(Form window, bool old = true, bool full = false)
        {
        }

        public virtual void ShowForm()
        {
            Host.MainForm?.Show();
            Host.MainForm?.Activate();
        }

        /// <summary>
        /// 关闭主窗体，其所有的窗体随之关闭
        /// </summary>
        public virtual void ApplicationExit()
        {
            Host.MainForm?.Close();
        }

        protected virtual void LogoutAction(object sender, ActionArgs args = null)
        {
        }

        protected virtual void LoginedAction(object sender, ActionArgs args)
        {
        }
    }
}
