/*
 * Tax website request; its organisation and tenant ids are numeric, unlike the string TenantId in
 * TenantInfo.
 */
namespace GALDALIA.Plugin.Entity.InvoiceData
{
    /// <summary>
    /// 税局网站请求
    /// </summary>
    public class ReqQdTaxWeb
    {
        public long OrgId { get; set; }

        public long TenantId { get; set; }

        public string TaxAuthorityCode { get; set; }

        public string TaxNo { get; set; }
    }
}
