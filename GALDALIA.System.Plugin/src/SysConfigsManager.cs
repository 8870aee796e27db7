/*
 * Reads JSON config files from Config\{plugin}\{name} under the process working directory, either
 * whole as a type or as one value picked by a JSONPath. Both re-read the file on every call and
 * give null or the default when it is absent.
 */
using System;
using System.IO;
using GALDALIA.Plugin.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GALDALIA.System.Plugin
{
    /// <summary>
    /// 系统配置：程序目录（工作目录）Config\{插件名}\{配置名}.json
    /// </summary>
    [PluginExport(Name = "SysConfigsManager", Sort = 0)]
    public class SysConfigsManager : IPlugin, IConfigsManagerPlugin
    {
        public IPluginHost Host { get; set; }

        /// <summary>
        /// 配置文件路径，配置名不带扩展名时为.json
        /// </summary>
        public static string ConfigPath(string pluginName, string configName)
        {
            // A name without an extension gets .json, so GatewayConfig reads GatewayConfig.json,
            // while a.txt is used as is.
            var fileName = Path.HasExtension(configName) ? configName : configName + ".json";
            return Path.Combine(Environment.CurrentDirectory, "Config", pluginName, fileName);
        }

        public T ReadPluginConfig<T>(string pluginName, string configName) where T : class
        {
            var path = ConfigPath(pluginName, configName);
            return File.Exists(path) ? JsonConvert.DeserializeObject<T>(File.ReadAllText(path)) : null;
        }

        public T ReadConfigValueByPath<T>(string pluginName, string configName, string jsonPath)
        {
            var path = ConfigPath(pluginName, configName);
            var token = File.Exists(path) ? JObject.Parse(File.ReadAllText(path)).SelectToken(jsonPath) : null;
            // A missing file or a path that selects nothing gives default(T), such as null for
            // string or 0 for int.
            return token == null ? default(T) : token.ToObject<T>();
        }
    }
}
