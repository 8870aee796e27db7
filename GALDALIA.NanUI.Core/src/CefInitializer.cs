/*
 * Picks one of four CEF framework initializers from the host's framework setting, reads
 * remote-debugging settings through the host's config manager, and starts CEF on the given form.
 * Host must be set before LoadCef runs.
 */
using GALDALIA.Cef.CefSharp7;
using GALDALIA.Cef.Core.Interface;
using GALDALIA.Cef.NanUI6;
using GALDALIA.Cef.NanUI7;
using GALDALIA.Cef.NanUI8;
using GALDALIA.Plugin.Core;
using GALDALIA.Plugin.Entity;

namespace GALDALIA.NanUI.Core
{
    public class CefInitializer
    {
        /// <summary>
        /// 插件宿主上下文--获取CEF初始化配置信息
        /// </summary>

        public IPluginHost Host
        {
            get => pluginDynamic;
            set => pluginDynamic = value;
        }

        /// <summary>
        /// Backing store for Host, typed dynamic so LoadCef can reach SysConfigsManager by runtime
        /// binding. If the host object lacks that member, the access throws at run time.
        /// </summary>
        private  dynamic pluginDynamic ;

        /// <summary>
        /// With this constructor, Host stays unset until assigned, and LoadCef fails when it reads
        /// the framework setting.
        /// </summary>
        public CefInitializer()
        {
        }
        public CefInitializer(IPluginHost context)
        {
            Host = context;
        }

        /// <summary>
        /// 加载cef框架
        /// </summary>
        /// <param name="mainWin"></param>
        public void LoadCef(ICefForm mainWin)
        {
            INanUICore nanuicore;
            // Exact, case-sensitive match. "fx8" selects NanUI8, while any unmatched value, such
            // as "FX8" or null, falls through to NanUI6.
            if (Host.UnableResetSetting.CurrentCefFramework == "fx7")
            {
                nanuicore = new GALDALIA.Cef.NanUI7.CefInitializer();
            }
            else if (Host.UnableResetSetting.CurrentCefFramework == "fx8")
            {
                nanuicore = new GALDALIA.Cef.NanUI8.CefInitializer();
            }
            else if (Host.UnableResetSetting.CurrentCefFramework == "CefSharp79")
            {
                nanuicore = new GALDALIA.Cef.CefSharp7.CefInitializer();
            }
            else
            {
                nanuicore = new GALDALIA.Cef.NanUI6.CefInitializer();
            }
            IConfigsManagerPlugin configsManager = pluginDynamic.SysConfigsManager;
            // The result is passed unchanged to InitCef.
            var remote = configsManager.ReadPluginConfig<RemoteDebuggingInfo>("Init", "ResourcesConfig");

            nanuicore.InitCef(mainWin, remote);
        }
    }
}
