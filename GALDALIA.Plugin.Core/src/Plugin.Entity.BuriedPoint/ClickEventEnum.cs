/*
 * Tracking events; BuriedPoint reports each member by its ToString name, so renaming a member
 * changes the reported event.
 */
namespace GALDALIA.Plugin.Entity.BuriedPoint
{
    /// <summary>
    /// 埋点事件
    /// </summary>
    public enum ClickEventEnum
    {
        ClientLaunchTaxNo,
        ProtocolAdPopup,
        SuspensionCicl,
        SuspensionForm,
        SuspensionFormContain,
        ENTRANCE_DISPLAY,
        ENTRANCE_DETAIL_CLICK,
        PlCreateBxwSharedMemory,
        IMLaunch,
        活动通知悬浮卡片
    }
}
