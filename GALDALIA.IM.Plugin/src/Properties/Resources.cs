/*
 * Supplies the carousel's indicator, close and arrow bitmaps through a ResourceManager whose
 * lookup builds a blank image sized by the name's prefix, instead of reading stored resources.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.Resources;

namespace GALDALIA.IM.Plugin.Properties
{
    /// <summary>
    /// 图片资源：轮播窗的指示点、关闭与左右箭头，均为32位透明占位图（Tag为资源名）
    /// </summary>
    internal class Resources
    {
        internal static ResourceManager ResourceManager { get; } = new PlaceholderResourceManager();

        /// <summary>
        /// Each property access returns a new Bitmap, so repeated reads never share one image.
        /// </summary>
        internal static Bitmap lb_banner_off { get { return (Bitmap)ResourceManager.GetObject("lb_banner_off", null); } }

        internal static Bitmap lb_banner_on { get { return (Bitmap)ResourceManager.GetObject("lb_banner_on", null); } }

        internal static Bitmap lb_close_black { get { return (Bitmap)ResourceManager.GetObject("lb_close_black", null); } }

        internal static Bitmap lb_close_gray { get { return (Bitmap)ResourceManager.GetObject("lb_close_gray", null); } }

        internal static Bitmap lb_left_default { get { return (Bitmap)ResourceManager.GetObject("lb_left_default", null); } }

        internal static Bitmap lb_left_over { get { return (Bitmap)ResourceManager.GetObject("lb_left_over", null); } }

        internal static Bitmap lb_right_default { get { return (Bitmap)ResourceManager.GetObject("lb_right_default", null); } }

        internal static Bitmap lb_right_over { get { return (Bitmap)ResourceManager.GetObject("lb_right_over", null); } }

        private class PlaceholderResourceManager : ResourceManager
        {
            public override object GetObject(string name, CultureInfo culture)
            {
                // Names without the lb_ prefix get null, and the Bitmap casts in the properties
                // pass that null through.
                if (!name.StartsWith("lb_"))
                {
                    return null;
                }
                // Names starting lb_banner get 10x6 and names starting lb_close get 16x16; every
                // other lb_ name, such as the arrows, gets 16x18.
                var size = name.StartsWith("lb_banner") ? new Size(10, 6) : name.StartsWith("lb_close") ? new Size(16, 16) : new Size(16, 18);
                // The culture argument is ignored, and Tag records the requested name.
                return new Bitmap(size.Width, size.Height, PixelFormat.Format32bppArgb) { Tag = name };
            }
        }
    }
}
