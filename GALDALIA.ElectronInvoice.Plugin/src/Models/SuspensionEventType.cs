/*
 * Three click actions; ShowWin, declared first, is the default value.
 */
namespace GALDALIA.ElectronInvoice.Plugin.Models
{
    /// <summary>
    /// 浮框点击动作：打开主窗体页面、打开指引视频、无
    /// </summary>
    public enum SuspensionEventType
    {
        ShowWin,
        ShowGuide,
        ShowPage
    }
}
