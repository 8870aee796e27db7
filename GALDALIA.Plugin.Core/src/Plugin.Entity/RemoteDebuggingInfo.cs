/*
 * Remote debugging switch and port that can be passed to INanUICore.InitCef.
 */
namespace GALDALIA.Plugin.Entity
{
    /// <summary>
    /// 远程调试设置
    /// </summary>
    public class RemoteDebuggingInfo
    {
        public bool RemoteDebuggEnable { get; set; }

        public int RemoteDebuggingPort { get; set; }
    }
}
