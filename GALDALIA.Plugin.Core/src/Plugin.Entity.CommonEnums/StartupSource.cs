/*
 * Where the application was launched from, held in IPluginHost.SoftwareStartupSource.
 */
namespace GALDALIA.Plugin.Entity.CommonEnums
{
    /// <summary>
    /// 启动来源
    /// </summary>
    public enum StartupSource
    {
        Menu,
        Launcher,
        Tax_Click,
        ByPlugin,
        Embedded,
        NewPHandPOSTool,
        NewPHandPOSToolShadow
    }
}
