/*
 * Object the page sees as CefObject: its two invoke methods pass a call name and argument to the
 * owning window's Route, either directly or on a new STA thread, and the close and hide methods
 * act only when the owner is a sub window.
 */
using System.Threading;

namespace GALDALIA.Cef.CefSharp7
{
    /// <summary>
    /// 注册到页面的 CefObject：前端调用插件方法，子窗体关闭、隐藏
    /// </summary>
    public class CefObject
    {
        private readonly CefWindow window;

        public CefObject(CefWindow window)
        {
            this.window = window;
        }

        /// <summary>
        /// 同步调用："插件_方法"，结果回调 getApiData
        /// </summary>
        public void CSharpInvoke(string funcName, object param = null)
        {
            window.Route(funcName, param);
        }

        /// <summary>
        /// 异步调用："插件_方法-序列号"，在STA线程执行，结果回调 getApiData
        /// </summary>
        public void CSharpInvokeAsync(string funcName, object param = null)
        {
            // Fire-and-forget: the thread is not joined and nothing is returned here; Route
            // catches its own errors and reports them through getApiData.
            var thread = new Thread(() => window.Route(funcName, param));
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        /// <summary>
        /// Does nothing when the owning window is a plain CefWindow rather than a SubCefWindow.
        /// </summary>
        public void CloseSubWin()
        {
            (window as SubCefWindow)?.CloseSubWin();
        }

        public void HideSubWin()
        {
            (window as SubCefWindow)?.HideSubWin();
        }
    }
}
