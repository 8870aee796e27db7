namespace GALDALIA.Plugin.Entity.ConfigModel
{
    /// <summary>
    /// 个人设置
    /// </summary>
    public class UserSettingInfo
    {
    }
}
