namespace GALDALIA.Plugin.Core
{
    /// <summary>
    /// 数据库插件（SysSqlite）
    /// </summary>
    public interface IDatabase
    {
    }
}
