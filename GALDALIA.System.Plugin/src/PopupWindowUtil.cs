/*
 * Opens the ad page from adInfo in an 800 by 600 sub-window with the id ProtocolAd, centred on the
 * primary screen's working area, always visible and reloaded.
 */
using System.Drawing;
using System.Windows.Forms;
using GALDALIA.Plugin.Core;
using GALDALIA.Plugin.Core.Interface;
using GALDALIA.Plugin.Entity.CefModel;
using GALDALIA.Plugin.Entity.ElectronInvoice;

namespace GALDALIA.System.Plugin
{
    /// <summary>
    /// 弹窗：在居中的子浏览器窗体中打开广告页
    /// </summary>
    [PluginExport(Name = "PopupWindowUtil", Sort = 0)]
    public class PopupWindowUtil : IPlugin, IPopupWindowPlugin
    {
        public IPluginHost Host { get; set; }

        public void PopupWindowTask(RespProcotolAdInfo adInfo)
        {
            var screen = Screen.PrimaryScreen.WorkingArea;
            // A 1920 by 1040 working area gives a left of 560 and a top of 220; an area smaller
            // than 800 by 600 gives negative offsets.
            var bounds = new Rectangle((screen.Width - 800) / 2, (screen.Height - 600) / 2, 800, 600);
            Host.CefWindow?.OpenSubWindow(new SubCefWindowInfo
            {
                WinId = "ProtocolAd",
                Title = adInfo.Title,
                Url = adInfo.Url,
                NormalWinBounds = bounds,
                IsVisible = true,
                Reload = true
            });
        }
    }
}
