/*
 * Fills the host's startup state in two steps. InitProgramArg merges each named section of the
 * Init AppConfig config into the matching host object, then applies the command-line arguments on
 * top. Init restores the protocol consent from the current user's registry, takes the last disk
 * from ENVCheckerUtil, and replaces InitResourcesInfo when ResourcesConfig exists. The registry
 * key is named after AppInfo.ProductName, so consent must be read or written only after AppConfig
 * has set that name.
 */
using System;
using GALDALIA.Plugin.Core;
using GALDALIA.Plugin.Core.Interface;
using GALDALIA.Plugin.Entity.CommonEnums;
using GALDALIA.Plugin.Entity.EInvoice;
using GALDALIA.Plugin.Entity.Init;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GALDALIA.System.Plugin
{
    /// <summary>
    /// 初始化：启动参数、启动配置（Config\Init\AppConfig.json）、资源状态与协议签署
    /// </summary>
    [PluginExport(Name = "Init", Sort = 0)]
    public class InitPlugin : IPlugin, IInitializerPlugin
    {
        /// <summary>
        /// Stays null until SetProtocolInfoByRegistry finds an IsEmpower value or SetProtocolInfo
        /// is called, so GetProtocolInfo can return null.
        /// </summary>
        private EInvoiceProtocolInfo protocolInfo;

        public IPluginHost Host { get; set; }

        private IConfigsManagerPlugin SysConfigs
        {
            get { return ((dynamic)Host).SysConfigsManager; }
        }

        /// <summary>
        /// 读取启动配置，再按启动参数设置启动来源（如Launcher、Tax_Click）与内核（cef=fx7）
        /// </summary>
        public void InitProgramArg(string[] args)
        {
            var appConfig = SysConfigs.ReadPluginConfig<JObject>("Init", "AppConfig");
            if (appConfig != null)
            {
                Populate(appConfig, "AppInfo", Host.AppInfo);
                Populate(appConfig, "StartupInfo", Host.StartupInfo);
                Populate(appConfig, "UnableResetSetting", Host.UnableResetSetting);
                Populate(appConfig, "CefCustomSettingInfo", Host.CefCustomSettingInfo);
                Populate(appConfig, "CefUrlConfigInfo", Host.CefUrlConfigInfo);
                Populate(appConfig, "ProductCefUrlInfo", Host.ProductCefUrlInfo);
                Populate(appConfig, "UIInfo", Host.UIInfo);
                Populate(appConfig, "CurrentThemeInfo", Host.CurrentThemeInfo);
            }
            // Arguments run after the config merge, so cef=fx7 overrides any CurrentCefFramework
            // from AppConfig with fx7. When several arguments match, the last one wins, and a null
            // array counts as empty.
            foreach (var arg in args ?? new string[0])
            {
                StartupSource source;
                if (arg.StartsWith("cef=", StringComparison.OrdinalIgnoreCase))
                {
                    Host.UnableResetSetting.CurrentCefFramework = arg.Substring(4);
                }
                else if (Enum.TryParse(arg, true, out source))
                {
                    Host.SoftwareStartupSource = source;
                }
            }
        }

        private static void Populate(JObject config, string name, object target)
        {
            var section = config[name];
            if (section != null && target != null)
            {
                // PopulateObject overwrites only the members named in the section and leaves the
                // others as they were.
                JsonConvert.PopulateObject(section.ToString(), target);
            }
        }

        /// <summary>
        /// 读取资源初始化状态（Config\Init\ResourcesConfig.json）、已保存的协议签署情况与开票软件最近的税盘
        /// </summary>
        public void Init(string arg)
        {
            SetProtocolInfoByRegistry();
            Host.InvoiceSoftInfo.LastSoftTaxInfo = ((IEnvironmentChecker)((dynamic)Host).ENVCheckerUtil)?.GetdiskInfo();
            var resources = SysConfigs.ReadPluginConfig<InitResourcesInfo>("Init", "ResourcesConfig");
            if (resources != null)
            {
                Host.InitResourcesInfo = resources;
            }
        }

        public EInvoiceProtocolInfo GetProtocolInfo()
        {
            return protocolInfo;
        }

        /// <summary>
        /// 保存协议签署情况，并写入注册表
        /// </summary>
        public void SetProtocolInfo(EInvoiceProtocolInfo protocolInfo)
        {
            this.protocolInfo = protocolInfo;
            try
            {
                using (var key = Registry.CurrentUser.CreateSubKey(RegistryPath))
                {
                    // SetValue with an int stores a DWORD. The field was already assigned above,
                    // so a failed write changes memory but not the registry.
                    key.SetValue("IsEmpower", protocolInfo.IsEmpower ? 1 : 0);
                }
            }
            catch (Exception ex)
            {
                Host.Logger?.Error("协议信息写入注册表失败：", ex);
            }
        }

        public void SetProtocolInfoByRegistry()
        {
            try
            {
                using (var key = Registry.CurrentUser.OpenSubKey(RegistryPath))
                {
                    var value = key?.GetValue("IsEmpower");
                    if (value != null)
                    {
                        // Any stored value other than 1 reads as not consented. An absent key or
                        // value leaves protocolInfo untouched.
                        protocolInfo = new EInvoiceProtocolInfo { IsEmpower = Convert.ToInt32(value) == 1 };
                    }
                }
            }
            catch (Exception ex)
            {
                Host.Logger?.Error("协议信息读取注册表失败：", ex);
            }
        }

        private string RegistryPath
        {
            get { return @"Software\BWBC\" + Host.AppInfo.ProductName; }
        }
    }
}
