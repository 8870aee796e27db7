/*
 * Wraps the named EventWaitHandle constructor; when an event with that name already exists, it is
 * opened and initialState does not reset it.
 */
using System.Threading;

namespace GALDALIA.Basic.Util.Utils
{
    /// <summary>
    /// 命名事件等待句柄
    /// </summary>
    public static class EventWaitHandleHelper
    {
        /// <summary>
        /// 创建或打开同名事件
        /// </summary>
        public static EventWaitHandle CreaetEventWaitHandle(bool initialState, EventResetMode mode, string name)
        {
            return new EventWaitHandle(initialState, mode, name);
        }
    }
}
