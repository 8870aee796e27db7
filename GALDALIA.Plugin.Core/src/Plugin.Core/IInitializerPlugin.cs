namespace GALDALIA.Plugin.Core
{
    /// <summary>
    /// 初始化插件（Init）：启动参数与启动配置
    /// </summary>
    public interface IInitializerPlugin
    {
        void InitProgramArg(string[] args);

        void Init(string arg);
    }
}
