namespace GALDALIA.Plugin.Core
{
    /// <summary>
    /// 提供前端调用方法的插件
    /// </summary>
    public interface ICefUIPlugin
    {
    }
}
