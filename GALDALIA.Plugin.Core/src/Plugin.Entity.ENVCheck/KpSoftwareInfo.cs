/*
 * List of invoicing programs, read whole from the environment config by ENVCheckerUtil.
 */
using System.Collections.Generic;

namespace GALDALIA.Plugin.Entity.ENVCheck
{
    /// <summary>
    /// 本机的开票软件
    /// </summary>
    public class KpSoftwareInfo
    {
        public List<SkKpSoftware> SkKpSoftwareListInfo { get; set; }
    }
}
