namespace GALDALIA.Plugin.Entity.ConfigModel
{
    /// <summary>
    /// 全局设置
    /// </summary>
    public class SystemSettingInfo
    {
    }
}
