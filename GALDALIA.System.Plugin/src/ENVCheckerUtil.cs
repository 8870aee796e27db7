using GALDALIA.Basic.Util.Utils;
using GALDALIA.Plugin.Core;
using GALDALIA.Plugin.Core.Interface;
using GALDALIA.Plugin.Entity;
using GALDALIA.Plugin.Entity.ENVCheck;

namespace GALDALIA.System.Plugin
{
    /// <summary>
    /// 环境检测：页面地址（Config\ENVCheckerUtil\EnvConfig.json，按运行环境）与开票软件
    /// </summary>
    [PluginExport(Name = "ENVCheckerUtil", Sort = 0)]
    public class ENVCheckerUtil : IPlugin, IEnvironmentChecker
    {
        public IPluginHost Host { get; set; }

        private T ReadEnvConfig<T>(string jsonPath)
        {
            IConfigsManagerPlugin sysConfigs = ((dynamic)Host).SysConfigsManager;
            return sysConfigs.ReadConfigValueByPath<T>("ENVCheckerUtil", "EnvConfig", jsonPath);
        }

        public string GetLoadUrl(string url)
        {
            if (!string.IsNullOrEmpty(url))
            {
                return url;
            }
            return ReadEnvConfig<string>("$.LoadUrl." + Host.AppInfo.RunningEnvironment);
        }

        /// <summary>
        /// 开票软件当前的税盘：已知税号时返回
        /// </summary>
        public KpSoftDiskInfo GetdiskInfo()
        {
            var taxNo = Host.TaxDiskInfo?.TaxNo;
            return string.IsNullOrEmpty(taxNo) ? null : new KpSoftDiskInfo { TaxNo = taxNo };
        }

        public void KillSoft()
        {
            var processName = ReadEnvConfig<string>("$.KpSoftProcessName");
            if (!string.IsNullOrEmpty(processName))
            {
                ProcessUtil.KillProcByName(processName);
            }
        }

        /// <summary>
        /// 配置的开票软件（EnvConfig.json的KpSoftwareList）
        /// </summary>
        public KpSoftwareInfo GetKpSoftwareInfo()
        {
            return ReadEnvConfig<KpSoftwareInfo>("$") ?? new KpSoftwareInfo();
        }
    }
}
