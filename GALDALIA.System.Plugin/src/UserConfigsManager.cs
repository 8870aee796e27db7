/*
 * Stores per-user JSON files under the roaming AppData folder at
 * BWBC\{Master}\{folder}\{plugin}\{file}. ReadPluginConfig gives null when the file is absent.
 * CreatePluginConfig creates missing folders, overwrites any existing file, and on failure logs
 * and returns false.
 */
using System;
using System.IO;
using GALDALIA.Plugin.Core;
using GALDALIA.Plugin.Core.Interface;
using Newtonsoft.Json;

namespace GALDALIA.System.Plugin
{
    /// <summary>
    /// 用户配置：用户数据目录%AppData%\BWBC\{主插件}\{目录}\{插件名}\{文件名}
    /// </summary>
    [PluginExport(Name = "UserConfigsManager", Sort = 0)]
    public class UserConfigsManager : IPlugin, IUserConfigsManagerPlugin
    {
        public IPluginHost Host { get; set; }

        private string ConfigPath(string pluginName, string fileName, string folder)
        {
            // A null Master or folder becomes an empty string, which Path.Combine skips. Master X,
            // folder Common, plugin ENVCheckerUtil and file f give
            // AppData\BWBC\X\Common\ENVCheckerUtil\f, with no .json added, unlike
            // SysConfigsManager.
            var userPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "BWBC", Host.StartupInfo?.Master ?? string.Empty);
            return Path.Combine(userPath, folder ?? string.Empty, pluginName, fileName);
        }

        public T ReadPluginConfig<T>(string pluginName, string fileName, string folder) where T : class
        {
            var path = ConfigPath(pluginName, fileName, folder);
            return File.Exists(path) ? JsonConvert.DeserializeObject<T>(File.ReadAllText(path)) : null;
        }

        public bool CreatePluginConfig<T>(string pluginName, string fileName, T config, string folder)
        {
            try
            {
                var path = ConfigPath(pluginName, fileName, folder);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, JsonConvert.SerializeObject(config));
                return true;
            }
            catch (Exception ex)
            {
                Host.Logger?.Error("用户配置保存失败：", ex);
                return false;
            }
        }
    }
}
