using GALDALIA.Plugin.Entity.ENVCheck;
using GALDALIA.Plugin.Entity;

namespace GALDALIA.Plugin.Core.Interface
{
    /// <summary>
    /// 环境检测插件（ENVCheckerUtil）
    /// </summary>
    public interface IEnvironmentChecker
    {
        /// <summary>
        /// 页面地址，url为空时取启动页
        /// </summary>
        string GetLoadUrl(string url);

        /// <summary>
        /// 开票软件使用的税盘
        /// </summary>
        KpSoftDiskInfo GetdiskInfo();

        /// <summary>
        /// 结束开票软件
        /// </summary>
        void KillSoft();

        /// <summary>
        /// 本机的开票软件
        /// </summary>
        KpSoftwareInfo GetKpSoftwareInfo();

        /// <summary>
        /// 下载数电客户端接口库（缺少时）
        /// </summary>
        void DownloadClientRoteDll();

        /// <summary>
        /// 更新数电客户端接口库（有变化时）
        /// </summary>
        void UpdateClientRoteDll();
    }
}
