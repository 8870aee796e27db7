/*
 * Holds the expanded panel's width and height and the images shown in it; the list is null until
 * assigned.
 */
using System.Collections.Generic;

namespace GALDALIA.ElectronInvoice.Plugin.Models
{
    /// <summary>
    /// 福利展开框：大小与自上而下的图片
    /// </summary>
    public class SuspensionExpandInfo
    {
        public int ImageHeight { get; set; }

        public int ImageWidth { get; set; }

        public List<SuspensionWinImageInfo> SuspensionWinImageList { get; set; }
    }
}
