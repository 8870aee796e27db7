/*
 * Install status result with a single IsInstalled flag.
 */
namespace GALDALIA.SDChannel.Plugin.Models
{
    /// <summary>
    /// 程序安装状态
    /// </summary>
    public class ProgrameInstallStatus
    {
        public bool IsInstalled { get; set; }
    }
}
