/*
 * One child-form plugin entry, identified by its control name.
 */
namespace GALDALIA.Plugin.Entity
{
    /// <summary>
    /// 子窗体插件
    /// </summary>
    public class StartupChildInfo
    {
        public string ControlName { get; set; }
    }
}
