using GALDALIA.Plugin.Core;
using GALDALIA.Plugin.Core.Interface;

namespace GALDALIA.System.Plugin
{
    /// <summary>
    /// 登录：税盘设备监控（此处没有税盘设备，只记录开始监控）
    /// </summary>
    [PluginExport(Name = "LoginPage", Sort = 0)]
    public class LoginPage : IPlugin, ILoginPage
    {
        public IPluginHost Host { get; set; }

        public void InitDeviceMonitor()
        {
            Host.Logger?.Info("税盘设备监控已启动");
        }
    }
}
