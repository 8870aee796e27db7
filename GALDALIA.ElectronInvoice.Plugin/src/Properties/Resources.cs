/*
 * Serves images by name through a private ResourceManager that builds a new transparent 32-bit
 * ARGB bitmap on each request, 240×179 for rafflepage and 252×139 for the frames. Because every
 * call returns a fresh Bitmap, each caller owns the one it gets.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.Resources;

namespace GALDALIA.ElectronInvoice.Plugin.Properties
{
    /// <summary>
    /// 图片资源：浮框动画帧（bl1-bl13、mv1-mv36）与福利图（rafflepage），均为32位透明占位图
    /// </summary>
    internal class Resources
    {
        internal static ResourceManager ResourceManager { get; } = new PlaceholderResourceManager();

        internal static Bitmap rafflepage
        {
            get { return (Bitmap)ResourceManager.GetObject("rafflepage"); }
        }

        private class PlaceholderResourceManager : ResourceManager
        {
            public override object GetObject(string name)
            {
                return GetObject(name, null);
            }

            public override object GetObject(string name, CultureInfo culture)
            {
                int index;
                if (name == "rafflepage")
                {
                    return new Bitmap(240, 179, PixelFormat.Format32bppArgb);
                }
                // Names longer than two characters are checked by parsing what follows the
                // two-letter prefix: "mv07" parses to 7 and matches, "bl14" is out of range, and
                // any other name returns null.
                if (name.Length > 2 && int.TryParse(name.Substring(2), out index)
                    && ((name.StartsWith("bl") && index >= 1 && index <= 13) || (name.StartsWith("mv") && index >= 1 && index <= 36)))
                {
                    return new Bitmap(252, 139, PixelFormat.Format32bppArgb);
                }
                return null;
            }
        }
    }
}
