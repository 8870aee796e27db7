namespace GALDALIA.Plugin.Entity.InvoiceBox
{
    /// <summary>
    /// 开票系统参数配置
    /// </summary>
    public class MadeInvoiceConfig
    {
    }
}
