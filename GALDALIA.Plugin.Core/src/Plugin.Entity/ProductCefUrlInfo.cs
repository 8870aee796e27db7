/*
 * Product page URLs, holding the QdInvoiceUrl address.
 */
namespace GALDALIA.Plugin.Entity
{
    /// <summary>
    /// 产品页面地址
    /// </summary>
    public class ProductCefUrlInfo
    {
        public string QdInvoiceUrl { get; set; }
    }
}
