namespace GALDALIA.Plugin.Entity
{
    /// <summary>
    /// 主题
    /// </summary>
    public class ThemeInfo
    {
        /// <summary>
        /// 托盘图标文件
        /// </summary>
        public string TrayIcon { get; set; }
    }
}
