/*
 * Runtime environments; their names also serve as keys under LoadUrl in the environment config.
 */
namespace GALDALIA.Plugin.Entity.CommonEnums
{
    /// <summary>
    /// 运行环境
    /// </summary>
    public enum RunningEnvironment
    {
        Online,
        Local,
        localFile,
        LocalOaTest
    }
}
