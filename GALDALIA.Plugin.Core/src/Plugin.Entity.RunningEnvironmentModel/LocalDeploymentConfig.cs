/*
 * Local deployment configuration holding a list of channel names.
 */
using System.Collections.Generic;

namespace GALDALIA.Plugin.Entity.RunningEnvironmentModel
{
    /// <summary>
    /// 本地部署配置
    /// </summary>
    public class LocalDeploymentConfig
    {
        public List<string> LocalChannelList { get; set; }
    }
}
