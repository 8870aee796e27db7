namespace GALDALIA.Plugin.Entity.CommonEnums
{
    /// <summary>
    /// 插件状态
    /// </summary>
    public enum PluginState
    {
        Enabled
    }
}
