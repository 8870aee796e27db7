/*
 * Application information shared through IPluginHost: names, versions, update and channel
 * settings, tray text, logo and window sizes. The running environment is stored once as an enum
 * and exposed both as the enum and as a string, so the two views cannot disagree.
 */
using System;
using System.Collections.Generic;
using GALDALIA.Plugin.Entity.CommonEnums;

namespace GALDALIA.Plugin.Entity
{
    /// <summary>
    /// 应用信息
    /// </summary>
    public class AppInfo
    {
        public string AppName { get; set; }

        public string ProductName { get; set; }

        public string CurrentVersion { get; set; }

        public string Version { get; set; }

        public string UpdateUrl { get; set; }

        public string Channel { get; set; }

        public string ChannelCode { get; set; }

        public string NotifyIconText { get; set; }

        public string WindowsLogoBase64 { get; set; }

        public RunningEnvironment RunningEnvironmentType { get; set; }

        /// <summary>
        /// 运行环境名称，与RunningEnvironmentType一致
        /// </summary>
        public string RunningEnvironment
        {
            get { return RunningEnvironmentType.ToString(); }
            set
            {
                RunningEnvironment type;
                // Parsing ignores case and unknown text is dropped. For example, "online" selects
                // Online, while "test" leaves the previous value unchanged; a numeric string such
                // as "1" also parses, to Local.
                if (Enum.TryParse(value, true, out type))
                {
                    RunningEnvironmentType = type;
                }
            }
        }

        public WinSize MasterWinSize { get; set; }

        public WinSize LocalMasterWinSize { get; set; }

        public List<WinSize> MasterWinSizeList { get; set; }
    }
}
