namespace GALDALIA.SDChannel.Plugin.Models
{
    /// <summary>
    /// 数电客户端配置（Config\SDChannel\SDClientConfig.json）
    /// </summary>
    public class SDClientConfig
    {
        /// <summary>
        /// 客户端安装包下载地址
        /// </summary>
        public string DownloadedUrl { get; set; }
    }
}
