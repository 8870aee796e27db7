/*
 * Reports a tracking event with an optional payload and remark; BuriedPoint implements it by
 * posting the event.
 */
using GALDALIA.Plugin.Entity.BuriedPoint;

namespace GALDALIA.Plugin.Core
{
    /// <summary>
    /// 埋点插件（BuriedPoint）
    /// </summary>
    public interface IBuriedPoint
    {
        void PostBuriedPointInfo(ClickEventEnum clickEvent, object data = null, string remark = "");
    }
}
