/*
 * Download progress pushed to the page: a tip text and a numeric value.
 */
namespace GALDALIA.SDChannel.Plugin.Models
{
    /// <summary>
    /// 下载进度（推送到页面）
    /// </summary>
    public class ProgressbarInfo
    {
        public string ProgressTip { get; set; }

        public int ProgressValue { get; set; }
    }
}
