/*
 * Online customer-service plugin contract; the Init flags control downloading, installing and
 * running it.
 */
namespace GALDALIA.Plugin.Core.Interface
{
    /// <summary>
    /// 在线客服插件（IM）
    /// </summary>
    public interface IInstantMessaging : IPlugin
    {
        void Init(bool downloadInstall = true, bool runing = true);

        void SwitchLoginNotifyIMWindow();
    }
}
