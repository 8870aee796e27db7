/*
 * Hosts the main borderless NanUI browser window of a plugin application and bridges its page to
 * .NET plugins. The page calls CefObject.CSharpInvoke or CSharpInvokeAsync. The route handlers
 * resolve a plugin and method from the first argument, convert the second argument into method
 * arguments, invoke the method by reflection, and send the JSON result back by calling the page's
 * getApiData function. The plugin host, held as a dynamic value, supplies app settings, logging,
 * the start URL and plugins by name. The window also sizes itself from DPI and configured ranges,
 * handles popups, downloads and F5/F12, and opens and tracks child windows by id.
 */
using GALDALIA.Basic.Util.Helper;
using GALDALIA.Cef.Core;
using GALDALIA.Cef.Core.Interface;
using GALDALIA.Cef.Core.Models;
using GALDALIA.Plugin.Core;
using GALDALIA.Plugin.Core.Interface;
using GALDALIA.Plugin.Entity;
using GALDALIA.Plugin.Entity.CefModel;
using GALDALIA.Plugin.Entity.CommonEnums;
using Chromium;
using Chromium.Event;
using Chromium.Remote;
using Chromium.Remote.Event;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NetDimension.NanUI;
using NetDimension.NanUI.Browser;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace GALDALIA.Cef.NanUI7
{
    /// <summary>
    /// 核心窗口
    /// </summary>
    public partial class CefWindow : Formium, ICefWindow
    {
      


        /// <summary>
        /// Holds the plugin host. It is read through the typed Host property and also dynamically,
        /// for SysLog, ENVCheckerUtil and the plugin indexer used in routing.
        /// </summary>
        protected dynamic pluginDynamic;
        /// <summary>
        /// Child windows keyed by WinId. A null WinId is stored under the empty key, and an entry
        /// whose form was disposed stays until the same id is opened again.
        /// </summary>
        public Dictionary<string, SubCefWindow> SubWindowList = new Dictionary<string, SubCefWindow>();

        private CefWindow() { }
        /// <summary>
        /// Typed view of the same dynamic host object; the constructor stores its context through
        /// this setter.
        /// </summary>
        public IPluginHost Host
        {
            get { return (IPluginHost)pluginDynamic; }
            set { pluginDynamic = value; }
        }

        /// <summary>
        /// 是否是主窗体
        /// </summary>
        public bool IsMainForm { get; set; }
        /// <summary>
        /// 窗体核心
        /// </summary>
        public BrowserCore CefWebBrowser { get { return base.WebBrowser; } }
        public bool IsNanUI6 { get; set; }
        public Form CefForm { get { return base.ContainerForm; } set { } }

        public CefWindow(IPluginHost context)
        {
            Host = context;
        }

        protected override Control LaunchScreen
        {
            get
            {
                return null;
            }
        }

        public override HostWindowType WindowType
        {
            get
            { return HostWindowType.Borderless; }
        }

        public override string StartUrl
        {
            get
            {
                // The start page comes from the host's environment checker; if that checker is
                // null the URL is null.
                return GetLoadUrl("");
            }
        }

        protected override string GetWindowTitle()
        {
            return Host.AppInfo.AppName;
        }

        protected override void OnWindowReady(IWebBrowserHandler browserClient)
        {

            // Handlers are attached once the browser client exists: popups, downloads, load
            // errors, title changes and key presses all route to the methods of this class.
            CfxLifeSpanHandler lifeSpanHandler = browserClient.LifeSpanHandler;
            CfxDownloadHandler downloadHandler = browserClient.DownloadHandler;
            CfxLoadHandler loadHandler = browserClient.LoadHandler;
            CfxDisplayHandler displayHandler = browserClient.DisplayHandler;
            CfxKeyboardHandler keyboardHandler = browserClient.KeyboardHandler;

            lifeSpanHandler.OnBeforePopup += new CfxOnBeforePopupEventHandler(LifeSpanHandler_OnBeforePopup);


            downloadHandler.OnBeforeDownload += new CfxOnBeforeDownloadEventHandler(DownloadHandler_OnBeforeDownload);

            loadHandler.OnLoadEnd += LoadHandler_OnLoadEnd;
            loadHandler.OnLoadError += LoadHandler_OnLoadError;
            displayHandler.OnTitleChange += DisplayHandler_OnTitleChange;
            
            keyboardHandler.OnKeyEvent += KeyboardHandler_OnKeyEvent;

        }
        private void LoadHandler_OnLoadError(object sender, CfxOnLoadErrorEventArgs e)
        {
            try
            {
                 // Load failures are only logged, with CEF's error code, text and failed URL; an
                 // exception while logging is swallowed.
                 Host.Logger.Error(string.Format("load error,errorcode:{0},errortext:{1},failurl:{2}", e.ErrorCode, e.ErrorText, e.FailedUrl));
            }
            catch (Exception ex) { }
        }
        private void DisplayHandler_OnTitleChange(object sender, CfxOnTitleChangeEventArgs e)
        {

        }
        protected override void OnRegisterGlobalObject(JSObject global)
        {
            JSObject cefObject = null;
            String cefObjectName = "CefObject";
           
            // CefObject may already exist on the global object, in which case it is reused and the
            // two entry points are added to it rather than replacing it.
            if (!global.ContainsKey(cefObjectName))
            {
                cefObject = global.AddObject(cefObjectName);
            }
            else
            {
                cefObject = global[cefObjectName] as JSObject;
            }

            if (this != null && cefObject != null)
            {
                // Page code calls CSharpInvoke("Plugin_Method", arg) for the synchronous route and
                // CSharpInvokeAsync("Plugin_Method-serial", arg) for the threaded one; both answer
                // through getApiData.
                cefObject.AddFunction("CSharpInvoke").Execute += new CfrV8HandlerExecuteEventHandler(Route);
                cefObject.AddFunction("CSharpInvokeAsync").Execute += new CfrV8HandlerExecuteEventHandler(RouteAsync);
            }

            try
            {
                // Exposes the host object itself to the page. A failure here is logged and does
                // not undo the CefObject functions added above.
                global.RegisterJSObject(Host);
            }
            catch (Exception ex)
            {
                ((ILogging)((dynamic)pluginDynamic).SysLog)?.Error("注册公共Host类到前端失败：", ex);
            }
        }

        protected override void OnStandardFormStyle(IStandardHostWindowStyle style)
        {
            base.OnStandardFormStyle(style);

            style.MinimumSize = new Size(1024, 640);
            style.Size = new Size(1280, 720);
            style.StartPosition = FormStartPosition.CenterScreen;

        }

        /// <summary>
        /// Picks the configured size whose width range contains the primary screen width in logical
        /// pixels. With a 2560 pixel screen and scale 1.5 the width is about 1706.7, so the
        /// matching entry has StartingRange below that and EndRange at or above it. Returns null
        /// when the list is empty or no range matches.
        /// </summary>
        public WinSize GetMasterWinSize(float scale = 1)
        {
            var list = Host.AppInfo.MasterWinSizeList;
            if (list != null && list.Count > 0)
            {
                var screenWidth = Screen.PrimaryScreen.Bounds.Width / scale;
                var size = list.Where(e => e.StartingRange < screenWidth && screenWidth <= e.EndRange).FirstOrDefault();
                return size;

            }
            return null;
        }

        protected override void OnBorderlessFormStyle(IBorderlessHostWindowStyle style)
        {
            base.OnBorderlessFormStyle(style);

            if (!string.IsNullOrEmpty(Host.AppInfo.AppName))
            {
                CefForm.Text = Host.AppInfo.AppName;
            }

            float xscale = 1;//缩放比例
            float yscale = 1;//缩放比例

            //判断是否是Retina屏
            var x = ResolutionHelper.DpiX;
            var y = ResolutionHelper.DpiY;

            // Only DPI above 120 counts as high density. At 120 DPI the sizes stay unscaled; at
            // 144 DPI both scales become 1.5.
            if (x > 120)
            {
                xscale = x / 96f;
                yscale = y / 96f;
            }
          
            WinSize size = GetMasterWinSize(xscale);

            // Fallback order is a range match, then the single configured MasterWinSize, then 1024
            // by 680.
            if (size == null)
            {
                size = Host.AppInfo.MasterWinSize;
            }

            int initWidth = size == null ? 1024 : size.Width;
            int initHeight = size == null ? 680 : size.Height;
            // Local-file mode ignores the sizes chosen above and uses LocalMasterWinSize, or 1024
            // by 680 when that is null.
            if (Host.AppInfo.RunningEnvironmentType == RunningEnvironment.localFile)//本地文件打开显示的大小
            {
                var localSize = Host.AppInfo.LocalMasterWinSize;
                initWidth = localSize == null ? 1024 : localSize.Width;
                initHeight = localSize == null ? 680 : localSize.Height;
            }
            var maxWidth = Screen.PrimaryScreen.WorkingArea.Width;
            var maxHeight = Screen.PrimaryScreen.WorkingArea.Height;

            // Configured sizes are logical, so they are scaled to physical pixels and then clamped
            // to the work area. For example, 1280 by 720 at scale 1.5 becomes 1920 by 1080, and on
            // a 1920 by 1040 work area the height is cut to 1040.
            initWidth = (int)(xscale * initWidth);
            initHeight = (int)(yscale * initHeight);
            if (initWidth > maxWidth)
            {
                initWidth = maxWidth;
            }

            if (initHeight > maxHeight)
            {
                initHeight = maxHeight;
            }

            style.StartPosition = FormStartPosition.CenterScreen;
            style.Size = new System.Drawing.Size(initWidth, initHeight);
            style.MaximumSize = new System.Drawing.Size(maxWidth, maxHeight);

        }


        /// <summary>
        /// 下载响应
        /// </summary>
        private void DownloadHandler_OnBeforeDownload(object sender, CfxOnBeforeDownloadEventArgs e)
        {
            // Lets every download proceed and asks CEF to show the save dialog.
            e.Callback.Continue(String.Empty, true);
        }

        /// <summary>
        /// On completion the callback is disposed and on cancellation Cancel is called; exceptions
        /// are swallowed.
        /// </summary>
        private void DownloadHandler_OnDownloadUpdated(object sender, CfxOnDownloadUpdatedEventArgs e)
        {
            try
            {
                if (e.DownloadItem.IsComplete)
                {

                    e.Callback.Dispose();

                }
                else if (e.DownloadItem.IsCanceled)
                {
                    e.Callback.Cancel();
                }
            }
            catch (Exception ex)
            {

            }
        }

        private void KeyboardHandler_OnKeyEvent(object sender, CfxOnKeyEventEventArgs e)
        {
            try
            {
                //处理F12快捷键bug
                if(e.Event.Type == CfxKeyEventType.RawKeyDown && e.Event.WindowsKeyCode == 123)//F12
                {
                    // F12 opens developer tools only when the host settings allow it; otherwise
                    // the handler returns before any further check.
                    if (!Host.CefCustomSettingInfo.IsShowDevTool)
                        return;
                    this.WebBrowser.ShowDevTools();
                }

                //处理F5快捷键bug
                if(e.Event.Type == CfxKeyEventType.RawKeyDown && e.Event.WindowsKeyCode==116)//F5
                {
                  // F5 reloads by running page script.
                  this.WebBrowser.ExecuteJavascript("window.location.reload();");
                }
            }
            catch(Exception error)
            {
                Host.Logger.Error("快捷方式异常：", error);
            }
        }


        private string GetLoadUrl(string url = "")
        {
            // Returns whatever the host's ENVCheckerUtil produces for the given url, or null when
            // that member is null.
            return ((IEnvironmentChecker)pluginDynamic.ENVCheckerUtil)?.GetLoadUrl(url);
        }

        private void LoadHandler_OnLoadEnd(object sender, CfxOnLoadEndEventArgs e)
        {
        }

        /// <summary>
        /// 嵌套打开新页面实例
        /// </summary>
        private void LifeSpanHandler_OnBeforePopup(object sender, CfxOnBeforePopupEventArgs e)
        {
            // Popups never open inside CEF. A target that is not an absolute http or https URL,
            // such as mailto: or javascript:, is cancelled outright. A web URL is handed to the
            // operating system's default handler instead.
            string url = e.TargetUrl;
            Uri targetUri;
            if (!Uri.TryCreate(url, UriKind.Absolute, out targetUri)
                || (targetUri.Scheme != Uri.UriSchemeHttp && targetUri.Scheme != Uri.UriSchemeHttps))
            {
                //cancel popup
                e.SetReturnValue(true);
                return;
            }
            // AbsoluteUri gives the normalized, escaped form of the address that is passed to the
            // shell.
            url = targetUri.AbsoluteUri;
            try
            {
                Process.Start(new ProcessStartInfo(url)
                {
                    UseShellExecute = true,
                    Verb = "open"
                });
            }
            catch (Exception ex)
            {
                // If the default shell handler fails, Internet Explorer is launched explicitly
                // with the URL as its argument.
                try
                {
                    Process.Start(new ProcessStartInfo(url)
                    {
                        UseShellExecute = true,
                        Verb = "open",
                        FileName = "iexplore.exe",
                        Arguments = url
                    });
                }
                catch (Exception exx)
                {
                    //cancel popup
                    e.SetReturnValue(false);
                }
            }
            // Returning true cancels CEF's own popup, since the page was opened outside the
            // browser.
            e.SetReturnValue(true);
        }

        #region 参数解析
        /// <summary>
        /// Splits the first argument on '_' and '-'. The first segment is the plugin key looked up
        /// through the host's indexer, and the second is the public method name. For
        /// "User_Login-12" this gives plugin "User" and method "Login", and "12" is ignored here.
        /// Fewer than two segments leave Plugin and Method null. A failed plugin lookup is logged,
        /// then GetType on the null plugin throws, and the whole parse is reported as
        /// MethodParseError.
        /// </summary>
        private RouteModel ArgsHandle(CfrV8Value[] args)
        {
            RouteModel funcRouteModel = new RouteModel();

            //解析方法
            try
            {
                if (args.Count() >= 1)
                {
                    string[] methodArray = args[0].StringValue.Split(new string[] { "_", "-" }, StringSplitOptions.RemoveEmptyEntries);
                    if (methodArray.Count() >= 2)
                    {
                        try
                        {
                            funcRouteModel.Plugin = ((dynamic)pluginDynamic)[methodArray[0]];
                        }
                        catch (Exception e)
                        {
                            Host.Logger.Error("获取Cef路由参数失败：", e);
                        }
                        funcRouteModel.Method = funcRouteModel.Plugin.GetType().GetMethod(methodArray[1]);
                    }
                }
            }
            catch (Exception err)
            {
                Host.Logger.Error("解析Cef路由方法失败：", err);
                throw new CustomCefException(err, (int)ExceptionEnum.MethodParseError);
            }
            //解析参数
            try
            {
                // Arguments are built only when a second JS argument exists and both plugin and
                // method resolved; a parameterless method keeps an empty list.
                if (args.Count() >= 2 && funcRouteModel.Method != null && funcRouteModel.Plugin != null)
                {
                    ParameterInfo[] paraInfoArray = funcRouteModel.Method.GetParameters();
                    // For one parameter, a string goes in as is for a string parameter, a JS
                    // object is mapped by GetObject, and a string for any other class type is
                    // parsed as a JSON object. Any other pairing, such as a string for an int
                    // parameter, adds nothing to InParams.
                    if (paraInfoArray.Count() == 1)
                    {
                        if (args[1].IsString && paraInfoArray.First().ParameterType.FullName.Equals("System.String"))
                        {
                            funcRouteModel.InParams.Add(args[1].StringValue);
                        }
                        else if (args[1].IsObject)
                        {
                            funcRouteModel.InParams.Add(GetObject(args[1], paraInfoArray.First().ParameterType));
                        }
                        else if (args[1].IsString && paraInfoArray.First().ParameterType.IsClass)
                        {
                            JToken json = JObject.Parse(args[1].StringValue);
                            funcRouteModel.InParams.Add(json.ToObject(paraInfoArray.First().ParameterType));
                        }
                    }
                    else if (paraInfoArray.Count() > 1)
                    {

                        // With several parameters, the argument must be a JSON object string or a
                        // JS object whose members are named like the parameters.
                        funcRouteModel.InParams = JsonStringDeserialize(args[1], paraInfoArray);
                    }
                }
            }
            catch (Exception err)
            {
                Host.Logger.Error("解析Cef路由参数失败：", err);
                throw new CustomCefException(err, (int)ExceptionEnum.ParamsParseError);
            }
            return funcRouteModel;
        }
        /// <summary>
        /// 异步调用
        /// </summary>
        private void RouteAsync(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            string actionName = string.Empty;
            string param = string.Empty;
            string serialNo = string.Empty;
            string callBack = string.Empty;
            // Shared with the worker and continuation closures. It is replaced only when the
            // method returns a CefResponseMsg; any other return value is dropped, and the page
            // gets this new message with only the serial number set.
            CefResponseMsg funcReturnValue = new CefResponseMsg();
            Stopwatch stopwatch = new Stopwatch();

            double runtime = 0;

            try
            {
                if (e.Arguments == null)
                    return;

                callBack = e.Arguments.Count() > 0 ? e.Arguments[0]?.StringValue : string.Empty;
                param = e.Arguments.Count() > 1 ? e.Arguments[1]?.StringValue : string.Empty;
                // 浏览器请求过来的是callBack
                if (string.IsNullOrEmpty(callBack))
                {
                    Host.Logger?.Error($"JS调用 方法名：{actionName}  参数：{param}；不合法中断执行。");
                    return;
                }

                string[] callBackArr = callBack.Split('-');
                if (callBackArr.Count() > 1)
                {
                    actionName = callBackArr[0];
                    serialNo = callBackArr[1];
                    funcReturnValue.SerialNo = serialNo;
                }
                else
                {
                    actionName = callBack;
                }
                Host.Logger?.Debug($"JS调用请求：{callBack} 方法名：{actionName}序列号：{serialNo} 参数：{param}");

                CfrV8Context.GetCurrentContext();
                // Arguments are converted here, on the handler's thread, so the worker receives
                // only plain .NET values.
                RouteModel funcRouteModel = ArgsHandle(e.Arguments);

                StartSTATask(delegate (string serialNum)
                {
                    try
                    {
                        stopwatch.Start();
                        object methodReturn = null;
                        methodReturn = funcRouteModel.Method.Invoke(funcRouteModel.Plugin, funcRouteModel.InParams.ToArray());

                        CefResponseMsg returnValue = methodReturn as CefResponseMsg;
                        if (returnValue != null)
                        {
                            returnValue.SerialNo = serialNum;
                            funcReturnValue = returnValue;
                        }
                        stopwatch.Stop();
                        // Runtime is recorded only when the call succeeds; on failure the reply
                        // reports 0.
                        runtime = stopwatch.Elapsed.TotalMilliseconds;
                    }
                    catch (Exception err)
                    {
                        Host.Logger?.Error($"异步执行前端调用方法失败,接口名称：{actionName}", err);
                        throw new CustomCefException(err, (int)ExceptionEnum.MethodInvokeError);
                    }

                    return;
                }, serialNo).ContinueWith(t =>
                {
                    try
                    {
                        CallBackJsFunction(actionName, funcReturnValue, t?.Exception?.InnerException, runtime);
                    }
                    catch (Exception err)
                    {
                        Host.Logger.Error("回调异常：", err);
                    }
                });
            }
            catch (Exception ex)
            {
                // Parse failures land here and are answered at once with an error reply, under
                // whatever action name had been read so far.
                Host.Logger?.Error("Cef请求异常：", ex);

                CallBackJsFunction(actionName, funcReturnValue, ex);
            }
        }
        /// <summary>
        /// 同步调用
        /// </summary>
        private void Route(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            string actionName = string.Empty;
            object funcReturnValue = null;

            try
            {
                actionName = e.Arguments.First().StringValue;
                RouteModel funcRouteModel = ArgsHandle(e.Arguments);

                if (funcRouteModel.Method != null && funcRouteModel.Plugin != null)
                {
                    try
                    {
                        funcReturnValue = funcRouteModel.Method.Invoke(funcRouteModel.Plugin, funcRouteModel.InParams.ToArray());
                    }
                    catch (Exception err)
                    {
                        ((ILogging)((dynamic)pluginDynamic).SysLog)?.Error("同步执行前端调用方法失败：", err);
                        throw new CustomCefException(err, (int)ExceptionEnum.MethodInvokeError);
                    }
                    CallBackJsFunction(string.Format("{0}", e.Arguments.First().StringValue), funcReturnValue);
                }
            }
            catch (Exception ex)
            {
                Host.Logger?.Error("Cef回调失败：", ex);

                CallBackJsFunction(actionName, funcReturnValue, ex);
            }
        }

        /// <summary>
        /// 获取特定接口名称列表
        /// </summary>
        /// <param name="plugin">接口</param>
        private List<string> GetSpecificDelegates(ICefUIPlugin plugin)
        {
            List<string> delegates = new List<string>();

            foreach (MethodInfo method in plugin.GetType().GetMethods(BindingFlags.Public | BindingFlags.DeclaredOnly | BindingFlags.Instance))
            {
                delegates.Add(method.Name);
            }
            return delegates;
        }

        /// <summary>
        /// Maps a V8 object onto a new instance of the given type, which needs a public
        /// parameterless constructor. Each public property is filled from the JS member of exactly
        /// the same name through GetCfrV8Value, recursing into nested objects and collections.
        /// </summary>
        private object GetObject(CfrV8Value cfrV8Value, Type type)
        {
            object tObject = type.Assembly.CreateInstance(type.FullName);
            foreach (PropertyInfo item in type.GetProperties())
            {
                item.SetValue(tObject, GetCfrV8Value(cfrV8Value.GetValue(item.Name), item), null);
            }
            return tObject;
        }

        private object GetCfrV8Value(CfrV8Value cfrV8Value, PropertyInfo type)
        {
            // Conversion is chosen first by the property type's full name. Double, Int64 and
            // Decimal all come from the JS number as a double, so an Int64 property given 3.7
            // becomes 4. DateTime is parsed from a string and falls back to DateTime.MinValue.
            switch (type.PropertyType.FullName)
            {
                case "System.String":
                    return cfrV8Value.StringValue;
                case "System.Int32":
                    return cfrV8Value.IntValue;
                case "System.Boolean":
                    return cfrV8Value.BoolValue;
                case "System.Double":
                case "System.Int64":
                case "System.Decimal":
                    return Convert.ChangeType(cfrV8Value.DoubleValue, type.PropertyType);
                case "System.DateTime":
                    return DateTime.TryParse(cfrV8Value.StringValue, out var date) ? date : default(DateTime);
                default:
                    // Any generic collection type, such as List<T>, is filled as a list.
                    if (type.PropertyType.Namespace == "System.Collections.Generic")
                    {
                        return GetCfrV8Array(cfrV8Value, type);
                    }
                    break;
            }
            // Remaining types are chosen by base type: plain classes recurse into GetObject,
            // arrays are filled element by element, and enums come from the integer value.
            // Everything else gets null, for example an int? property, whose base type is
            // ValueType.
            switch (type.PropertyType.BaseType.FullName)
            {
                case "System.Object":
                    return GetObject(cfrV8Value, type.PropertyType);
                case "System.Array":
                    return GetCfrV8Array(cfrV8Value, type);
                case "System.Enum":
                    return Enum.ToObject(type.PropertyType, cfrV8Value.IntValue);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Creates the array or list by calling the constructor that takes the JS array's length;
        /// with CreateInstance the member name is not used. For T[] this makes n slots filled by
        /// index, while for List&lt;T&gt; it only sets capacity and items are added. Elements are
        /// strings, bools, other primitives converted from the double value, or objects mapped by
        /// GetObject, so [1,2,3] into int[] gives {1,2,3}.
        /// </summary>
        private object GetCfrV8Array(CfrV8Value cfrV8Value, PropertyInfo type)
        {
            Type listType = type.PropertyType;
            Type itemType = listType.IsArray ? listType.GetElementType() : listType.GetGenericArguments()[0];

            object tObject = new object();
            tObject = listType.InvokeMember("Set", BindingFlags.CreateInstance, null, tObject, new object[] { cfrV8Value.ArrayLength });
            for (int i = 0; i < cfrV8Value.ArrayLength; i++)
            {
                var item = cfrV8Value.GetValue(i);
                var value = itemType == typeof(string) ? (object)item.StringValue : itemType == typeof(bool) ? item.BoolValue : itemType.IsPrimitive ? Convert.ChangeType(item.DoubleValue, itemType) : GetObject(item, itemType);
                if (tObject is Array) ((Array)tObject).SetValue(value, i); else ((IList)tObject).Add(value);
            }
            return tObject;

        }
        /// <summary>
        /// Runs func on a new, non-pooled STA thread and exposes its result or exception as a task.
        /// </summary>
        private static Task<T> StartSTATask<T>(Func<T> func)
        {
            var tcs = new TaskCompletionSource<T>();
            Thread thread = new Thread(() =>
            {
                try
                {
                    tcs.SetResult(func());
                }
                catch (Exception e)
                {
                    tcs.SetException(e);
                }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            return tcs.Task;
        }

        /// <summary>
        /// Same as above for a callback taking one string, through which RouteAsync passes the
        /// serial number into the worker.
        /// </summary>
        private static Task StartSTATask(Action<string> func, string param = "")
        {
            var tcs = new TaskCompletionSource<object>();
            Thread thread = new Thread(() =>
            {
                try
                {
                    func(param);
                    tcs.SetResult(null);
                }
                catch (Exception e)
                {
                    tcs.SetException(e);
                }
            }, 1024);
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            return tcs.Task;
        }
        /// <summary>
        /// 回调
        /// </summary>
        /// <param name="actionName">回调名称</param>
        /// <param name="data">数据</param>
        /// <param name="exception">异常</param>
        /// <param name="showDebugLog">是否展示log</param>
        public bool CallBackJsFunction(string actionName, object data, Exception exception = null,double runtime=0,bool showDebugLog=true)
        {

            string funReturnValue = string.Empty;
            if (exception != null)
            {
                // A partly filled response from the caller, such as one carrying a serial number,
                // is kept and marked failed.
                var cefResponse = data as CefResponseMsg;
                if (cefResponse == null)
                {
                    cefResponse = new CefResponseMsg();
                }
                cefResponse.Success = false;
                CustomCefException cefException = exception as CustomCefException;
                if (cefException == null)
                {
                    cefResponse.CustomMsg = string.Format("方法{0}执行失败：{1}", actionName, exception.Message);
                }
                else
                {
                    cefResponse.ErrorCode = cefException.Code;
                 
                    cefResponse.CustomMsg = string.Format("方法{0}执行失败：", actionName)+cefResponse.ErrorMsg;
                }
                funReturnValue = JsonConvert.SerializeObject(cefResponse);
            }
            else if (data != null)
            {
                JsonSerializerSettings timFormat = new JsonSerializerSettings();
                timFormat.DateFormatHandling = DateFormatHandling.MicrosoftDateFormat;
                // The format string takes precedence, so dates in returned objects are written as
                // yyyy-MM-dd HH:mm:ss strings.
                timFormat.DateFormatString = "yyyy-MM-dd HH:mm:ss";
                funReturnValue = JsonConvert.SerializeObject(data, Formatting.None, timFormat);


            }

            if (showDebugLog)
            {

                Console.WriteLine();
                // Logs are capped at the first 1000 characters; actions whose names start with
                // LoginPage are also logged in full at warning level.
                var content = funReturnValue.Length > 1000 ? funReturnValue.Substring(0, 1000) : funReturnValue;
                Console.WriteLine($"方法回调,方法名：{actionName}，运行时间：{runtime}，结果：{content}");
                Console.WriteLine();

                if (Host != null)
                {
                        Host.Logger?.Debug($"方法回调,方法名：{actionName}，运行时间：{runtime}，结果：{content}");
                }
            
                if (actionName.StartsWith("LoginPage"))
                {
                    
                    Host.Logger?.Warn($"方法回调,方法名：{actionName},运行时间：{runtime}，结果：{funReturnValue}");
                }
            }
            // Drops the JSON escape sequences for carriage return, tab and newline whose backslash
            // is not itself escaped. The JSON text a\nb becomes ab, while a\\nb, an escaped
            // backslash followed by n, is left alone.
            funReturnValue = Regex.Replace(funReturnValue, @"(?<!\\)((?:\\\\)*)\\[rtn]", "$1");
            funReturnValue = funReturnValue.Replace("\r", "").Replace("\t", "").Replace("\n", "");
            // The JSON is then placed inside a single-quoted JS string literal, so backslashes are
            // doubled and single quotes escaped; raw line breaks were removed above because they
            // would end the literal.
            funReturnValue = funReturnValue.Replace("\\", "\\\\").Replace("'", "\\'");
            return base.WebBrowser.ExecuteJavascript(string.Format("getApiData('{0}','{1}');", actionName, funReturnValue));

        }

        /// <summary>
        /// Sends text to another window's page. With selfJsFuncation it calls jsName(data)
        /// directly; otherwise it calls jsApi(jsName, data). Only targets that are CefWindow
        /// instances receive anything, and other ICefWindow implementations are skipped without
        /// error. The data is escaped like callback JSON so it fits a single-quoted literal.
        /// </summary>
        public void SendInfoToUIForm(string jsName, bool selfJsFuncation, string data, Core.Interface.ICefWindow cefForm)
        {
            try
            {
                // A null target becomes a logged error and the call returns without sending.
                if (cefForm == null)
                    throw new Exception("对象窗体不存在无法发送消息。");
            }
            catch (Exception ex)
            {
                Host.Logger.Error("发送UI消息异常", ex);
                return;
            }
            if (!string.IsNullOrEmpty(data))
            {
                data = data.Replace("\r", "").Replace("\t", "").Replace("\n", "").Replace("\\", "\\\\").Replace("'", "\\'");
            }
            else
            {
                data = string.Empty;
            }
            var mainCef = cefForm as CefWindow;
            if (selfJsFuncation)//强制调用特础窗体的方法
            {
                if (mainCef != null)
                {
                    mainCef.CefWebBrowser?.ExecuteJavascript(string.Format("{0}('{1}');", jsName, data));

                }
            }
            else
            {
                if (mainCef != null)
                {
                      mainCef.CefWebBrowser?.ExecuteJavascript(string.Format("jsApi('{0}','{1}');", jsName, data));
                }
            }

        }

        public Form GetCefContainerForm()
        {
            return CefForm;
        }

        /// <summary>
        /// Navigates the page to url, or to the environment checker's start URL when url is empty,
        /// then after 500 ms navigates again if the page is still blank.
        /// </summary>
        public void LoadCefUrl(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                url = GetLoadUrl(url);
            }
           
            url = url?.Replace("\\", "\\\\").Replace("'", "\\'");
            //关闭窗体时需要重新执行此代码，否则窗口重新打开后不能执行执行加载函数
            base.WebBrowser.ExecuteJavascript("window.location.href='" + url + "';");
            Thread.Sleep(500);
            // The second script repeats the navigation only if location is still about:blank or
            // empty, covering the case where the first assignment had no effect.
            base.WebBrowser.ExecuteJavascript("if(window.location.href=='about:blank'||window.location.href==''){ window.location.href='" + url + "';}else{console.log('loaded success');}", "about:blank", 1);
        }

        public void InitAndRegesitedCefResources(string pluginName = "")
        {
        }

        /// <summary>
        /// Opening is marshalled to the main form's UI thread with BeginInvoke, so this returns
        /// before the window appears and errors are only logged. A live window with the same WinId
        /// is moved to NormalWinBounds, reloaded if Reload is set, and shown again instead of
        /// creating a new one.
        /// </summary>
        public void OpenSubWindow(SubCefWindowInfo subCefWindowInfo)
        {
            subCefWindowInfo.WinIcon = Host.MainForm.Icon;

            SubCefWindow subCefWindow = null;




            Host.MainForm.BeginInvoke(new Action(() =>
            {

                try
                {

                    if (!string.IsNullOrEmpty(subCefWindowInfo.WinId))//如果存在,就刷新当前窗口的显示
                    {

                        if (SubWindowList?.TryGetValue(subCefWindowInfo.WinId, out subCefWindow) == true && subCefWindow.CefForm != null && !subCefWindow.CefForm.Disposing && !subCefWindow.CefForm.IsDisposed)
                        {
                            subCefWindow.WindowChangeLocation(subCefWindowInfo.NormalWinBounds);
                            if (subCefWindowInfo.Reload)
                            {
                                subCefWindow.ReLoadUrl(subCefWindowInfo.Url);
                            }
                            ShowSub(subCefWindow, subCefWindowInfo);
                            return;
                        }
                        else
                        {
                            // A disposed window under this id is dropped so a new one can take its
                            // place.
                            if (SubWindowList?.TryGetValue(subCefWindowInfo.WinId, out subCefWindow) == true)
                            {
                                //移除关闭的窗体
                                SubWindowList.Remove(subCefWindowInfo.WinId);
                            }

                        }
                    }
                    subCefWindow = new SubCefWindow(subCefWindowInfo, Host);
                    // With ShowDialog the call blocks until the dialog closes, so the window is
                    // registered in SubWindowList only afterwards.
                    ShowSub(subCefWindow, subCefWindowInfo);
                    SubWindowList[subCefWindowInfo.WinId ?? string.Empty] = subCefWindow;

                }
                catch (Exception ex)
                {
                    Host.Logger?.Error("打开子窗口失败：", ex);
                }
            }));
        }

        /// <summary>
        /// A non-zero ShowMaster handle becomes the owner through ParentForm, and ShowDialog
        /// chooses modal display. Only an unowned non-modal window is explicitly activated.
        /// </summary>
        private void ShowSub(SubCefWindow sub, SubCefWindowInfo subCefWindowInfo)
        {
            if (subCefWindowInfo.ShowDialog)
            {
                if (subCefWindowInfo.ShowMaster != IntPtr.Zero)
                {
                    sub.CefForm.ShowDialog(new ParentForm(subCefWindowInfo.ShowMaster));
                }
                else
                {
                    sub.CefForm.ShowDialog();
                }
            }
            else
            {
                if (subCefWindowInfo.ShowMaster != IntPtr.Zero)
                {
                    sub.CefForm.Show(new ParentForm(subCefWindowInfo.ShowMaster));
                }
                else
                {
                    sub.CefForm.Show();
                    sub.CefForm.Activate();
                }
            }
        }


        /// <summary>
        /// 调用页面事件，页面已经启动
        /// </summary>
        public void InvokeSubWindowEvent(string subCefWinId, string fucName, string param)
        {
            if (!string.IsNullOrEmpty(subCefWinId))
            {
                SubCefWindow subCefWindow = null;
                if (SubWindowList?.TryGetValue(subCefWinId, out subCefWindow) == true && subCefWindow.CefForm != null && !subCefWindow.CefForm.Disposing && !subCefWindow.CefForm.IsDisposed)
                {

                    subCefWindow.NoticeInfoToCurrentForm(fucName, param);
                }
            }
        }

        public void UpdateShowInTaskbar(bool showInTaskbar)
        {
        }

        public void InitContext()
        {

        }
        #endregion
    }

}
