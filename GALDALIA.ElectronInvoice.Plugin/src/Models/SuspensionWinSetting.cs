/*
 * Groups the float box settings: an optional expand switch, guide data kept as an untyped object,
 * the followed window per disk type, the expanded panel layout and the click action. IsUseExpand
 * is nullable, so unset is distinct from false.
 */
using System.Collections.Generic;

namespace GALDALIA.ElectronInvoice.Plugin.Models
{
    /// <summary>
    /// 浮框配置（服务端下发）
    /// </summary>
    public class SuspensionWinSetting
    {
        /// <summary>
        /// 是否使用福利展开框
        /// </summary>
        public bool? IsUseExpand { get; set; }

        /// <summary>
        /// 引导视频列表（原样交给前端）
        /// </summary>
        public object GuideUrlListInfo { get; set; }

        /// <summary>
        /// 各税盘类型跟随的开票软件窗体
        /// </summary>
        public List<SuspensionRelativeWindow> RelativeWindows { get; set; }

        public SuspensionExpandInfo ExpandInfo { get; set; }

        public SuspensionEventType SuspensionEvent { get; set; }
    }
}
