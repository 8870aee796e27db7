/*
 * Snapshot of host context for the front end: tax disk, app, user, tenant, cloud, common, UI and
 * startup information, matching the same-named IPluginHost properties.
 */
using GALDALIA.Plugin.Entity.ConfigModel;

namespace GALDALIA.Plugin.Entity.CefModel
{
    /// <summary>
    /// 前端的宿主上下文
    /// </summary>
    public class ContextObject
    {
        public TaxDiskInfo TaxDiskInfo { get; set; }

        public AppInfo AppInfo { get; set; }

        public UserInfo UserInfo { get; set; }

        public TenantInfo TenantInfo { get; set; }

        public CloundInfo CloundInfo { get; set; }

        public Common.CommonInfo CommonInfo { get; set; }

        public UIInfo UIInfo { get; set; }

        public StartupInfo StartupInfo { get; set; }
    }
}
