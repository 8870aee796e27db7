/*
 * Child browser window that keeps CefWindow's bridge, context injection and popup handling. It
 * takes its address, title, icon, border and bounds from a SubCefWindowInfo, and its page also
 * gets closeSubWin and hideSubWin, both run on the UI thread.
 */
using GALDALIA.Basic.Util.Helper;
using GALDALIA.Plugin.Core;
using GALDALIA.Plugin.Entity.CefModel;
using NetDimension.NanUI8.JavaScript;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace GALDALIA.Cef.NanUI8
{
    /// <summary>
    /// 子窗体：沿用主窗体的路由（CefObject）、上下文与弹窗处理
    /// </summary>
    public class SubCefWindow : CefWindow
    {
        private SubCefWindowInfo SubCefWindowInfo { get; set; }

        public SubCefWindow(SubCefWindowInfo subCefWindowInfo, IPluginHost host) : base(host)
        {
            SubCefWindowInfo = subCefWindowInfo;
            // Manual placement lets the bounds set below take effect; Maximized only chooses which
            // rectangle is applied, the form is not put into the maximized state.
            StartPosition = FormStartPosition.Manual;
            CefForm.Text = SubCefWindowInfo.Title;
            if (SubCefWindowInfo.WinIcon != null)
                CefForm.Icon = SubCefWindowInfo.WinIcon;
            CefForm.FormBorderStyle = SubCefWindowInfo.BorderLess ? FormBorderStyle.None : FormBorderStyle.FixedSingle;
            WindowChangeLocation(SubCefWindowInfo.Maximized ? SubCefWindowInfo.MaxWinBounds : SubCefWindowInfo.NormalWinBounds);
        }

        /// <summary>
        /// 属性重载，返回子窗体配置中的地址
        /// </summary>
        public override string StartUrl => SubCefWindowInfo?.Url;

        /// <summary>
        /// 注册主窗体的JS对象后，再注册页面关闭、隐藏子窗体的函数
        /// </summary>
        protected override void OnReady()
        {
            // The base registration runs first, so the two page functions are added alongside
            // CefObject and the base handlers.
            base.OnReady();

            RegisterExternalObjectValue("closeSubWin", JavaScriptValue.CreateFunction(args =>
            {
                InvokeIfRequired(() =>
                {
                    CefForm.Close();
                    // After closing, the owner handle is passed to Win32Helper.Win_ShowWindow.
                    if (SubCefWindowInfo.ShowMaster != IntPtr.Zero)
                        Win32Helper.Win_ShowWindow(SubCefWindowInfo.ShowMaster);
                });
                return null;
            }));

            RegisterExternalObjectValue("hideSubWin", JavaScriptValue.CreateFunction(args =>
            {
                InvokeIfRequired(() =>
                {
                    // Hiding keeps the form alive, so OpenSubWindow reuses it for the same WinId.
                    CefForm.Hide();
                    SubCefWindowInfo?.HideCallback?.Invoke();
                });
                return null;
            }));
        }

        public void WindowChangeLocation(Rectangle rect)
        {
            CefForm.Location = rect.Location;
            // ClientSize sets the inner area, so on a bordered window the outer size grows by the
            // frame and caption.
            CefForm.ClientSize = rect.Size;
        }

        public void ReLoadUrl(string url)
        {
            LoadCefUrl(url);
        }
    }
}
