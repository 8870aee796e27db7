/*
 * Serves other plugins from the EnvConfig configuration. It provides the page URL for the running
 * environment, the invoicing programs and the process to kill, and the current or last-used tax
 * disk. It also keeps the client interface library in AddIns\SDChannel\Third present and matching
 * the configured MD5. Config, user config and HTTP plugins are reached through dynamic host
 * members, so the host must expose those names.
 */
using System;
using System.IO;
using System.Linq;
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
            // Every read uses plugin name ENVCheckerUtil and config EnvConfig, selecting a value
            // by JSON path.
            IConfigsManagerPlugin sysConfigs = ((dynamic)Host).SysConfigsManager;
            return sysConfigs.ReadConfigValueByPath<T>("ENVCheckerUtil", "EnvConfig", jsonPath);
        }

        public string GetLoadUrl(string url)
        {
            // A non-empty caller URL wins; otherwise the environment name builds the path, so
            // Local reads $.LoadUrl.Local.
            if (!string.IsNullOrEmpty(url))
            {
                return url;
            }
            return ReadEnvConfig<string>("$.LoadUrl." + Host.AppInfo.RunningEnvironment);
        }

        /// <summary>
        /// 用户配置中开票软件最近登录的税盘（LoginPage登录时保存）
        /// </summary>
        internal const string LastDiskFile = "LastSoftTaxInfo.json";

        /// <summary>
        /// 开票软件的税盘：当前税号，否则最近登录的税盘，都没有时为null
        /// </summary>
        public KpSoftDiskInfo GetdiskInfo()
        {
            var taxNo = Host.TaxDiskInfo?.TaxNo;
            if (!string.IsNullOrEmpty(taxNo))
            {
                return new KpSoftDiskInfo { TaxNo = taxNo };
            }
            // Falls back to the copy saved in the Common folder; a missing plugin or file, or an
            // empty TaxNo, yields null.
            IUserConfigsManagerPlugin userConfigs = ((dynamic)Host).UserConfigsManager;
            var last = userConfigs?.ReadPluginConfig<KpSoftDiskInfo>("ENVCheckerUtil", LastDiskFile, "Common");
            return string.IsNullOrEmpty(last?.TaxNo) ? null : last;
        }

        public void KillSoft()
        {
            // Nothing is killed when no process name is configured.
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
            // The whole config root maps onto KpSoftwareInfo; when that read yields null, an empty
            // object with a null list is returned.
            return ReadEnvConfig<KpSoftwareInfo>("$") ?? new KpSoftwareInfo();
        }

        /// <summary>
        /// 数电客户端接口库（EnvConfig.json的ClientRoteDll.Url）缺少时下载到AddIns\SDChannel\Third
        /// </summary>
        public void DownloadClientRoteDll()
        {
            var url = ReadEnvConfig<string>("$.ClientRoteDll.Url");
            // Only checks that the file exists; an existing but outdated copy is left to
            // UpdateClientRoteDll.
            if (!string.IsNullOrEmpty(url) && !File.Exists(ClientRoteDllPath(url)))
            {
                DownloadClientRoteDll(url);
            }
        }

        /// <summary>
        /// 接口库的MD5与配置的ClientRoteDll.MD5不同时重新下载
        /// </summary>
        public void UpdateClientRoteDll()
        {
            var url = ReadEnvConfig<string>("$.ClientRoteDll.Url");
            var md5 = ReadEnvConfig<string>("$.ClientRoteDll.MD5");
            // Needs a configured MD5 and an existing file; the comparison ignores case, so upper-
            // and lower-case hex digests match.
            if (!string.IsNullOrEmpty(md5) && File.Exists(ClientRoteDllPath(url))
                && !string.Equals(MD5Sign.GetHashFromBigFile(ClientRoteDllPath(url)), md5, StringComparison.OrdinalIgnoreCase))
            {
                DownloadClientRoteDll(url);
            }
        }

        private static string ClientRoteDllPath(string url)
        {
            // The file name is the last URL segment, so a URL ending in /lib/Client.dll gives
            // Client.dll. The path is relative to the process current directory.
            return Path.Combine(Environment.CurrentDirectory, "AddIns", "SDChannel", "Third", new Uri(url).Segments.Last());
        }

        /// <summary>
        /// 经Http插件下载，完整下载后替换
        /// </summary>
        private void DownloadClientRoteDll(string url)
        {
            // Downloads to a .download sibling with a 300000 ms timeout and no progress callback,
            // so a failed transfer never replaces the existing library.
            var path = ClientRoteDllPath(url);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            IHttpChannelPlugin http = ((dynamic)Host).Http;
            if (http.DownloadFile(path + ".download", url, 300000, null).Success)
            {
                // Delete comes first because File.Move fails when the target exists; Delete does
                // nothing when the file is absent.
                File.Delete(path);
                File.Move(path + ".download", path);
            }
        }
    }
}
