/*
 * Record of a cache clear: the date and the UI version it applied to.
 */
namespace GALDALIA.Plugin.Entity.CefModel
{
    /// <summary>
    /// 缓存清理记录
    /// </summary>
    public class ClearCacheInfo
    {
        public string ClearDate { get; set; }

        public string UIVersion { get; set; }
    }
}
