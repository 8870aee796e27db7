/*
 * Manages one tray icon through a shared Instance. Init creates and shows it and routes left
 * clicks to NotifyIconMouseLeftClickEvent; SetMenu attaches a context menu, Blink turns a flashing
 * timer on or off, and Dispose removes the icon. Init must run first: SetMenu throws before it,
 * while Blink does nothing.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace GALDALIA.Basic.Util.Helper
{
    /// <summary>
    /// 托盘图标：文字、图标、菜单、左键单击与闪烁
    /// </summary>
    public class NotifyIconProvider : IDisposable
    {
        public static NotifyIconProvider Instance { get; } = new NotifyIconProvider();

        private Icon icon;
        private Icon blinkIcon;
        private Timer blinkTimer;

        public NotifyIcon NotifyIcon { get; private set; }

        public event MouseEventHandler NotifyIconMouseLeftClickEvent;

        /// <summary>
        /// 创建托盘图标，blinkIcon为闪烁时交替显示的图标（为空时闪烁为隐现）
        /// </summary>
        public void Init(IContainer components, string text, Icon icon, Icon blinkIcon)
        {
            this.icon = icon;
            this.blinkIcon = blinkIcon;
            NotifyIcon = new NotifyIcon(components);
            NotifyIcon.Text = text;
            NotifyIcon.Icon = icon;
            NotifyIcon.Visible = true;
            NotifyIcon.MouseClick += (sender, e) =>
            {
                if (e.Button == MouseButtons.Left)
                {
                    NotifyIconMouseLeftClickEvent?.Invoke(sender, e);
                }
            };
        }

        public void SetMenu(ContextMenuStrip menu)
        {
            NotifyIcon.ContextMenuStrip = menu;
        }

        /// <summary>
        /// 开始或停止闪烁（每500毫秒切换图标）
        /// </summary>
        public void Blink(bool blink)
        {
            if (NotifyIcon == null)
            {
                return;
            }
            if (blinkTimer == null)
            {
                // Created on first use; a Windows Forms timer ticks on the UI thread, so Blink
                // belongs on that thread.
                blinkTimer = new Timer { Interval = 500 };
                // Swaps by reference: when the original icon is showing it switches to blinkIcon,
                // and any other icon switches back to the original.
                blinkTimer.Tick += (sender, e) => NotifyIcon.Icon = NotifyIcon.Icon == icon ? blinkIcon : icon;
            }
            blinkTimer.Enabled = blink;
            if (!blink)
            {
                // Stopping restores the original icon, so the tray never stays in its alternate
                // state.
                NotifyIcon.Icon = icon;
            }
        }

        public void Dispose()
        {
            blinkTimer?.Dispose();
            if (NotifyIcon != null)
            {
                // Hiding first takes the icon out of the tray before it is disposed.
                NotifyIcon.Visible = false;
                NotifyIcon.Dispose();
            }
        }
    }
}
