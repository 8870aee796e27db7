using GALDALIA.Plugin.Core.Interface;

namespace GALDALIA.Basic.Util.Helper
{
    /// <summary>
    /// 插件全局变量
    /// </summary>
    public static class PluginGlobalVar
    {
        /// <summary>
        /// 主界面插件
        /// </summary>
        public static IElectronInvoice AppForm { get; set; }
    }
}
