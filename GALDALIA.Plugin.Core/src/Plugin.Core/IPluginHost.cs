/*
 * Every plugin reaches this shared hub through its Host property. It offers logging, lookup of
 * other plugins by name, the main form and browser window, and shared state such as app, tax disk,
 * user, tenant and startup information. All properties are settable, so a plugin that replaces an
 * object changes it for every other plugin using the same host.
 */
using System.Windows.Forms;
using GALDALIA.Cef.Core.Interface;
using GALDALIA.Plugin.Entity;
using GALDALIA.Plugin.Entity.CommonEnums;
using GALDALIA.Plugin.Entity.ConfigModel;
using GALDALIA.Plugin.Entity.Init;
using GALDALIA.Plugin.Entity.InvoiceSoft;

namespace GALDALIA.Plugin.Core
{
    /// <summary>
    /// 插件宿主：共享信息与按名称取插件
    /// </summary>
    public interface IPluginHost
    {
        ILogging Logger { get; }

        /// <summary>
        /// Returns object, so callers must cast to the interface they expect.
        /// </summary>
        object GetPluginByName(string pluginName);

        Form MainForm { get; set; }

        ICefWindow CefWindow { get; set; }

        string CefMainFormName { get; set; }

        AppInfo AppInfo { get; set; }

        InvoiceSoftInfo InvoiceSoftInfo { get; set; }

        TaxDiskInfo TaxDiskInfo { get; set; }

        ThemeInfo CurrentThemeInfo { get; set; }

        CefUrlInfo CefUrlConfigInfo { get; set; }

        ProductCefUrlInfo ProductCefUrlInfo { get; set; }

        CefCustomSetting CefCustomSettingInfo { get; set; }

        InitResourcesInfo InitResourcesInfo { get; set; }

        UserInfo UserInfo { get; set; }

        TenantInfo TenantInfo { get; set; }

        CloundInfo CloundInfo { get; set; }

        UIInfo UIInfo { get; set; }

        Entity.Common.CommonInfo CommonInfo { get; set; }

        StartupInfo StartupInfo { get; set; }

        StartupSource SoftwareStartupSource { get; set; }

        UnableResetSetting UnableResetSetting { get; set; }
    }
}
