/*
 * Holds a single status string, which is null until set and is never validated.
 */
namespace GALDALIA.IM.Plugin.Model
{
    /// <summary>
    /// 聊天窗体状态：IN（打开）/OUT（关闭）
    /// </summary>
    public class CustomerServiceWindowStatus
    {
        public string status { get; set; }
    }
}
