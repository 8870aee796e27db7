using System.Windows.Forms;

namespace GALDALIA.Plugin.Core.Interface
{
    /// <summary>
    /// 电子发票主界面插件（ElectronInvoice）
    /// </summary>
    public interface IElectronInvoice : IPlugin, IAppForm
    {
        /// <summary>
        /// 显示主窗体并打开url
        /// </summary>
        void ShowWin(string url, IWin32Window owner = null);
    }
}
