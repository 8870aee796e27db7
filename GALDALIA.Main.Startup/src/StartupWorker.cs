/*
 * Holds a PluginService in the static GlobalService.HostService. PluginInfo and PluginLoadInfo are
 * plain carriers for plugin catalog paths, descriptions, dll names and catalogs to skip.
 * PluginService is a DynamicObject. A dynamic read of an undeclared member name, the indexer,
 * GetStartPluginForm or GetStartCefForm each first look for that name among the plugins its
 * PluginsManager already holds, and import just that one plugin when it is missing. The resolved
 * plugin gets this service as its Host, so plugins reach each other and the shared settings
 * objects created in the constructor through this same instance.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Windows.Forms;
using GALDALIA.Cef.Core.Interface;
using GALDALIA.Plugin.Core;
using GALDALIA.Plugin.Entity;
using GALDALIA.Plugin.Entity.CommonEnums;
using GALDALIA.Plugin.Entity.ConfigModel;
using GALDALIA.Plugin.Entity.Init;
using GALDALIA.Plugin.Entity.InvoiceBox;
using GALDALIA.Plugin.Entity.InvoiceSoft;

namespace GALDALIA.Main.Startup
{
    /// <summary>
    /// 全局共享静态资源
    /// </summary>
    public static class GlobalService
    {
        /// <summary>
        /// 插件宿主服务
        /// </summary>
        public static PluginService HostService = new PluginService();
    }

    /// <summary>
    /// 插件加载信息
    /// </summary>
    public class PluginLoadInfo
    {
        /// <summary>
        /// 加载插件的信息集合
        /// </summary>
        public List<PluginInfo> AddinsInfo { get; set; }

        /// <summary>
        /// 以下类别无须加载
        /// </summary>
        public List<string> ExceptCatalog { get; set; }
    }

    /// <summary>
    /// 提前预置插件的配置信息
    /// </summary>
    public class PluginInfo
    {
        /// <summary>
        /// 插件类存放路径（程序集：必须与此配置完全符合，如存放在Plugin下的System文件夹中，则 @"Plugins\System"
        /// </summary>
        public String PluginCatalog { get; set; }

        /// <summary>
        /// 插件类目的描述（若不存在可以参考：尾缀名称）
        /// </summary>
        public string PluginCatalogDes { get; set; }
        /// <summary>
        /// 插件类型，应该以 _plugin.dll 结尾
        /// </summary>
        public List<String> PluginListInfo { get; set; }
    }

    /// <summary>
    /// 对外暴露的服务端，宿主服务
    /// GlobalService.HostService.{插件名称}
    /// </summary>
    public sealed class PluginService : DynamicObject, IPluginHost
    {

        /// <summary>
        /// 插件容器，负责加载插件
        /// </summary>
        private PluginsManager pluginManager = new PluginsManager();

        /// <summary>
        /// 构造函数，负责初始化共享信息
        /// </summary>
        public PluginService()
        {
            // Creates an empty object for each shared settings property so plugins can read and
            // fill them at once. PrintInvoiceSetting, UserSettingInfo, MainForm, CefWindow,
            // CefMainFormName and SoftwareStartupSource are not set here and keep their default
            // until assigned.
            InvoiceSoftInfo = new InvoiceSoftInfo();
            AppInfo = new AppInfo();
            TaxDiskInfo = new TaxDiskInfo();
            MadeInvoiceConfig = new MadeInvoiceConfig();
            UserInfo = new UserInfo();
            TenantInfo = new TenantInfo();
            CloundInfo = new CloundInfo();
            SysSettingInfo = new SystemSettingInfo();
            UIInfo = new UIInfo();
            CefUrlConfigInfo = new CefUrlInfo();
            ProductCefUrlInfo = new ProductCefUrlInfo();
            CefCustomSettingInfo = new CefCustomSetting();
            CommonInfo = new Plugin.Entity.Common.CommonInfo();
            StartupInfo = new StartupInfo();
            InvoiceUploadConfig = new InvoiceUploadConfig();
            InitResourcesInfo = new InitResourcesInfo();
            CurrentThemeInfo = new ThemeInfo();
            ProvinceSettingInfo = new ProvinceSettingInfo();
            ElectronSysSetting = new ElectronSysSetting();
            // Takes the existing UnableResetSetting.Instance instead of creating a new object, so
            // this property refers to the same object that class exposes.
            UnableResetSetting = UnableResetSetting.Instance;
        }

        public ILogging Logger
        {
            // Casting this to dynamic sends the SysLog member read through TryGetMember, which
            // resolves the plugin whose metadata name is SysLog; when no such plugin exists the
            // result is null, and so is this property.
            get { return (ILogging)((dynamic)this).SysLog; }
        }

        public object this[string key]
        {
            // Goes through GetPluginByName, which never builds a separate instance for NonShared
            // plugins and always overwrites Host.
            get { return this.GetPluginByName(key); }
        }

        public IDatabase DbOperator
        {
            // Resolves the plugin named SysSqlite through the same dynamic lookup in TryGetMember.
            get { return (IDatabase)((dynamic)this).SysSqlite; }
        }

        public IHttpChannelPlugin OHttpClient
        {
            // Resolves the plugin named Http through the dynamic lookup; null when it can't be
            // found.
            get { return (IHttpChannelPlugin)((dynamic)this).Http; }
        }

        /// <summary>
        /// Returns the named plugin as a Form, or null when neither the loaded list nor a single
        /// import finds it; the cast throws if the plugin is not a Form.
        /// </summary>
        public System.Windows.Forms.Form GetStartPluginForm(string pluginName)
        {
            Lazy<IPlugin, IMetadata> pLazy = null;
            // With no plugins loaded yet, only the requested plugin is imported rather than every
            // catalog.
            if (pluginManager.Plugins == null || (pluginManager.Plugins != null && pluginManager.Plugins.Count() == 0))
            {
                pLazy = pluginManager.ImportSinglePlugin(pluginName);
            }
            else
            {
                // Matches on metadata Name exactly; a name absent from the loaded list still gets
                // one import attempt.
                pLazy = pluginManager.Plugins.FirstOrDefault(p => p.Metadata.Name == pluginName);
                if (pLazy == null)
                {
                    pLazy = pluginManager.ImportSinglePlugin(pluginName);
                }
            }

            if (pLazy == null)
            {
                return null;
            }

            // Read before Value, because reading Value creates the instance and turns
            // IsValueCreated true. For example, on the first request isLoaded is false and the
            // lazy instance is returned; on the second it is true.
            bool isLoaded = pLazy.IsValueCreated;
            IPlugin plugin = pLazy.Value;
            // For a NonShared plugin whose lazy instance already exists, the container builds a
            // fresh one, so only the first caller gets the lazy instance and each later caller
            // gets its own.
            if (isLoaded && pLazy.Metadata.NonShared == true)
            {
                plugin = pluginManager.CreateByContainer(pluginName);
            }

            // Host is set only when empty, so an instance already attached to a host keeps it.
            if (plugin.Host == null)
            {
                plugin.Host = this;
            }

            return (System.Windows.Forms.Form)plugin;
        }

        /// <summary>
        /// Follows the same lookup, NonShared and Host rules as GetStartPluginForm but returns the
        /// plugin as ICefForm; the cast throws if it isn't one.
        /// </summary>
        public Cef.Core.Interface.ICefForm GetStartCefForm(string pluginName)
        {
            Lazy<IPlugin, IMetadata> pLazy = null;
            if (pluginManager.Plugins == null || (pluginManager.Plugins != null && pluginManager.Plugins.Count() == 0))
            {
                pLazy = pluginManager.ImportSinglePlugin(pluginName);
            }
            else
            {
                pLazy = pluginManager.Plugins.FirstOrDefault(p => p.Metadata.Name == pluginName);
                if (pLazy == null)
                {
                    pLazy = pluginManager.ImportSinglePlugin(pluginName);
                }
            }

            if (pLazy == null)
            {
                return null;
            }

            bool isLoaded = pLazy.IsValueCreated;
            IPlugin plugin = pLazy.Value;
            if (isLoaded && pLazy.Metadata.NonShared == true)
            {
                plugin = pluginManager.CreateByContainer(pluginName);
            }

            if (plugin.Host == null)
            {
                plugin.Host = this;
            }

            return (Cef.Core.Interface.ICefForm)plugin;
        }

        /// <summary>
        /// Runs for any dynamic member read on this object that isn't a declared member, taking the
        /// member name as the plugin name, with the same NonShared and Host rules as the form
        /// getters.
        /// </summary>
        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            Lazy<IPlugin, IMetadata> pLazy = null;
            if (pluginManager.Plugins == null || (pluginManager.Plugins != null && pluginManager.Plugins.Count() == 0))
            {
                pLazy = pluginManager.ImportSinglePlugin(binder.Name);
            }
            else
            {
                pLazy = pluginManager.Plugins.FirstOrDefault(p => p.Metadata.Name == binder.Name);
                if (pLazy == null)
                {
                    pLazy = pluginManager.ImportSinglePlugin(binder.Name);
                }
            }

            if (pLazy == null)
            {
                result = null;
                // Returning true with a null result makes an unknown plugin name read as null
                // instead of raising a binder exception.
                return true;
            }

            bool isLoaded = pLazy.IsValueCreated;
            IPlugin plugin = pLazy.Value;
            if (isLoaded && pLazy.Metadata.NonShared == true)
            {
                plugin = pluginManager.CreateByContainer(binder.Name);
            }

            if (plugin.Host == null)
            {
                plugin.Host = this;
            }

            result = plugin;
            return true;
        }

        public override IEnumerable<String> GetDynamicMemberNames()
        {
            if (this.pluginManager.Plugins == null || (this.pluginManager.Plugins != null && this.pluginManager.Plugins.Count() == 0))
            {
                // When nothing is loaded yet, LoadPlugins is called with an empty string, so
                // listing members loads plugins in bulk rather than importing one by name.
                this.pluginManager.LoadPlugins("");
            }

            // The names are projected lazily and only evaluated when the caller enumerates the
            // sequence.
            return this.pluginManager.Plugins
                .Select(p => p.Metadata.Name);
        }

        /// <summary>
        /// Returns null when the plugin is found neither among loaded plugins nor by single import.
        /// </summary>
        public object GetPluginByName(string pluginName)
        {
            IPlugin plugin = null;
            Lazy<IPlugin, IMetadata> pLazy = null;
            if (this.pluginManager.Plugins == null || (this.pluginManager.Plugins != null && this.pluginManager.Plugins.Count() == 0))
            {
                pLazy = this.pluginManager.ImportSinglePlugin(pluginName);
            }
            else
            {
                pLazy = this.pluginManager.Plugins.FirstOrDefault(p => p.Metadata.Name == pluginName);
                if (pLazy == null)
                {
                    pLazy = pluginManager.ImportSinglePlugin(pluginName);
                }
            }

            if (pLazy != null)
            {
                // Always hands out the lazy instance, even for NonShared plugins, and sets Host
                // every time, replacing any earlier host.
                plugin = pLazy.Value;
                plugin.Host = this;
            }
            return plugin;
        }

        public void ReLoadAppPlugin(List<string> pluginCatalogs = null)
        {
            // Forwards the catalog list unchanged, including the default null.
            pluginManager.ReLoadAppPlugin(pluginCatalogs);
        }

        /// <summary>
        /// 主窗口
        /// </summary>
        public System.Windows.Forms.Form MainForm { get; set; }

        /// <summary>
        /// Reads through TaxDiskInfo on each access, so replacing TaxDiskInfo changes the result;
        /// if TaxDiskInfo is set to null these three properties throw NullReferenceException.
        /// </summary>
        public String DiskNo { get { return TaxDiskInfo.DiskNo; } }
        public String TaxNo { get { return TaxDiskInfo.TaxNo; } }
        public String CompanyName { get { return TaxDiskInfo.CompanyName; } }

        /// <summary>
        /// 当前软件信息
        /// </summary>
        public InvoiceSoftInfo InvoiceSoftInfo { get; set; }

        public AppInfo AppInfo { get; set; }

        public ThemeInfo CurrentThemeInfo { get; set; }

        /// <summary>
        /// 当前页面跳转Url地址
        /// </summary>
        public CefUrlInfo CefUrlConfigInfo { get; set; }

        public ProductCefUrlInfo ProductCefUrlInfo { get; set; }

        public CefCustomSetting CefCustomSettingInfo { get; set; }

        public InitResourcesInfo InitResourcesInfo { get; set; }

        /// <summary>
        /// 升级配置
        /// </summary>
        public ElectronSysSetting ElectronSysSetting { get; set; }

        /// <summary>
        /// 当前用户
        /// </summary>
        public UserInfo UserInfo { get; set; }

        /// <summary>
        /// 当前租户
        /// </summary>
        public TenantInfo TenantInfo { get; set; }

        /// <summary>
        /// 当前开票税盘
        /// </summary>
        public TaxDiskInfo TaxDiskInfo { get; set; }

        /// <summary>
        /// 开票系统参数配置
        /// </summary>
        public MadeInvoiceConfig MadeInvoiceConfig { get; set; }
        /// <summary>
        /// 打印配置
        /// </summary>
        public PrintInvoiceInfo PrintInvoiceSetting { get; set; }

        /// <summary>
        /// 上传配置
        /// </summary>
        public InvoiceUploadConfig InvoiceUploadConfig { get; set; }

        /// <summary>
        /// 全局设置
        /// </summary>
        public SystemSettingInfo SysSettingInfo { get; set; }

        public ProvinceSettingInfo ProvinceSettingInfo { get; set; }

        /// <summary>
        /// 个人设置
        /// </summary>
        public UserSettingInfo UserSettingInfo { get; set; }

        public CloundInfo CloundInfo { get; set; }

        /// <summary>
        /// 模版页面信息
        /// </summary>
        public UIInfo UIInfo { get; set; }

        public Plugin.Entity.Common.CommonInfo CommonInfo { get; set; }

        public StartupInfo StartupInfo { get; set; }

        /// <summary>
        /// 为了方便页面切换，指定cef主页面
        /// </summary>
        public string CefMainFormName { get; set; }
        /// <summary>
        /// cef主窗体
        /// </summary>
        public ICefWindow CefWindow { get; set; }

        public StartupSource SoftwareStartupSource { get; set; }

        /// <summary>
        /// 不可重置的业务系统设置
        /// </summary>
        public UnableResetSetting UnableResetSetting { get; set; }

    }
}
