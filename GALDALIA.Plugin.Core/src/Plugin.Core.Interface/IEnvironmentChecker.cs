namespace GALDALIA.Plugin.Core.Interface
{
    /// <summary>
    /// 环境检测插件（ENVCheckerUtil）
    /// </summary>
    public interface IEnvironmentChecker
    {
        string GetLoadUrl(string url);
    }
}
