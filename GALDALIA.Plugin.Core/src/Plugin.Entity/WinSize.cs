/*
 * Window size that applies to one range of screen widths; AppInfo keeps a list of these next to
 * its fixed master sizes.
 */
namespace GALDALIA.Plugin.Entity
{
    /// <summary>
    /// 窗体大小，StartingRange与EndRange为适用的屏幕宽度区间
    /// </summary>
    public class WinSize
    {
        public int Width { get; set; }

        public int Height { get; set; }

        public int StartingRange { get; set; }

        public int EndRange { get; set; }
    }
}
