/*
 * Base plugin contract; its only member is the host reference.
 */
namespace GALDALIA.Plugin.Core
{
    /// <summary>
    /// 插件：由MEF导出，宿主在取用时设置Host
    /// </summary>
    public interface IPlugin
    {
        IPluginHost Host { get; set; }
    }
}
