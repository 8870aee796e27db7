/*
 * Shared access type plus the OperateJson and HijackOperateJson strings.
 */
namespace GALDALIA.Plugin.Entity.Common
{
    /// <summary>
    /// 通用信息
    /// </summary>
    public class CommonInfo
    {
        public string AccessType { get; set; }

        public string OperateJson { get; set; }

        public string HijackOperateJson { get; set; }
    }
}
