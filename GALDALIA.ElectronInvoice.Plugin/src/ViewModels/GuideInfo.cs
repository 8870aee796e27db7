namespace GALDALIA.ElectronInvoice.Plugin.ViewModels
{
    /// <summary>
    /// 引导操作
    /// </summary>
    public class GuideInfo
    {
        /// <summary>
        /// Both flags start true, from the initializers and again here.
        /// </summary>
        public GuideInfo()
        {
            shengji = true;
            yindao = true;
        }

        /// <summary>
        /// 是否需要引导如何升级
        /// </summary>
        public bool shengji { get; set; } = true;
        /// <summary>
        /// 是否引导上传发票、领票等操作
        /// </summary>
        public bool yindao { get; set; } = true;
    }
}
