/*
 * Handles page login and logout for the host. Login copies the disk, user and tenant objects and
 * the token from the page's JSON into shared state, saves a disk that has a tax number as the
 * latest one in the user config, and then raises Logined. Logout clears the token and raises
 * Logouted.
 */
using System;
using GALDALIA.Basic.Util;
using GALDALIA.Plugin.Core;
using GALDALIA.Plugin.Core.Interface;
using GALDALIA.Plugin.Entity;
using GALDALIA.Plugin.Entity.CefModel;
using GALDALIA.Plugin.Entity.ConfigModel;
using Newtonsoft.Json.Linq;

namespace GALDALIA.System.Plugin
{
    /// <summary>
    /// 登录：页面登录、退出登录后通知各插件（此处没有税盘设备，设备监控只记录开始）
    /// </summary>
    [PluginExport(Name = "LoginPage", Sort = 0)]
    public class LoginPage : IPlugin, ILoginPage
    {
        public IPluginHost Host { get; set; }

        public event EventHandler<ActionArgs> Logined;

        public event EventHandler<ActionArgs> Logouted;

        public void InitDeviceMonitor()
        {
            Host.Logger?.Info("税盘设备监控已启动");
        }

        /// <summary>
        /// 页面登录完成：json带TaxDiskInfo、UserInfo、TenantInfo、AccessToken；有税号的税盘保存为开票软件最近的税盘
        /// </summary>
        public CefResponseMsg Login(string json)
        {
            // Invalid JSON throws here, before any host state changes or Logined is raised.
            var login = JObject.Parse(json);
            // A missing or JSON-null section keeps the host's current object, because ToObject
            // yields null and ?? falls back; JSON with only some sections updates only those.
            Host.TaxDiskInfo = login["TaxDiskInfo"]?.ToObject<TaxDiskInfo>() ?? Host.TaxDiskInfo;
            Host.UserInfo = login["UserInfo"]?.ToObject<UserInfo>() ?? Host.UserInfo;
            Host.TenantInfo = login["TenantInfo"]?.ToObject<TenantInfo>() ?? Host.TenantInfo;
            // Unlike the sections above, a missing AccessToken sets the token to null rather than
            // keeping the earlier one.
            HttpIdentityVerification.AccessToken = (string)login["AccessToken"];
            if (!string.IsNullOrEmpty(Host.TaxDiskInfo?.TaxNo))
            {
                IUserConfigsManagerPlugin userConfigs = ((dynamic)Host).UserConfigsManager;
                userConfigs?.CreatePluginConfig("ENVCheckerUtil", ENVCheckerUtil.LastDiskFile, new KpSoftDiskInfo { TaxNo = Host.TaxDiskInfo.TaxNo }, "Common");
            }
            Logined?.Invoke(this, new ActionArgs(json));
            return new CefResponseMsg { Success = true };
        }

        /// <summary>
        /// 页面退出登录：json为通知前端的JsInvokeModel
        /// </summary>
        public CefResponseMsg Logout(string json)
        {
            HttpIdentityVerification.AccessToken = null;
            Logouted?.Invoke(this, new ActionArgs(json));
            return new CefResponseMsg { Success = true };
        }
    }
}
