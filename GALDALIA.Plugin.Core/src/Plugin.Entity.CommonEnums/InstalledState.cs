namespace GALDALIA.Plugin.Entity.CommonEnums
{
    /// <summary>
    /// 插件安装状态
    /// </summary>
    public enum InstalledState
    {
        Install
    }
}
