/*
 * Loads plugin components with the Managed Extensibility Framework from subfolders of an AddIns
 * folder under the current directory and keeps them in Plugins as lazy exports identified by
 * Metadata.Name. LoadPlugins composes every subfolder at once. ImportSinglePlugin, the
 * ImportPlugin overloads and ReLoadAppPlugin instead build a catalog per call and append only
 * exports whose names are not yet present, so the first export seen for a name is the one kept.
 * Settings read once from AddIns\Third\PluginInfo.json map plugin names to folders and name
 * folders to skip, and folder paths loaded by the import methods are recorded so ReLoadAppPlugin
 * does not load them twice.
 */
using GALDALIA.Plugin.Core;
using GALDALIA.Plugin.Entity;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.Linq;
using System.Text;
using System.IO;
using Newtonsoft.Json;

namespace GALDALIA.Main.Startup
{
    public class PluginsManager
    {

        /// <summary>
        /// Static, so every PluginsManager instance shares it; each load method replaces it with a
        /// container over only the folders of that call, and LoadPlugins composes against the
        /// previous container when its own folder is missing.
        /// </summary>
        private static CompositionContainer container;

        /// <summary>
        /// Filled by ComposeParts in LoadPlugins, or grown by the import methods through Concat,
        /// which leaves it a chained enumerable rather than a List; each lookup by name walks it
        /// from the start.
        /// </summary>
        [ImportMany]
        public IEnumerable<Lazy<IPlugin, IMetadata>> Plugins { get; set; }

        /// <summary>
        /// Taken from the plugin named SysLog; every use is null-checked, so failures that happen
        /// before it loads go unlogged.
        /// </summary>
        ILogging logHelper { get; set; }


        public void LoadPlugins(string loadPath = "")
        {
            try
            {
                // The default root is <current directory>\AddIns; a non-empty loadPath replaces
                // it, and only its immediate subfolders are cataloged, not assemblies placed
                // directly in it.
                string pluginFolder =
                    new StringBuilder(Environment.CurrentDirectory).Append("\\AddIns").ToString();

                if (!string.IsNullOrEmpty(loadPath))
                {
                    pluginFolder = loadPath;
                }
                if (Directory.Exists(pluginFolder))
                {
                    AggregateCatalog catalog = new AggregateCatalog();

                    string[] pluginFolders = Directory.GetDirectories(pluginFolder);

                    foreach (var loadFolder in pluginFolders)
                    {
                        catalog.Catalogs.Add(new DirectoryCatalog(loadFolder));
                    }

                    container = new CompositionContainer(catalog);
                }
                // ImportMany sets Plugins from the exports of the current container, so this
                // replaces any list built by the other load methods. With no folder and no
                // container yet, an empty container leaves the list empty.
                (container ?? new CompositionContainer()).ComposeParts(this);
            }
            catch (System.Exception ex)
            {
                // Any failure, such as an unreadable assembly or a composition error, goes back to
                // the caller.
                throw ex;
            }
        }

        /// <summary>
        /// 导入单个插件
        /// </summary>
        /// <param name="pluginName"></param>
        /// <returns></returns>
        public Lazy<IPlugin, IMetadata> ImportSinglePlugin(string pluginName)
        {
            // The lookup first makes sure the logger is loaded, then searches the folder the
            // settings assign to pluginName, or, when none is assigned, every AddIns subfolder the
            // settings do not list, stopping at the first folder that exports the name.
            if (Plugins == null)
            {
                this.Plugins = new List<Lazy<IPlugin, IMetadata>>();
            }

            Lazy<IPlugin, IMetadata> plugin = null;

            string pluginFolder =
                       new StringBuilder(Environment.CurrentDirectory).Append("\\AddIns").ToString();
            string logPluginFolder =
                new StringBuilder(Environment.CurrentDirectory).Append("\\AddIns\\Logger").ToString();
            //加载日志模块
            pluginLoadInfo = GetPluginLoadInfo();
            // The logger is loaded first so that later load failures can be logged. Once logHelper
            // is set, this step is skipped. ImportPlugin reads ExceptCatalog from the settings
            // read just above; with no settings no folder is skipped.
            if (logHelper == null)
            {
                // The Logger folder goes through ImportPlugin like any other, so every export
                // found there joins Plugins as well.
                ImportPlugin(logPluginFolder, "SysLog");
                if (this.Plugins != null && this.Plugins.Count(p => p.Metadata.Name == "SysLog") > 0)
                {
                    // Reading Value creates the logger instance; the as-cast leaves logHelper null
                    // when the export does not implement ILogging, so the next call tries again.
                    logHelper = this.Plugins.FirstOrDefault(p => p.Metadata.Name == "SysLog").Value as ILogging;
                }
            }

            if (Directory.Exists(pluginFolder))
            {
                string pluginDirectory = string.Empty;

                string[] pluginFolders = Directory.GetDirectories(pluginFolder);
                if (pluginLoadInfo != null)
                {
                    // Example: if an entry has PluginCatalog Third and its PluginListInfo contains
                    // pluginName, the search is limited to <current directory>\AddIns\Third.
                    var pluginInfo = pluginLoadInfo.AddinsInfo?.Where(e => e.PluginListInfo.Contains(pluginName))?.FirstOrDefault();
                    if (pluginInfo != null)
                    {
                        pluginDirectory = System.IO.Path.Combine(pluginFolder, pluginInfo.PluginCatalog);
                    }
                }
                if (!string.IsNullOrEmpty(pluginDirectory))
                {
                    if (Directory.Exists(pluginDirectory))
                    {
                        plugin = ImportPlugin(pluginDirectory, pluginName);
                    }
                    else
                    {
                        // An assigned but missing folder ends the search with null and a debug
                        // message; no other folder is tried.
                        logHelper?.Debug(new StringBuilder("插件名：").Append(pluginName)
                           .Append("。对应目录不存在:").Append(pluginDirectory).ToString());
                        return null;
                    }
                }
                else
                {
                    foreach (var loadFolder in pluginFolders)
                    {
                        DirectoryInfo folderInfo = new DirectoryInfo(loadFolder);
                        // Folders named in the settings, compared without case, are skipped here,
                        // so only unlisted folders are probed, in the order
                        // Directory.GetDirectories returns them; with no settings every subfolder
                        // is probed, the Logger folder included.
                        PluginInfo pluginInfo = pluginLoadInfo?.AddinsInfo?.Where(e => e.PluginCatalog.ToLower() == folderInfo.Name.ToLower()).FirstOrDefault();
                        if (pluginInfo == null)
                        {
                            plugin = ImportPlugin(loadFolder, pluginName);
                            if (plugin != null)
                                break;
                        }
                    }
                }
            }
            // No warning is written for an empty name.
            if (plugin == null && !string.IsNullOrEmpty(pluginName))
            {
                logHelper?.Warn(new StringBuilder("未找到插件名").Append(pluginName).ToString());
            }
            return plugin;
        }

        public Lazy<IPlugin, IMetadata> ImportPlugin(string pluginPath, string pluginName)
        {
            try
            {
                var lastFolder = new DirectoryInfo(pluginPath);
                // Only the last folder name is compared with ExceptCatalog, so an excluded name is
                // skipped wherever that folder sits, and the path is then not recorded as loaded.
                if (pluginLoadInfo?.ExceptCatalog?.Contains(lastFolder.Name) == true)
                {
                    return null;
                }
                Lazy<IPlugin, IMetadata> plugin = null;
                AggregateCatalog catalog = new AggregateCatalog();

                catalog.Catalogs.Add(new DirectoryCatalog(pluginPath));

                // Replacing the shared container leaves only this folder's catalog in it.
                container = new CompositionContainer(catalog);

                // The exports are lazy; plugin objects are created only when Value is read.
                var exports = container.GetExports<IPlugin, IMetadata>();

                if (this.Plugins == null)
                {
                    this.Plugins = new List<Lazy<IPlugin, IMetadata>>();
                }

                if (exports != null)
                {
                    exports.ToList().ForEach(f =>
                    {
                        // An export whose name is already present is not added, yet it can still
                        // be returned below, so the returned export may be a different object from
                        // the one kept in Plugins.
                        Lazy<IPlugin, IMetadata> existing = this.Plugins.FirstOrDefault(p => p.Metadata.Name == f.Metadata.Name);
                        if (existing == null)
                        {
                            this.Plugins = this.Plugins.Concat(new List<Lazy<IPlugin, IMetadata>>() { f });
                        }
                        // If several exports in the folder share pluginName, the last one is
                        // returned.
                        if (f.Metadata.Name == pluginName)
                            plugin = f;
                    });
                }

                // Paths are stored as passed in, and ReLoadAppPlugin checks them by exact string
                // comparison, so a different casing or a trailing separator counts as a new
                // folder.
                if (!loadedPluginCatalog.Contains(pluginPath))
                {
                    loadedPluginCatalog.Add(pluginPath);
                }
                return plugin;
            }
            catch (System.Exception ex)
            {

                // Load failures, such as a missing folder or an assembly that cannot be read,
                // return null and are logged only once logHelper exists.
                if (logHelper != null)
                {
                    this.logHelper.Error(new StringBuilder("插件加载失败，插件目录：").Append(pluginPath).ToString());
                    this.logHelper.Error("插件加载失败，异常信息：", ex);
                }
                return null;
            }
        }

        /// <summary>
        /// Works like the two-argument overload without looking for a name; the path is added
        /// without a Contains check, so the bag can hold it more than once, and failures end here
        /// after optional logging.
        /// </summary>
        public void ImportPlugin(string pluginPath)
        {
            try
            {
                var lastFolder = new DirectoryInfo(pluginPath);
                if (pluginLoadInfo?.ExceptCatalog?.Contains(lastFolder.Name) == true)
                {
                    return;
                }
                AggregateCatalog catalog = new AggregateCatalog();

                catalog.Catalogs.Add(new DirectoryCatalog(pluginPath));

                container = new CompositionContainer(catalog);

                var exports = container.GetExports<IPlugin, IMetadata>();

                if (this.Plugins == null)
                {
                    this.Plugins = new List<Lazy<IPlugin, IMetadata>>();
                }

                if (exports != null)
                {
                    exports.ToList().ForEach(f =>
                    {
                        Lazy<IPlugin, IMetadata> existing = this.Plugins.FirstOrDefault(p => p.Metadata.Name == f.Metadata.Name);
                        if (existing == null)
                        {
                            this.Plugins = this.Plugins.Concat(new List<Lazy<IPlugin, IMetadata>>() { f });
                        }
                    });
                }
                loadedPluginCatalog.Add(pluginPath);
            }
            catch (System.Exception ex)
            {

                if (logHelper != null)
                {
                    this.logHelper.Error(new StringBuilder("插件加载失败，插件目录：").Append(pluginPath).ToString());
                    this.logHelper.Error("插件加载失败，异常信息：", ex);
                }
            }
        }

        void ResetPlugins()
        {
        }

        /// <summary>
        /// 加载插件
        /// </summary>
        /// <param name="pluginCatalogs">插件目录</param>
        public void ReLoadAppPlugin(List<string> pluginCatalogs)
        {
            // Entries in pluginCatalogs are folder names relative to <current directory>\AddIns,
            // so Third becomes <current directory>\AddIns\Third; every new folder goes into one
            // catalog and one container.
            try
            {
                string pluginFolder = Path.Combine(Environment.CurrentDirectory, "AddIns");
                if (Directory.Exists(pluginFolder))
                {
                    List<string> loadPluginFolders = new List<string>();

                    AggregateCatalog catalog = new AggregateCatalog();
                    // With a null list nothing is loaded and the container is left as it was.
                    if (pluginCatalogs != null)
                    {
                        // Settings are read here only if no earlier call has loaded them.
                        pluginLoadInfo = pluginLoadInfo ?? GetPluginLoadInfo();
                        foreach (var pluginCatalog in pluginCatalogs)
                        {
                            string loadFolder = Path.Combine(pluginFolder, pluginCatalog);

                            DirectoryInfo folderInfo = new DirectoryInfo(loadFolder);

                            if (pluginLoadInfo?.ExceptCatalog?.Contains(folderInfo.Name) == true)
                            {
                                continue;
                            }

                            // Folders already recorded by ImportPlugin or an earlier call are not
                            // loaded again.
                            if (loadedPluginCatalog.Contains(loadFolder))
                            {
                                continue;
                            }
                            else
                            {
                                catalog.Catalogs.Add(new DirectoryCatalog(loadFolder));
                                loadPluginFolders.Add(loadFolder);
                            }
                        }

                        // The container is replaced even when every folder was skipped, leaving it
                        // with an empty catalog.
                        container = new CompositionContainer(catalog);

                        var exports = container.GetExports<IPlugin, IMetadata>();

                        if (this.Plugins == null)
                        {
                            this.Plugins = new List<Lazy<IPlugin, IMetadata>>();
                        }

                        if (exports != null)
                        {
                            exports.ToList().ForEach(f =>
                            {
                                Lazy<IPlugin, IMetadata> existing = this.Plugins.FirstOrDefault(p => p.Metadata.Name == f.Metadata.Name);
                                if (existing == null)
                                {
                                    this.Plugins = this.Plugins.Concat(new List<Lazy<IPlugin, IMetadata>>() { f });
                                }
                            });
                        }
                    }
                    // Folders are recorded only after all exports were merged, so a failure while
                    // loading records none of them.
                    for (int i = 0; i < loadPluginFolders.Count; i++)
                    {
                        if (!loadedPluginCatalog.Contains(loadPluginFolders[i]))
                            loadedPluginCatalog.Add(loadPluginFolders[i]);
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Failures are passed to the caller.
                throw ex;
            }
        }

        /// <summary>
        /// 加载插件的目录
        /// </summary>
        ConcurrentBag<string> loadedPluginCatalog = new ConcurrentBag<string>();

        #region 引擎扩展

        /// <summary>
        /// 通过类型创建实例
        /// </summary>
        /// <param name="pluginName"></param>
        /// <returns></returns>
        public IPlugin CreateByContainer(string pluginName)
        {
            // Plugins must already be set by a load method, since FirstOrDefault throws on a null
            // sequence; the first export with the name is used, and its Value creates the instance
            // on first read and returns that same object afterwards.
            var export = Plugins.FirstOrDefault(p=>p.Metadata.Name==pluginName);
            if(export!=null)
            {
                return export.Value;
            }
            return null;
        }

        public void GetPluginList()
        {

        }

        #endregion
        /// <summary>
        /// Cached settings from PluginInfo.json; stays null until GetPluginLoadInfo reads a
        /// non-empty file.
        /// </summary>
        PluginLoadInfo pluginLoadInfo { get; set; }

        /// <summary>
        /// 获取插件信息
        /// </summary>
        /// <returns></returns>
        public PluginLoadInfo GetPluginLoadInfo()
        {
            // The file is read only while nothing is cached; File.ReadAllText throws when the file
            // or its folder is missing, and an empty file leaves the cache null so the next call
            // reads it again.
            if (pluginLoadInfo == null)
            {
                var pFile = Path.Combine(Environment.CurrentDirectory, "AddIns", "Third", "PluginInfo.json");
                var pText = File.ReadAllText(pFile);
                if (!string.IsNullOrEmpty(pText))
                {
                    pluginLoadInfo = JsonConvert.DeserializeObject<PluginLoadInfo>(pText);
                }
            }
            return pluginLoadInfo;
        }
    }

    /// <summary>
    /// Treats two exports as equal when their Metadata.Name values match; an export with no
    /// metadata or no name equals only itself.
    /// </summary>
    public class PluginComparer : IEqualityComparer<Lazy<IPlugin, IMetadata>>
    {
        public bool Equals(Lazy<IPlugin, IMetadata> x, Lazy<IPlugin, IMetadata> y)
        {
            if (object.ReferenceEquals(x, y))
            {
                return true;
            }
            if (x.Metadata == null || y.Metadata == null)
            {
                return false;
            }
            if (x.Metadata.Name == null || y.Metadata.Name == null)
            {
                return false;
            }
            return x.Metadata.Name == y.Metadata.Name;
        }

        public int GetHashCode(Lazy<IPlugin, IMetadata> plugin)
        {
            // Hashes by name and returns 0 for a null export, metadata or name, so any two exports
            // that Equals matches always share a hash.
            if (plugin == null)
            {
                return 0;
            }
            if (plugin.Metadata == null)
            {
                return 0;
            }
            if (plugin.Metadata.Name == null)
            {
                return 0;
            }
            int hashObjName = plugin.Metadata.Name.GetHashCode();
            return hashObjName;
        }

    }


}
