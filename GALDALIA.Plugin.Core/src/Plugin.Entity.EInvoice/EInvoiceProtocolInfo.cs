namespace GALDALIA.Plugin.Entity.EInvoice
{
    /// <summary>
    /// 用户协议签署情况
    /// </summary>
    public class EInvoiceProtocolInfo
    {
        /// <summary>
        /// 是否已同意协议
        /// </summary>
        public bool IsEmpower { get; set; }
    }
}
