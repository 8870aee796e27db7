using System;
using GALDALIA.Plugin.Entity.CefModel;

namespace GALDALIA.Plugin.Core.Interface
{
    /// <summary>
    /// 登录插件（LoginPage）
    /// </summary>
    public interface ILoginPage
    {
        /// <summary>
        /// 开始监控税盘设备
        /// </summary>
        void InitDeviceMonitor();

        /// <summary>
        /// 登录完成
        /// </summary>
        event EventHandler<ActionArgs> Logined;

        /// <summary>
        /// 退出登录
        /// </summary>
        event EventHandler<ActionArgs> Logouted;
    }
}
