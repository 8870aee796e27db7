/*
 * Clears the current disk on logout by assigning an empty TaxDiskInfo rather than null, so readers
 * of Host.TaxDiskInfo members keep working and see no tax number.
 */
using GALDALIA.Plugin.Core;
using GALDALIA.Plugin.Core.Interface;
using GALDALIA.Plugin.Entity;

namespace GALDALIA.System.Plugin
{
    /// <summary>
    /// 开票：退出登录时清除当前开票税盘
    /// </summary>
    [PluginExport(Name = "OpenInvoice", Sort = 0)]
    public class OpenInvoice : IPlugin, IOpenInvoicePlugin
    {
        public IPluginHost Host { get; set; }

        public void LogOut()
        {
            Host.TaxDiskInfo = new TaxDiskInfo();
            Host.Logger?.Info("开票已退出登录");
        }
    }
}
