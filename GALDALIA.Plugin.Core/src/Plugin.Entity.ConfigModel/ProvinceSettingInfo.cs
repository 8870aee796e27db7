namespace GALDALIA.Plugin.Entity.ConfigModel
{
    /// <summary>
    /// 地区设置
    /// </summary>
    public class ProvinceSettingInfo
    {
    }
}
