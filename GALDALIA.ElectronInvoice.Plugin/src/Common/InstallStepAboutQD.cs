/*
 * Holds the install directory and current step as two settable strings.
 */
namespace GALDALIA.ElectronInvoice.Plugin.Common
{
    /// <summary>
    /// 安装进度：安装目录与步骤
    /// </summary>
    public class InstallStepAboutQD
    {
        public string InstallCatalogue { get; set; }

        public string Step { get; set; }
    }
}
