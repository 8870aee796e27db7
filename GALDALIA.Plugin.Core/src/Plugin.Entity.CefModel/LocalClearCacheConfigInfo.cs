/*
 * Configuration for local cache clearing: a minimum local version and a UI version sign.
 */
namespace GALDALIA.Plugin.Entity.CefModel
{
    /// <summary>
    /// 本地缓存清理配置
    /// </summary>
    public class LocalClearCacheConfigInfo
    {
        public string MiniLocalVersion { get; set; }

        public string UIVersionSign { get; set; }
    }
}
