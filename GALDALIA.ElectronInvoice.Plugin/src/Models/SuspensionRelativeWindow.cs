/*
 * Pairs a disk type with Left and Top offsets, which FloatWindowInit adds to the followed window's
 * position.
 */
namespace GALDALIA.ElectronInvoice.Plugin.Models
{
    /// <summary>
    /// 浮框跟随的窗体：税盘类型，浮框相对该窗体左上角的位置
    /// </summary>
    public class SuspensionRelativeWindow
    {
        public string DiskType { get; set; }

        public int Left { get; set; }

        public int Top { get; set; }
    }
}
