/*
 * Options for opening a browser sub-window: id, title, URL, icon, border and display flags, normal
 * and maximized bounds, an owner handle and a hide callback. MaxWinBounds is read from the primary
 * screen when each instance is constructed, so later display changes are not reflected.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace GALDALIA.Plugin.Entity.CefModel
{
    /// <summary>
    /// 子窗体信息
    /// </summary>
    public class SubCefWindowInfo
    {
        public string WinId { get; set; }

        public string Title { get; set; }

        public string Url { get; set; }

        public Icon WinIcon { get; set; }

        public bool BorderLess { get; set; }

        public bool Maximized { get; set; }

        public bool Reload { get; set; }

        public bool ShowDialog { get; set; }

        public bool IsTopMost { get; set; }

        public bool IsVisible { get; set; }

        public Rectangle NormalWinBounds { get; set; }

        /// <summary>
        /// 最大化时的位置大小，默认为屏幕工作区
        /// </summary>
        public Rectangle MaxWinBounds { get; set; } = Screen.PrimaryScreen.WorkingArea;

        public IntPtr ShowMaster { get; set; }

        public Action HideCallback { get; set; }
    }
}
