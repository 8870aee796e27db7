/*
 * Starts CEF through NanUI's Bootstrap with the same locale, cache and remote-debugging settings
 * as the CefSharp variant. Only when loading succeeds is the main window's form run as the
 * application's message loop. No folder scheme is registered here; the NanUI6 window registers its
 * own resources.
 */
using Chromium;
using GALDALIA.Cef.Core.Interface;
using GALDALIA.Plugin.Entity;
using NetDimension.NanUI;
using System;
using System.IO;
using System.Windows.Forms;

namespace GALDALIA.Cef.NanUI6
{
    /// <summary>
    /// Cef 初始化类
    /// </summary>
    public class CefInitializer : INanUICore
    {
        public void InitCef(ICefForm mainWin, RemoteDebuggingInfo setting = null)
        {
            var loaded = Bootstrap.Load(settings =>
            {
                settings.LogSeverity = CfxLogSeverity.Disable;
                settings.AcceptLanguageList = "zh-CN";
                settings.Locale = "zh-CN";
                // CEF用户配置文件缓存文件夹
                settings.CachePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CefCache");
                if (setting?.RemoteDebuggEnable == true)
                {
                    settings.RemoteDebuggingPort = setting.RemoteDebuggingPort;
                }
            });
            // When Bootstrap.Load returns false the method returns without showing any window.
            if (loaded)
            {
                Application.Run(mainWin.GetCefForm());
            }
        }
    }
}
