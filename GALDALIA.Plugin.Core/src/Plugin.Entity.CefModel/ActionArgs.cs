/*
 * Event arguments carrying a JSON string that cannot change after construction, for handlers to
 * parse.
 */
using System;

namespace GALDALIA.Plugin.Entity.CefModel
{
    /// <summary>
    /// 事件参数（json）
    /// </summary>
    public class ActionArgs : EventArgs
    {
        public ActionArgs(string jsonString)
        {
            JsonString = jsonString;
        }

        public string JsonString { get; }
    }
}
