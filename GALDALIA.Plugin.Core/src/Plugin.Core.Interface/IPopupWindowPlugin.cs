using GALDALIA.Plugin.Entity.ElectronInvoice;

namespace GALDALIA.Plugin.Core.Interface
{
    /// <summary>
    /// 弹窗插件（PopupWindowUtil）
    /// </summary>
    public interface IPopupWindowPlugin
    {
        /// <summary>
        /// 弹出广告窗口
        /// </summary>
        void PopupWindowTask(RespProcotolAdInfo adInfo);
    }
}
