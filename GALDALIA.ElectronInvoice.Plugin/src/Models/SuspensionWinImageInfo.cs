/*
 * Describes one image of the expanded panel: its order, its height, the address opened on click,
 * and whether it opens in the main window.
 */
namespace GALDALIA.ElectronInvoice.Plugin.Models
{
    /// <summary>
    /// 展开框中的一张图片：顺序、高度与点击打开的地址
    /// </summary>
    public class SuspensionWinImageInfo
    {
        public int Index { get; set; }

        public int ImageHeight { get; set; }

        public string ContentUrl { get; set; }

        /// <summary>
        /// 是否在主窗体内打开
        /// </summary>
        public bool IsInnerUrl { get; set; }
    }
}
