/*
 * Request for a protocol advertisement, keyed by tax number, disk number, product and version.
 */
namespace GALDALIA.Plugin.Entity.ElectronInvoice
{
    /// <summary>
    /// 协议广告请求
    /// </summary>
    public class ReqProcotolAd
    {
        public string TaxNo { get; set; }

        public string DiskNo { get; set; }

        public string ProductName { get; set; }

        public string Version { get; set; }
    }
}
