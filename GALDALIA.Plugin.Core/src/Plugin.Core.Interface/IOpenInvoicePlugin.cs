/*
 * Invoicing plugin contract that exposes only a log-out operation.
 */
namespace GALDALIA.Plugin.Core.Interface
{
    /// <summary>
    /// 开票插件（OpenInvoice）
    /// </summary>
    public interface IOpenInvoicePlugin
    {
        void LogOut();
    }
}
