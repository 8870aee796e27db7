namespace GALDALIA.Plugin.Core.Interface
{
    /// <summary>
    /// 数电发票通道插件（SDChannel）
    /// </summary>
    public interface ISDChannel : IPlugin
    {
    }
}
