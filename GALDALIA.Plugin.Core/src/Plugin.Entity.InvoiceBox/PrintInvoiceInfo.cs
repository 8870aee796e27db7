namespace GALDALIA.Plugin.Entity.InvoiceBox
{
    /// <summary>
    /// 打印配置
    /// </summary>
    public class PrintInvoiceInfo
    {
    }
}
