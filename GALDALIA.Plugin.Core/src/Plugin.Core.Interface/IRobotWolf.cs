namespace GALDALIA.Plugin.Core.Interface
{
    /// <summary>
    /// 托盘提醒插件（RobotWolf）
    /// </summary>
    public interface IRobotWolf
    {
        /// <summary>
        /// 托盘图标闪烁或停止
        /// </summary>
        void NotifyIconBlink(bool blink);
    }
}
