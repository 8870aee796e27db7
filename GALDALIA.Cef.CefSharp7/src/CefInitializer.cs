/*
 * Sets up CEF through CefSharp and runs the application's main window inside it. The settings are
 * built first: logging off, Chinese locale, a cache folder beside the executable and an optional
 * remote-debugging port. A folder-backed scheme handler is then registered and CEF is initialized
 * before the main form is requested and passed to Application.Run. CEF is shut down only after
 * that message loop ends.
 */
using GALDALIA.Cef.Core.Interface;
using GALDALIA.Plugin.Entity;
using CefSharp;
using CefSharp.SchemeHandler;
using CefSharp.WinForms;
using System;
using System.IO;
using System.Windows.Forms;

namespace GALDALIA.Cef.CefSharp7
{
    /// <summary>
    /// Cef 初始化类
    /// </summary>
    public class CefInitializer : INanUICore
    {
        public void InitCef(ICefForm mainWin, RemoteDebuggingInfo setting = null)
        {
            var currentDir = AppDomain.CurrentDomain.BaseDirectory;
            var settings = new CefSettings
            {
                LogSeverity = LogSeverity.Disable,
                AcceptLanguageList = "zh-CN",
                Locale = "zh-CN",
                // CEF用户配置文件缓存文件夹
                CachePath = Path.Combine(currentDir, "CefCache")
            };
            // A null setting or a disabled flag leaves the port unset, so remote debugging stays
            // off.
            if (setting?.RemoteDebuggEnable == true)
            {
                settings.RemoteDebuggingPort = setting.RemoteDebuggingPort;
            }
            // 插件页面由AddIns目录提供
            settings.RegisterScheme(new CefCustomScheme
            {
                SchemeName = "http",
                DomainName = "client.pages.example",
                SchemeHandlerFactory = new FolderSchemeHandlerFactory(Path.Combine(currentDir, "AddIns"))
            });
            // 页面直接使用 CefObject，无需 CefSharp.BindObjectAsync
            CefSharpSettings.LegacyJavascriptBindingEnabled = true;
            // CefSharp requires this before any ChromiumWebBrowser is created, such as the one
            // each CefWindow builds in its constructor, so the form is fetched only after this
            // call.
            CefSharp.Cef.Initialize(settings);

            // Blocks until the main form closes; Shutdown then runs on this same thread.
            Application.Run(mainWin.GetCefForm());
            CefSharp.Cef.Shutdown();
        }
    }
}
