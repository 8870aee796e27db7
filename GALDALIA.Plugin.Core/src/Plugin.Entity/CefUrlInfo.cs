/*
 * Configured URLs for the helper and video pages.
 */
namespace GALDALIA.Plugin.Entity
{
    /// <summary>
    /// 页面地址
    /// </summary>
    public class CefUrlInfo
    {
        public string BWHelperUrl { get; set; }

        public string VideoUrl { get; set; }
    }
}
