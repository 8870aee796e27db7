namespace GALDALIA.Plugin.Entity
{
    /// <summary>
    /// 云端信息
    /// </summary>
    public class CloundInfo
    {
    }
}
