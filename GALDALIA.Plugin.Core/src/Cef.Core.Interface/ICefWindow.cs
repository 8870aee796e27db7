/*
 * Each browser engine implements this window contract. It loads URLs and registers resources for a
 * plugin. It pushes data to page functions, opens sub-windows from a SubCefWindowInfo and then
 * sends them events by window id, and reports a call's result, error and runtime back to
 * JavaScript.
 */
using System;
using System.Windows.Forms;
using GALDALIA.Plugin.Core;
using GALDALIA.Plugin.Entity.CefModel;

namespace GALDALIA.Cef.Core.Interface
{
    /// <summary>
    /// 浏览器窗体（各内核实现）
    /// </summary>
    public interface ICefWindow
    {
        IPluginHost Host { get; set; }

        bool IsNanUI6 { get; }

        Form CefForm { get; set; }

        Form GetCefContainerForm();

        void LoadCefUrl(string url);

        void InitAndRegesitedCefResources(string pluginName = "");

        void SendInfoToUIForm(string funcName, bool selfJsFuncation, string data, ICefWindow cefWindow);

        void OpenSubWindow(SubCefWindowInfo subCefWindowInfo);

        void InvokeSubWindowEvent(string subCefWinId, string fucName, string paramOrJs);

        void UpdateShowInTaskbar(bool showInTaskbar);

        void InitContext();

        bool CallBackJsFunction(string actionName, object data, Exception exception = null, double runtime = 0, bool showDebugLog = true);
    }
}
