/*
 * Browser options: whether developer tools are shown and whether several engine versions are used.
 */
namespace GALDALIA.Plugin.Entity
{
    /// <summary>
    /// 浏览器自定义设置
    /// </summary>
    public class CefCustomSetting
    {
        public bool IsShowDevTool { get; set; }

        public bool UseMultiCefVersion { get; set; }
    }
}
