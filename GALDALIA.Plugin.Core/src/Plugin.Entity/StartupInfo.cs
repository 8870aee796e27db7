/*
 * Startup layout: the master plugin name and the list of child plugin entries.
 */
using System.Collections.Generic;

namespace GALDALIA.Plugin.Entity
{
    /// <summary>
    /// 启动信息：主窗体插件与子窗体插件
    /// </summary>
    public class StartupInfo
    {
        public string Master { get; set; }

        public List<StartupChildInfo> Children { get; set; }
    }
}
