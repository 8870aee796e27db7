namespace GALDALIA.IM.Plugin.Model
{
    /// <summary>
    /// 智能机器人配置（Config\IM\BXWAppConfig.json）
    /// </summary>
    public class BXWAppInfo
    {
        /// <summary>
        /// 卸载注册表项名称
        /// </summary>
        public string RegistryKeyName { get; set; }

        /// <summary>
        /// 进程名称（也是安装包下载目录名）
        /// </summary>
        public string ProcessName { get; set; }

        /// <summary>
        /// 安装包下载地址
        /// </summary>
        public string Url { get; set; }

        /// <summary>
        /// 安装包MD5（小写十六进制，空时不校验）
        /// </summary>
        public string MD5 { get; set; }
    }
}
