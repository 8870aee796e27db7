namespace GALDALIA.Plugin.Entity.InvoiceBox
{
    /// <summary>
    /// 上传配置
    /// </summary>
    public class InvoiceUploadConfig
    {
    }
}
