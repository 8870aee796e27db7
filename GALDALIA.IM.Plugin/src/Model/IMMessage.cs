/*
 * Plain data carrier with one read-write string and no behavior.
 */
namespace GALDALIA.IM.Plugin.Model
{
    /// <summary>
    /// 一条客服消息
    /// </summary>
    public class IMMessage
    {
        /// <summary>
        /// Null until assigned, since no default or check is applied.
        /// </summary>
        public string msg { get; set; }
    }
}
