/*
 * Carries one activityId; BuriedActivityInfo holds a list of these.
 */
namespace GALDALIA.IM.Plugin.Model
{
    /// <summary>
    /// 埋点中的活动
    /// </summary>
    public class ActivityInfo
    {
        public string activityId { get; set; }
    }
}
