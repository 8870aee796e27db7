/*
 * Sends data to a page function in the given window, or the host's CEF window when none is given.
 * Strings pass unchanged and anything else is serialized to JSON, so null data goes as the text
 * null.
 */
using GALDALIA.Cef.Core.Interface;
using GALDALIA.Plugin.Core;
using Newtonsoft.Json;

namespace GALDALIA.System.Plugin
{
    /// <summary>
    /// 通用服务：调用页面方法
    /// </summary>
    [PluginExport(Name = "UniversalServices", Sort = 0)]
    public class UniversalServices : IPlugin, ICefCommunication
    {
        public IPluginHost Host { get; set; }

        public void InvokeJsApiJavaScript(string jsFunction, object data, ICefWindow cefWindow, bool selfJsFuncation)
        {
            var window = cefWindow ?? Host.CefWindow;
            var text = data as string ?? JsonConvert.SerializeObject(data);
            window?.SendInfoToUIForm(jsFunction, selfJsFuncation, text, window);
        }
    }
}
