/*
 * Last recorded local cache clear: the version and UI version sign at that time.
 */
namespace GALDALIA.Plugin.Entity.CefModel
{
    /// <summary>
    /// 本地缓存清理记录
    /// </summary>
    public class LocalClearCacheInfo
    {
        public string LastVersion { get; set; }

        public string UIVersionSign { get; set; }
    }
}
