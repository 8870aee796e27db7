/*
 * Borderless WinForms host for a CefSharp browser that lets page script call plugin methods and
 * get the results back through a page function. Calls from the page reach Route through CefObject:
 * the call name is split into plugin, method and serial number, ArgsHandle resolves the plugin on
 * the host and converts the argument, and CallBackJsFunction serializes the result or error and
 * calls getApiData in the page. The form is also its own lifespan, download and keyboard handler.
 * It keeps a table of sub windows by id, which OpenSubWindow reuses and InvokeSubWindowEvent
 * targets.
 */
using GALDALIA.Cef.Core;
using GALDALIA.Cef.Core.Interface;
using GALDALIA.Cef.Core.Models;
using GALDALIA.Plugin.Core;
using GALDALIA.Plugin.Entity.CefModel;
using CefSharp;
using CefSharp.WinForms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

namespace GALDALIA.Cef.CefSharp7
{
    /// <summary>
    /// 核心窗口：无边框窗体，内含 CefSharp 浏览器
    /// </summary>
    public class CefWindow : Form, ICefWindow, ILifeSpanHandler, IDownloadHandler, IKeyboardHandler
    {
        /// <summary>
        /// Holds the host as dynamic so ArgsHandle can index it by plugin name at run time; Host
        /// reads and writes this same field.
        /// </summary>
        protected dynamic pluginDynamic;

        /// <summary>
        /// 子窗体集合
        /// </summary>
        public Dictionary<string, SubCefWindow> SubWindowList = new Dictionary<string, SubCefWindow>();

        public CefWindow(IPluginHost context)
        {
            Host = context;
            CefForm = this;
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.CenterScreen;
            // The browser starts with an empty address and gets its page later through LoadCefUrl
            // or, in a sub window, its constructor. Passing this form as lifespan, download and
            // keyboard handler routes those events to the interface methods below.
            CefWebBrowser = new ChromiumWebBrowser(string.Empty) { Dock = DockStyle.Fill, LifeSpanHandler = this, DownloadHandler = this, KeyboardHandler = this };
            // Registered as a synchronous object with camel casing off, so the page calls
            // CefObject.CSharpInvoke with exactly the C# method names.
            CefWebBrowser.JavascriptObjectRepository.Register("CefObject", new CefObject(this), false, new BindingOptions { CamelCaseJavascriptNames = false });
            CefWebBrowser.LoadError += (sender, e) => Host.Logger?.Error($"load error,errorcode:{e.ErrorCode},errortext:{e.ErrorText},failurl:{e.FailedUrl}");
            Controls.Add(CefWebBrowser);
        }

        public IPluginHost Host
        {
            get { return pluginDynamic; }
            set { pluginDynamic = value; }
        }

        /// <summary>
        /// Left at false in this window; nothing in this class sets it.
        /// </summary>
        public bool IsNanUI6 { get; set; }

        public Form CefForm { get; set; }

        /// <summary>
        /// 浏览器
        /// </summary>
        public ChromiumWebBrowser CefWebBrowser { get; }

        public Form GetCefContainerForm()
        {
            return CefForm;
        }

        public void LoadCefUrl(string url)
        {
            CefWebBrowser.Load(url);
        }

        /// <summary>
        /// CefObject 与事件处理器已在构造时注册
        /// </summary>
        public void InitAndRegesitedCefResources(string pluginName = "")
        {
        }

        public void InitContext()
        {
        }

        /// <summary>
        /// 前端调用："插件_方法-序列号"找到插件的公开方法并执行，结果回调 getApiData
        /// </summary>
        internal void Route(string funcName, object param)
        {
            // Example: "Orders_Query-17" splits into "Orders_Query" and "17"; without a '-' the
            // serial number stays null. funcName must not be null, because this runs before the
            // try.
            var names = funcName.Split('-');
            var response = new CefResponseMsg { SerialNo = names.Length > 1 ? names[1] : null };
            var stopwatch = Stopwatch.StartNew();
            try
            {
                // ArgsHandle failures arrive as CustomCefException with MethodParseError or
                // ParamsParseError, and the inner catch below tags invocation failures as
                // MethodInvokeError, so the page can tell the three stages apart by ErrorCode.
                var route = ArgsHandle(names[0], param);
                object result;
                try
                {
                    result = route.Method.Invoke(route.Plugin, route.InParams.ToArray());
                }
                catch (Exception ex)
                {
                    throw new CustomCefException(ex, (int)ExceptionEnum.MethodInvokeError);
                }
                // Only a CefResponseMsg result replaces the response, taking over the caller's
                // serial number; any other return value is not sent, and the page gets the bare
                // response holding just the serial number.
                var msg = result as CefResponseMsg;
                if (msg != null)
                {
                    msg.SerialNo = response.SerialNo;
                    response = msg;
                }
                // The callback name is the part before '-', so in the example the page receives
                // "Orders_Query" and finds the serial number inside the JSON.
                CallBackJsFunction(names[0], response, null, stopwatch.Elapsed.TotalMilliseconds);
            }
            catch (Exception ex)
            {
                Host.Logger?.Error($"执行前端调用方法失败,接口名称：{funcName}", ex);
                // The error path still passes the response so the serial number reaches the page
                // together with the failure.
                CallBackJsFunction(names[0], response, ex, stopwatch.Elapsed.TotalMilliseconds);
            }
        }

        /// <summary>
        /// Returns a RouteModel with Plugin, Method and at most one converted argument; every
        /// failure becomes a CustomCefException whose code names the step that failed.
        /// </summary>
        private RouteModel ArgsHandle(string actionName, object param)
        {
            var route = new RouteModel();
            try
            {
                // "Orders_Query" gives plugin "Orders" and method "Query". A name without '_'
                // fails on names[1] and is reported as MethodParseError, as is a name the host
                // indexer rejects; GetMethod also throws when several public methods share the
                // name.
                var names = actionName.Split('_');
                route.Plugin = pluginDynamic[names[0]];
                route.Method = ((object)route.Plugin).GetType().GetMethod(names[1]) ?? throw new MissingMethodException(actionName);
            }
            catch (Exception ex)
            {
                throw new CustomCefException(ex, (int)ExceptionEnum.MethodParseError);
            }
            try
            {
                var parameters = route.Method.GetParameters();
                // An argument is added only for a method with exactly one parameter and a non-null
                // param. In every other case InParams stays empty, so a method that takes
                // parameters then fails at Invoke with a parameter-count error, reported as
                // MethodInvokeError.
                if (parameters.Length == 1 && param != null)
                {
                    // 字符串参数原样传入，其他按JSON转换为参数类型
                    var json = param as string ?? JsonConvert.SerializeObject(param);
                    var type = parameters[0].ParameterType;
                    // A string parameter gets the string unchanged, or the JSON text of a
                    // non-string value. Any other type is parsed from JSON, so a string param for
                    // an int parameter must itself be valid JSON such as "5".
                    route.InParams.Add(type == typeof(string) ? json : JToken.Parse(json).ToObject(type));
                }
            }
            catch (Exception ex)
            {
                throw new CustomCefException(ex, (int)ExceptionEnum.ParamsParseError);
            }
            return route;
        }

        /// <summary>
        /// Serializes data, or an error response built from it, to JSON and calls
        /// getApiData(actionName, json) in this window's page. It returns false only when
        /// serializing or running the script throws, after logging a warning.
        /// </summary>
        public bool CallBackJsFunction(string actionName, object data, Exception exception = null, double runtime = 0, bool showDebugLog = true)
        {
            try
            {
                if (exception != null)
                {
                    // Reuses a CefResponseMsg passed as data so its SerialNo is kept; otherwise a
                    // fresh message is filled.
                    var error = data as CefResponseMsg ?? new CefResponseMsg();
                    error.Success = false;
                    // A plain exception gets code 0 and its own Message in CustomMsg. A
                    // CustomCefException puts its Code here, and the text then comes from the
                    // response's ErrorMsg.
                    error.ErrorCode = (exception as CustomCefException)?.Code ?? 0;
                    error.CustomMsg = $"方法{actionName}执行失败：" + (error.ErrorCode == 0 ? exception.Message : error.ErrorMsg);
                    data = error;
                }
                // Dates are written in the fixed year-month-day hour:minute:second pattern instead
                // of Json.NET's ISO default.
                var json = JsonConvert.SerializeObject(data, new JsonSerializerSettings { DateFormatString = "yyyy-MM-dd HH:mm:ss" });
                if (showDebugLog)
                {
                    // Only the logged copy is cut to its first 1000 characters; the full JSON is
                    // still sent to the page.
                    Host?.Logger?.Debug($"方法回调,方法名：{actionName}，运行时间：{runtime}，结果：{(json.Length > 1000 ? json.Substring(0, 1000) : json)}");
                }
                // Both values sit inside single quotes, but only the JSON goes through Quote, so
                // actionName must not contain a quote or backslash.
                CefWebBrowser.ExecuteScriptAsync($"getApiData('{actionName}','{Quote(json)}');");
                return true;
            }
            catch (Exception ex)
            {
                Host?.Logger?.Warn($"方法回调,方法名：{actionName},运行时间：{runtime}，结果：{ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// 转义为JS单引号字符串的内容
        /// </summary>
        private static string Quote(string text)
        {
            // Backslashes are doubled before quotes are escaped; the other order would double the
            // backslash just added for each quote. Example: a'b\c becomes a\'b\\c, and null
            // becomes an empty string.
            return (text ?? string.Empty).Replace("\\", "\\\\").Replace("'", "\\'");
        }

        /// <summary>
        /// 发送消息给前端：页面自己的函数或 jsApi；目标为空时发给主窗体
        /// </summary>
        public void SendInfoToUIForm(string funcName, bool selfJsFuncation, string data, ICefWindow cefWindow)
        {
            // The cast gives null when the target is not this CefSharp CefWindow type, and the
            // message is then dropped without error.
            var target = (cefWindow ?? Host.CefWindow) as CefWindow;
            // selfJsFuncation true calls funcName(data) directly, false calls jsApi(funcName,
            // data); only data is quoted.
            target?.CefWebBrowser.ExecuteScriptAsync(selfJsFuncation ? $"{funcName}('{Quote(data)}');" : $"jsApi('{funcName}','{Quote(data)}');");
        }

        /// <summary>
        /// 打开子窗口：同一 WinId 的窗体还在则重新显示（Reload 时重新加载），否则新建
        /// </summary>
        public void OpenSubWindow(SubCefWindowInfo subCefWindowInfo)
        {
            // Callers may be on a worker thread, such as the STA thread CSharpInvokeAsync starts,
            // so the call is re-posted to the UI thread and this invocation returns at once.
            if (InvokeRequired)
            {
                BeginInvoke(new Action(() => OpenSubWindow(subCefWindowInfo)));
                return;
            }
            subCefWindowInfo.WinIcon = Icon;
            // A null WinId uses the empty-string key, so all windows without an id share one slot
            // and reuse each other.
            var winId = subCefWindowInfo.WinId ?? string.Empty;
            SubCefWindow sub;
            // A disposed entry counts as missing and is overwritten below. A live one is moved to
            // the new bounds and optionally reloaded, and TopMost is applied only when a window is
            // created.
            if (SubWindowList.TryGetValue(winId, out sub) && !sub.IsDisposed)
            {
                sub.WindowChangeLocation(subCefWindowInfo.NormalWinBounds);
                if (subCefWindowInfo.Reload)
                {
                    sub.ReLoadUrl(subCefWindowInfo.Url);
                }
            }
            else
            {
                sub = new SubCefWindow(subCefWindowInfo, Host) { TopMost = subCefWindowInfo.IsTopMost };
                SubWindowList[winId] = sub;
            }

            // ShowMaster, when set, is wrapped as the owner form for both Show and ShowDialog.
            var owner = subCefWindowInfo.ShowMaster == IntPtr.Zero ? null : new ParentForm(subCefWindowInfo.ShowMaster);
            // An already visible window is only brought to the front. ShowDialog blocks this UI
            // call until the dialog is closed.
            if (sub.Visible)
            {
                sub.Activate();
            }
            else if (subCefWindowInfo.ShowDialog)
            {
                sub.ShowDialog(owner);
            }
            else
            {
                sub.Show(owner);
            }
        }

        /// <summary>
        /// 子窗体执行 jsApi，函数名为空时参数即为脚本
        /// </summary>
        public void InvokeSubWindowEvent(string subCefWinId, string fucName, string paramOrJs)
        {
            SubCefWindow sub;
            if (SubWindowList.TryGetValue(subCefWinId ?? string.Empty, out sub) && !sub.IsDisposed)
            {
                // An empty function name makes paramOrJs run as raw script; otherwise it is quoted
                // and passed to jsApi. Unknown or disposed ids are ignored.
                sub.CefWebBrowser.ExecuteScriptAsync(string.IsNullOrEmpty(fucName) ? paramOrJs : $"jsApi('{fucName}','{Quote(paramOrJs)}');");
            }
        }

        public void UpdateShowInTaskbar(bool showInTaskbar)
        {
            // Invoke runs the change on the UI thread and waits for it.
            Invoke(new Action(() => ShowInTaskbar = showInTaskbar));
        }

        /// <summary>
        /// 弹出窗口：http(s) 地址用系统浏览器打开，不在 Cef 中弹出
        /// </summary>
        public bool OnBeforePopup(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, string targetUrl, string targetFrameName, WindowOpenDisposition targetDisposition, bool userGesture, IPopupFeatures popupFeatures, IWindowInfo windowInfo, IBrowserSettings browserSettings, ref bool noJavascriptAccess, out IWebBrowser newBrowser)
        {
            newBrowser = null;
            Uri uri;
            // Only absolute http and https targets are handed to the shell, which opens them in
            // the default browser; a failure to start it is only logged.
            if (Uri.TryCreate(targetUrl, UriKind.Absolute, out uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
            {
                try
                {
                    Process.Start(new ProcessStartInfo(uri.AbsoluteUri) { UseShellExecute = true, Verb = "open" });
                }
                catch (Exception ex)
                {
                    Host.Logger?.Error("打开外部浏览器失败：", ex);
                }
            }
            // Returning true stops CefSharp from creating the popup for every target, so targets
            // of other schemes are simply dropped.
            return true;
        }

        public void OnAfterCreated(IWebBrowser chromiumWebBrowser, IBrowser browser)
        {
        }

        public bool DoClose(IWebBrowser chromiumWebBrowser, IBrowser browser)
        {
            // false lets CEF close the browser in its default way.
            return false;
        }

        public void OnBeforeClose(IWebBrowser chromiumWebBrowser, IBrowser browser)
        {
        }

        /// <summary>
        /// 下载保存到桌面
        /// </summary>
        public void OnBeforeDownload(IWebBrowser chromiumWebBrowser, IBrowser browser, DownloadItem downloadItem, IBeforeDownloadCallback callback)
        {
            // Suggests a file of that name on the desktop; the second argument true still shows
            // the save dialog, so the user can choose another place.
            callback.Continue(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), downloadItem.SuggestedFileName), true);
        }

        public void OnDownloadUpdated(IWebBrowser chromiumWebBrowser, IBrowser browser, DownloadItem downloadItem, IDownloadItemCallback callback)
        {
        }

        public bool OnPreKeyEvent(IWebBrowser chromiumWebBrowser, IBrowser browser, KeyType type, int windowsKeyCode, int nativeKeyCode, CefEventFlags modifiers, bool isSystemKey, ref bool isKeyboardShortcut)
        {
            // Returning false leaves every key to normal handling.
            return false;
        }

        /// <summary>
        /// F12 打开开发者工具（需允许），F5 刷新
        /// </summary>
        public bool OnKeyEvent(IWebBrowser chromiumWebBrowser, IBrowser browser, KeyType type, int windowsKeyCode, int nativeKeyCode, CefEventFlags modifiers, bool isSystemKey)
        {
            // Developer tools open only when the host's setting allows it; a null setting object
            // counts as not allowed.
            if (type == KeyType.RawKeyDown && windowsKeyCode == 123 && Host.CefCustomSettingInfo?.IsShowDevTool == true)
            {
                CefWebBrowser.ShowDevTools();
            }
            else if (type == KeyType.RawKeyDown && windowsKeyCode == 116)
            {
                CefWebBrowser.ExecuteScriptAsync("window.location.reload();");
            }
            // Returns false even for the handled keys, so the page still receives them.
            return false;
        }
    }
}
