namespace GALDALIA.Plugin.Entity.ConfigModel
{
    /// <summary>
    /// 升级配置
    /// </summary>
    public class ElectronSysSetting
    {
    }
}
