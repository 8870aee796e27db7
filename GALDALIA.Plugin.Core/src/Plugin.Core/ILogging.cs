/*
 * Logging levels from Trace to Error; the second Error overload lets a caller pass the caught
 * exception with the message.
 */
using System;

namespace GALDALIA.Plugin.Core
{
    /// <summary>
    /// 日志插件（SysLog）
    /// </summary>
    public interface ILogging
    {
        void Trace(string msg);

        void Debug(string msg);

        void Info(string msg);

        void Warn(string msg);

        void Error(string msg);

        void Error(string msg, Exception ex);
    }
}
