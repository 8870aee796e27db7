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
    }
}
