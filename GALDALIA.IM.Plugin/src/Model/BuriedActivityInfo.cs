/*
 * Pairs taxno with a list of ActivityInfo entries; both properties stay null until assigned.
 */
using System.Collections.Generic;

namespace GALDALIA.IM.Plugin.Model
{
    /// <summary>
    /// 活动卡片点击埋点
    /// </summary>
    public class BuriedActivityInfo
    {
        public string taxno { get; set; }

        public List<ActivityInfo> activityIdList { get; set; }
    }
}
