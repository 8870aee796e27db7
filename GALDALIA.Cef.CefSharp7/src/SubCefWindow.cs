/*
 * Secondary browser window built from a SubCefWindowInfo. The base constructor creates the browser
 * and registers CefObject, and then title, icon, border and bounds are applied and the URL is
 * loaded. Page script closes or hides the window through helper functions injected after each page
 * load, which reach CloseSubWin and HideSubWin through CefObject.
 */
using GALDALIA.Basic.Util.Helper;
using GALDALIA.Plugin.Core;
using GALDALIA.Plugin.Entity.CefModel;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace GALDALIA.Cef.CefSharp7
{
    /// <summary>
    /// 子窗体：页面可调用 closeSubWin()、hideSubWin()
    /// </summary>
    public class SubCefWindow : CefWindow
    {
        private readonly SubCefWindowInfo info;

        public SubCefWindow(SubCefWindowInfo subCefWindowInfo, IPluginHost host) : base(host)
        {
            info = subCefWindowInfo;
            Text = info.Title;
            // Falls back to the form's current icon when the info carries none; OpenSubWindow
            // fills WinIcon from the main window first.
            Icon = info.WinIcon ?? Icon;
            FormBorderStyle = info.BorderLess ? FormBorderStyle.None : FormBorderStyle.FixedSingle;
            // Manual positioning is needed for the Location set by WindowChangeLocation to take
            // effect.
            StartPosition = FormStartPosition.Manual;
            WindowChangeLocation(info.NormalWinBounds);
            // With oneTime false the script runs after every page load, so the helpers survive
            // reloads and navigation.
            CefWebBrowser.ExecuteScriptAsyncWhenPageLoaded("window.closeSubWin=function(){CefObject.CloseSubWin();};window.hideSubWin=function(){CefObject.HideSubWin();};", false);
            CefWebBrowser.Load(info.Url);
        }

        public void WindowChangeLocation(Rectangle rect)
        {
            // A maximized window ignores rect and uses MaxWinBounds. The size is applied to the
            // client area, so borders come on top of it.
            var bounds = info.Maximized ? info.MaxWinBounds : rect;
            Location = bounds.Location;
            ClientSize = bounds.Size;
            if (info.Maximized)
            {
                WindowState = FormWindowState.Maximized;
            }
        }

        public void ReLoadUrl(string url)
        {
            CefWebBrowser.Load(url);
        }

        public void CloseSubWin()
        {
            // Invoke runs Close on the form's UI thread and waits for it before the ShowMaster
            // handle is passed to Win32Helper.Win_ShowWindow.
            Invoke(new Action(Close));
            if (info.ShowMaster != IntPtr.Zero)
            {
                Win32Helper.Win_ShowWindow(info.ShowMaster);
            }
        }

        public void HideSubWin()
        {
            Invoke(new Action(Hide));
            // The callback runs only after the hide has finished, on the calling thread.
            info.HideCallback?.Invoke();
        }
    }
}
