/*
 * Starts the Chromium runtime through NanUI: one InitCef call builds a bootstrap, registers the
 * command-line, settings and missing-libcef callbacks, maps two HTTP host names to local folders,
 * and then runs the form supplied by the ICefForm. The settings callback reads the optional
 * debugging info to decide whether to open a remote-debugging port.
 */
using GALDALIA.Cef.Core.Interface;
using GALDALIA.Plugin.Core;
using GALDALIA.Plugin.Entity;
using NetDimension.NanUI;
using NetDimension.NanUI.HostWindow;
using NetDimension.NanUI.LocalFileResource;
using System;
using System.IO;
using System.Windows.Forms;

namespace GALDALIA.Cef.NanUI7
{
    /// <summary>
    /// Cef 初始话类
    /// </summary>
    public class CefInitializer: INanUICore
    {
        public  void InitCef(ICefForm mainWin, RemoteDebuggingInfo setting = null)
        {
            var bootstrap = Bootstrap.Initialize();

            // The cache folder is placed under the application base directory, so each install
            // keeps its own profile data.
            var currentDir = AppDomain.CurrentDomain.BaseDirectory;
            // CEF用户配置文件缓存文件夹
            var cefCachePath = Path.Combine(currentDir, "CefCache");

            // 启动命令行参数配置回调
            bootstrap.WithChromiumCommandLineArguments((procesName, cmd) =>
            {

            });

            // CEF 配置回调
            bootstrap.WithChromiumSettings(settings =>
            {
                settings.LogSeverity = Chromium.CfxLogSeverity.Disable;
                settings.AcceptLanguageList = "zh-CN";
                settings.MultiThreadedMessageLoop = true;
                settings.Locale = "zh-CN";
                // 指定cef用户配置文件缓存文件夹
                settings.CachePath = cefCachePath;

                settings.BrowserSubprocessPath = "NanUI.BrowserSubprocess.x86.exe";
                
                // A null setting or a false flag leaves RemoteDebuggingPort at its default.
                if (setting?.RemoteDebuggEnable==true)
                {
                    settings.RemoteDebuggingPort = setting.RemoteDebuggingPort;
                }

            });

            // libcef.dll没有找到回调
            bootstrap.WhenLibCefNotFound(args =>
            {
                MessageBox.Show($"没有检测到Chromium Embedded运行环境，请确认libcef环境配置正确。",
                   "libcef.dll is not found",
                   MessageBoxButtons.OK, MessageBoxIcon.Hand);
            });

            // The "client.pages.example" host serves files from the AddIns folder, while the
            // lower-cased app name host serves the startup directory itself.
            string path = Path.Combine(Application.StartupPath, "AddIns");
            bootstrap.UseLocalFileResourceHandler(ResourceHandlerScheme.Http, "client.pages.example", path, null)
                .UseLocalFileResourceHandler(ResourceHandlerScheme.Http, PublicAppInfo.AppName.ToLower(), Application.StartupPath, null)
                .Run(() => mainWin.GetCefForm());
        }
    }
}
