/*
 * Reads and writes per-plugin configuration objects under the user data directory, addressed by
 * plugin name, file name and folder.
 */
namespace GALDALIA.Plugin.Core.Interface
{
    /// <summary>
    /// 用户配置插件（UserConfigsManager）：用户数据目录下的插件配置
    /// </summary>
    public interface IUserConfigsManagerPlugin
    {
        T ReadPluginConfig<T>(string pluginName, string fileName, string folder) where T : class;

        bool CreatePluginConfig<T>(string pluginName, string fileName, T config, string folder);
    }
}
