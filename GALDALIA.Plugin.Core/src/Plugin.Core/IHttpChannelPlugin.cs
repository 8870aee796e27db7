namespace GALDALIA.Plugin.Core
{
    /// <summary>
    /// 网络插件（Http）
    /// </summary>
    public interface IHttpChannelPlugin
    {
    }
}
