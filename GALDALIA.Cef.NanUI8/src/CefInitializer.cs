/*
 * Builds and starts the NanUI/CEF runtime for the application. It turns on off-screen rendering,
 * turns off browser logging, and runs browser subprocesses from an external executable. It serves
 * two local folders over HTTP host names and shows the caller's window as the main window.
 */
using GALDALIA.Cef.Core.Interface;
using System;
using NetDimension.NanUI8;
using NetDimension.NanUI8.LocalFileResource;
using System.IO;
using GALDALIA.Plugin.Core;
using Xilium.CefGlue;

namespace GALDALIA.Cef.NanUI8
{
    public class CefInitializer : INanUICore
    {
        /// <summary>
        /// mainWin.GetCefWindow() must return a Formium, or the explicit cast below throws
        /// InvalidCastException.
        /// </summary>
        public void InitCef(GALDALIA.Cef.Core.Interface.ICefForm mainWin, GALDALIA.Plugin.Entity.RemoteDebuggingInfo setting = null)
        {
            string appRunDirectoryPath = AppDomain.CurrentDomain.BaseDirectory;
            string cachePath = Path.Combine(appRunDirectoryPath, "CefCache");

            WinFormium.CreateRuntimeBuilder(env =>
            {
                env.CustomCefCommandLineArguments(cmdLine =>
                {
                });

                env.CustomCefSettings(settings =>
                {
                    settings.WindowlessRenderingEnabled = true; //开启 off-screen渲染模式
                    settings.LogSeverity = CefLogSeverity.Disable; //关闭浏览器日志
                });

                env.CustomDefaultBrowserSettings(cefSettings =>
                {
                });

                env.UseExternalSubprocess(sb =>
                {
                    // The subprocess path is built from the application base directory, so the x86
                    // executable must sit beside the application.
                    sb.UseCustomSubprocessPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "NanUI8.BrowserSubprocess.x86.exe")); //子进程名称，此处为加载程序目录相对路径
                });

            }, app =>
            {
                app.UseLocalFileResource("http", "appclient.pages.example", Path.Combine(appRunDirectoryPath, @"AddIns"));
                // The host is the lower-cased application name and serves the whole run directory.
                app.UseLocalFileResource("http", PublicAppInfo.AppName.ToLower(), appRunDirectoryPath);
                app.UseMainWindow(context =>
                {
                    //主窗体

                    return (Formium)mainWin.GetCefWindow();
                });

            }).Build().Run();
        }
    }
}
