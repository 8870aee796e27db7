/*
 * Reads shipped plugin configuration, either as a whole typed object or as one value selected by
 * JSON path.
 */
namespace GALDALIA.Plugin.Core
{
    /// <summary>
    /// 系统配置插件（SysConfigsManager）：读取随客户端发布的插件配置
    /// </summary>
    public interface IConfigsManagerPlugin
    {
        T ReadPluginConfig<T>(string pluginName, string configName) where T : class;

        T ReadConfigValueByPath<T>(string pluginName, string configName, string jsonPath);
    }
}
