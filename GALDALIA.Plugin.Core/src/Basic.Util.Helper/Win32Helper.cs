/*
 * Control.FromHandle returns null for handles not owned by a Windows Forms control in this
 * process, so calls with those handles do nothing.
 */
using System;
using System.Windows.Forms;

namespace GALDALIA.Basic.Util.Helper
{
    /// <summary>
    /// 按窗口句柄显示、隐藏窗口（本进程的窗体）
    /// </summary>
    public static class Win32Helper
    {
        public static void Win_ShowWindow(IntPtr hwnd)
        {
            Control.FromHandle(hwnd)?.Show();
        }

        public static void Win_HideWindow(IntPtr hwnd)
        {
            Control.FromHandle(hwnd)?.Hide();
        }
    }
}
