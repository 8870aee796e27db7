/*
 * Invoicing software state, holding the tax disk it last used.
 */
using GALDALIA.Plugin.Entity;

namespace GALDALIA.Plugin.Entity.InvoiceSoft
{
    /// <summary>
    /// 当前开票软件信息
    /// </summary>
    public class InvoiceSoftInfo
    {
        public KpSoftDiskInfo LastSoftTaxInfo { get; set; }
    }
}
