/*
 * Request for floating-window settings, identified by product name, tax number and disk number.
 */
namespace GALDALIA.Plugin.Entity.InvoiceData
{
    /// <summary>
    /// 悬浮窗配置请求
    /// </summary>
    public class ReqSuspensionSetting
    {
        public string ProductName { get; set; }

        public string TaxNo { get; set; }

        public string DiskNo { get; set; }
    }
}
