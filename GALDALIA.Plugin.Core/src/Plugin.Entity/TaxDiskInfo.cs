/*
 * Current invoicing tax disk shared through IPluginHost. ENVCheckerUtil and BuriedPoint read its
 * TaxNo, and a null instance or an empty TaxNo means there is no current disk.
 */
namespace GALDALIA.Plugin.Entity
{
    /// <summary>
    /// 当前开票税盘
    /// </summary>
    public class TaxDiskInfo
    {
        public string TaxNo { get; set; }

        public string DiskNo { get; set; }

        public string CompanyName { get; set; }

        public string DiskType { get; set; }

        public string TaxAuthorityCode { get; set; }

        public string AccessType { get; set; }

        public string Operate { get; set; }

        public string ProductName { get; set; }

        public string OperateJson { get; set; }
    }
}
