/*
 * Tax disk used by the invoicing software; only its tax number is kept.
 */
namespace GALDALIA.Plugin.Entity
{
    /// <summary>
    /// 开票软件使用的税盘
    /// </summary>
    public class KpSoftDiskInfo
    {
        public string TaxNo { get; set; }
    }
}
