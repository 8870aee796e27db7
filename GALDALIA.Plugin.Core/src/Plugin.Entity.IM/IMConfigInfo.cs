/*
 * Online customer-service configuration holding the single IsPopbxw flag.
 */
namespace GALDALIA.Plugin.Entity.IM
{
    /// <summary>
    /// 在线客服配置
    /// </summary>
    public class IMConfigInfo
    {
        public bool IsPopbxw { get; set; }
    }
}
