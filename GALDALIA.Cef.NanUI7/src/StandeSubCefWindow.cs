/*
 * A SubCefWindow that only overrides its window type, reporting the default HostWindowType.
 */
using GALDALIA.Plugin.Core;
using GALDALIA.Plugin.Entity.CefModel;
using NetDimension.NanUI;

namespace GALDALIA.Cef.NanUI7
{
    /// <summary>
    /// 常规子窗口
    /// </summary>
    public class StandeSubCefWindow : SubCefWindow
    {
        /// <summary>
        /// default gives the enum's zero value.
        /// </summary>
        public override HostWindowType WindowType { get { return default(HostWindowType); } }
        /// <summary>
        /// Hands both arguments unchanged to the base.
        /// </summary>
        public StandeSubCefWindow(SubCefWindowInfo subCefWindowInfo, IPluginHost host) : base(subCefWindowInfo, host) { }
    }
}
