/*
 * Reads screen DPI through a Graphics created on the desktop window and disposed on every access;
 * 100% scaling typically gives 96 and 150% gives 144.
 */
using System;
using System.Drawing;

namespace GALDALIA.Basic.Util.Helper
{
    /// <summary>
    /// 屏幕分辨率（DPI）
    /// </summary>
    public static class ResolutionHelper
    {
        public static float DpiX
        {
            get
            {
                using (var g = Graphics.FromHwnd(IntPtr.Zero))
                {
                    return g.DpiX;
                }
            }
        }

        public static float DpiY
        {
            get
            {
                using (var g = Graphics.FromHwnd(IntPtr.Zero))
                {
                    return g.DpiY;
                }
            }
        }
    }
}
