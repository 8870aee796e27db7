/*
 * Process-wide settings held in one static instance, created on first use of the class; the
 * instance reference itself cannot be replaced.
 */
namespace GALDALIA.Plugin.Entity
{
    /// <summary>
    /// 不可重置的设置，全局一份
    /// </summary>
    public class UnableResetSetting
    {
        public static UnableResetSetting Instance { get; } = new UnableResetSetting();

        /// <summary>
        /// 浏览器内核：fx7、fx8、CefSharp79，其他为NanUI6
        /// </summary>
        public string CurrentCefFramework { get; set; }
    }
}
