/*
 * Resource initialisation state, recording whether the browser engine has been initialised.
 */
namespace GALDALIA.Plugin.Entity.Init
{
    /// <summary>
    /// 资源初始化状态
    /// </summary>
    public class InitResourcesInfo
    {
        public bool CefIsInitialized { get; set; }
    }
}
