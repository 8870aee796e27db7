/*
 * One invoicing program entry, identified by disk type, process name and main window title.
 */
namespace GALDALIA.Plugin.Entity.ENVCheck
{
    /// <summary>
    /// 开票软件：税盘类型、进程名与主窗体标题
    /// </summary>
    public class SkKpSoftware
    {
        public string DiskType { get; set; }

        public string ProcessName { get; set; }

        public string WindowTitle { get; set; }
    }
}
