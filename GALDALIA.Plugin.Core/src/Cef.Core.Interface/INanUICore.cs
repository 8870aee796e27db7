/*
 * Starts the browser engine and runs the given main form, optionally with remote debugging
 * settings.
 */
using GALDALIA.Plugin.Entity;

namespace GALDALIA.Cef.Core.Interface
{
    /// <summary>
    /// 浏览器内核初始化，运行主窗体
    /// </summary>
    public interface INanUICore
    {
        void InitCef(ICefForm mainWin, RemoteDebuggingInfo setting = null);
    }
}
