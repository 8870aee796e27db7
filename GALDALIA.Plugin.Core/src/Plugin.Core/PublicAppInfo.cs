namespace GALDALIA.Plugin.Core
{
    /// <summary>
    /// 应用公共信息（本地资源域名用）
    /// </summary>
    public static class PublicAppInfo
    {
        public static string AppName { get; } = "Program";
    }
}
