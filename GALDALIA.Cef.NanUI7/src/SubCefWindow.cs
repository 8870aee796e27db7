/*
 * Hosts a child browser window driven by plugins. The constructor applies the title, icon and
 * border from SubCefWindowInfo, and the first Load event navigates to the configured URL. On
 * global-object registration, JavaScript receives CefObject.CSharpInvoke and
 * CefObject.CSharpInvokeAsync, the closeSubWin, showSubWin and hideSubWin functions, and the Host
 * object itself. Both invoke entries pass through ArgsHandle, which resolves a plugin and method
 * from a name such as "Plugin_Method" and converts the second argument into typed parameters with
 * GetObject, GetCfrV8Value and GetCfrV8Array. The method then runs either inline or on a new STA
 * thread, and CallBackJsFunction serializes every outcome, result or exception, to JSON and
 * returns it through the page's getApiData function.
 */
using GALDALIA.Basic.Util.Helper;
using GALDALIA.Cef.Core;
using GALDALIA.Cef.Core.Interface;
using GALDALIA.Cef.Core.Models;
using GALDALIA.Plugin.Core;
using GALDALIA.Plugin.Entity.CefModel;
using Chromium;
using Chromium.Event;
using Chromium.Remote;
using Chromium.Remote.Event;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NetDimension.NanUI;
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
    /// 继承自父类的子窗体类
    /// </summary>
    public partial class SubCefWindow : Formium
    {
        /// <summary>
        /// 宿主插件DLL
        /// </summary>
        protected dynamic pluginDynamic;

        /// <summary>
        /// Host and pluginDynamic share one backing field. Host is the typed view, and
        /// pluginDynamic is the dynamic view used for the indexer lookup pluginDynamic[name] and
        /// for SysLog.
        /// </summary>
        public IPluginHost Host { get { return pluginDynamic; } set { pluginDynamic = value; } }

        /// <summary>
        /// Makes SubCefWindow_Load navigate only once, even if the form's Load event fires again.
        /// </summary>
        private bool isLoaded = false;

        /// <summary>
        /// The setter discards its value, so this always returns ContainerForm.
        /// </summary>
        public Form CefForm { get { return ContainerForm; } set { } }

        private SubCefWindowInfo SubCefWindowInfo { get; set; }

        /// <summary>
        /// 构造方法，初始化Cef配置
        /// </summary>
        public SubCefWindow(SubCefWindowInfo subCefWindowInfo, IPluginHost host)
        {
            // Host and SubCefWindowInfo are stored first because the rest of the constructor and
            // the overrides StartUrl, GetWindowTitle and OnBorderlessFormStyle all read them.
            Host = host;
            SubCefWindowInfo = subCefWindowInfo;
            CefForm.Text = SubCefWindowInfo.Title;
            if (SubCefWindowInfo.WinIcon != null)
                CefForm.Icon = SubCefWindowInfo.WinIcon;
            // BorderLess true removes the frame entirely; otherwise the form gets a fixed single
            // border that the user cannot drag to resize.
            if (SubCefWindowInfo.BorderLess)
                CefForm.FormBorderStyle = FormBorderStyle.None;
            else
                CefForm.FormBorderStyle = FormBorderStyle.FixedSingle;
            CefForm.ShowInTaskbar = true;
            // Navigation is deferred to the form's Load event rather than started in the
            // constructor.
            CefForm.Load += SubCefWindow_Load;
        }

        private void SubCefWindow_Load(object sender, EventArgs e)
        {
            if (isLoaded)
                return;
            isLoaded = true;
            // LoadUrl is followed by a script fallback. If the page is still at about:blank, the
            // script sets window.location.href to the same configured URL; otherwise it only logs
            // to the console.
            LoadUrl(SubCefWindowInfo.Url);
            WebBrowser.ExecuteJavascript("if(window.location.href=='about:blank'){ window.location.href='" + SubCefWindowInfo.Url + "';}else{console.log('loaded success');}", "about:blank", 1);
        }

        public void WindowChangeLocation(Rectangle rect)
        {
            // Position and size always come from the stored SubCefWindowInfo bounds.
            IniSubCefWindowClientSize();
        }

        private void IniSubCefWindowClientSize()
        {
            // Maximized selects MaxWinBounds, otherwise NormalWinBounds. For example,
            // {X=10,Y=20,Width=800,Height=600} places the form at (10,20) with an 800×600 client
            // area, not an 800×600 outer size.
            Rectangle rect = new Rectangle();
            if (SubCefWindowInfo.Maximized)
                rect = this.SubCefWindowInfo.MaxWinBounds;
            else
                rect = this.SubCefWindowInfo.NormalWinBounds;
            CefForm.Location = new Point(rect.X, rect.Y);
            CefForm.ClientSize = new Size(rect.Width, rect.Height);
        }

        /// <summary>
        /// 属性重载，返回值为null，表示不使用启动时的GIF图片界面
        /// </summary>
        protected override Control LaunchScreen
        {
            get
            {
                //此处返回非null时相当于开启了启动动画,如果不需要修改则返回null即可.
                return null;
            }
        }
        /// <summary>
        /// 属性重载，将WindowType强制设置为HostWindowType.Borderless无边框窗体
        /// </summary>
        public override HostWindowType WindowType => HostWindowType.Borderless;
        /// <summary>
        /// 属性重载，返回子窗体配置中的地址
        /// </summary>
        public override string StartUrl => SubCefWindowInfo?.Url;

        /// <summary>
        /// 属性重载，返回值为APP控制台标题
        /// </summary>
        protected override string GetWindowTitle()
        {
            // The window title comes from the host application's name, not from
            // SubCefWindowInfo.Title.
            return Host.AppInfo.AppName;
        }

        /// <summary>
        /// 方法重载，在窗体句柄已创建，但内核浏览器内实例还未生成前触发的方法，用来设置代理、事件处理器等操作
        /// </summary>
        /// <param name="browserClient"></param>
        protected override void OnWindowReady(NetDimension.NanUI.Browser.IWebBrowserHandler browserClient)
        {
            // These handlers are attached before the browser instance exists, so the first page
            // load is already covered by popup interception, automatic download handling and the
            // F12/F5 shortcuts.
            browserClient.LifeSpanHandler.OnBeforePopup += LifeSpanHandler_OnBeforePopup;
            browserClient.DownloadHandler.OnBeforeDownload += DownloadHandler_OnBeforeDownload;
            browserClient.LoadHandler.OnLoadEnd += LoadHandler_OnLoadEnd;

            browserClient.KeyboardHandler.OnKeyEvent += KeyboardHandler_OnKeyEvent;
        }

        /// <summary>
        /// 方法名重载，在此方法中注册全局JS对象
        /// </summary>
        /// <param name="global"></param>
        protected override void OnRegisterGlobalObject(NetDimension.NanUI.Browser.JSObject global)
        {
            //先添加一个JS对象
            NetDimension.NanUI.Browser.JSObject cfrV8Object = null;

            // An existing CefObject is reused, so a repeated registration adds functions to the
            // same object instead of adding a second object with that name.
            var jsObjectName = "CefObject";
            if (!global.ContainsKey(jsObjectName))
            {
                cfrV8Object = global.AddObject(jsObjectName);
            }
            else
            {
                cfrV8Object = global[jsObjectName] as NetDimension.NanUI.Browser.JSObject;
            }
            if (this != null && cfrV8Object != null)
            {

                // CSharpInvoke runs the plugin method synchronously through Route.
                // CSharpInvokeAsync runs it on a separate STA thread through RouteAsync.
                cfrV8Object.AddFunction("CSharpInvoke").Execute += this.Route;
                cfrV8Object.AddFunction("CSharpInvokeAsync").Execute += this.RouteAsync;

                // closeSubWin closes this window and then, if a ShowMaster handle was configured
                // (non-zero), shows that window again. Any failure is logged and not passed back
                // to JavaScript.
                global.AddFunction("closeSubWin").Execute += (_, args) =>
                {
                    try
                    {
                        this.Close();

                        if (SubCefWindowInfo.ShowMaster != IntPtr.Zero)
                            Win32Helper.Win_ShowWindow(SubCefWindowInfo.ShowMaster);
                    }
                    catch (Exception ex)
                    {
                        Host.Logger?.Error("关闭子窗口失败：", ex);
                    }
                };

                global.AddFunction("showSubWin").Execute += (_, args) =>
                   {
                       try
                       {
                           this.Show();
                       }
                       catch (Exception ex)
                       {
                           Host.Logger?.Error("显示子窗口失败：", ex);
                       }
                   };
                // hideSubWin hides the window first and then runs the optional HideCallback, so
                // the callback sees the window already hidden.
                global.AddFunction("hideSubWin").Execute += (_, args) =>
                {
                    try
                    {
                        this.Hide();
                        SubCefWindowInfo?.HideCallback?.Invoke();
                    }
                    catch (Exception ex)
                    {
                        Host.Logger?.Error("隐藏子窗口失败：", ex);
                    }
                };
            }

            //将宿主对象注册为JS的全局对象
            try
            {
                // Exposes the host object to JavaScript. A failure here is logged through SysLog
                // and does not undo the functions registered above.
                global.RegisterJSObject(Host);
            }
            catch (Exception ex)
            {
                ILogging sysLog = pluginDynamic.SysLog;
                sysLog?.Error("注册公共Host类到前端失败：", ex);
            }
        }

        /// <summary>
        /// 方法名重载，在窗体构造完成，显示之前触发的方法，用来设置窗体外观
        /// </summary>
        /// <param name="style"></param>
        protected override void OnBorderlessFormStyle(IBorderlessHostWindowStyle style)
        {
            // The base style runs first. A non-empty app name then replaces the title that the
            // constructor set from SubCefWindowInfo.Title.
            base.OnBorderlessFormStyle(style);
            //窗体标题
            if (!string.IsNullOrEmpty(Host.AppInfo.AppName))
                CefForm.Text = Host.AppInfo.AppName;

            style.ShowInTaskbar = false;

            // Applies the stored bounds before the window is first shown.
            IniSubCefWindowClientSize();
        }

        private void DownloadHandler_OnBeforeDownload(object sender, CfxOnBeforeDownloadEventArgs e)
        {

            // Continues with an empty path and showDialog set to true, so every download opens a
            // save dialog for the user to choose the location.
            e.Callback.Continue(string.Empty, true);
        }

        private void DownloadHandler_OnDownloadUpdated(object sender, CfxOnDownloadUpdatedEventArgs e)
        {
            try
            {
                if (e.DownloadItem.IsComplete)
                    e.Callback.Dispose();
                else if (e.DownloadItem.IsCanceled)
                    e.Callback.Cancel();
            }
            catch (Exception ex)
            {


            }

        }

        private void KeyboardHandler_OnKeyEvent(object sender, CfxOnKeyEventEventArgs e)
        {
            try
            {
                // Only RawKeyDown events count, so the KeyUp and Char events of the same press are
                // ignored. Code 123 (F12) opens DevTools only when the host setting IsShowDevTool
                // allows it; code 116 (F5) reloads the page through script.
                if (e.Event.Type == CfxKeyEventType.RawKeyDown && e.Event.WindowsKeyCode == 123)//F12事件监听
                {
                    if (!Host.CefCustomSettingInfo.IsShowDevTool)
                        return;
                    WebBrowser.ShowDevTools();
                }
                else if (e.Event.Type == CfxKeyEventType.RawKeyDown && e.Event.WindowsKeyCode == 116)//F5事件监听
                {
                    WebBrowser.ExecuteJavascript("window.location.reload();");
                }
            }
            catch (Exception ex)
            {
                Host.Logger.Error("快捷方式异常：", ex);
            }
        }

        private void LoadHandler_OnLoadEnd(object sender, CfxOnLoadEndEventArgs e)
        {
        }

        private void LifeSpanHandler_OnBeforePopup(object sender, CfxOnBeforePopupEventArgs e)
        {
            Uri targetUri;
            // Only absolute http or https targets are opened, and they go to the system's default
            // handler through the shell. Any other scheme or a relative URL is dropped.
            if (Uri.TryCreate(e.TargetUrl, UriKind.Absolute, out targetUri)
                && (targetUri.Scheme == Uri.UriSchemeHttp || targetUri.Scheme == Uri.UriSchemeHttps))
            {
                Process.Start(new ProcessStartInfo()
                {
                    Verb = "open",
                    UseShellExecute = true,
                    FileName = targetUri.AbsoluteUri
                });
            }

            // Returning true cancels the popup in every case, so no secondary CEF window is ever
            // created.
            e.SetReturnValue(true);
        }
        /// <summary>
        /// args[0] is split on "_" or "-" with empty pieces removed. For example,
        /// "OrderPlugin_GetList-42" becomes ["OrderPlugin","GetList","42"]. The first piece indexes
        /// pluginDynamic, the second is looked up with GetMethod, and any further pieces are
        /// ignored.
        /// </summary>
        private RouteModel ArgsHandle(CfrV8Value[] args)
        {
            RouteModel routeModel = new RouteModel();
            try
            {
                if (args.Count() >= 1)
                {
                    var methodArray = args[0].StringValue.Split(new string[] { "_", "-" }, StringSplitOptions.RemoveEmptyEntries);
                    if (methodArray.Count() >= 2)
                    {
                        try
                        {
                            // If the lookup fails, the error is logged and Plugin stays null. The
                            // next line then throws on Plugin.GetType(), and the outer catch
                            // reports that as MethodParseError.
                            routeModel.Plugin = pluginDynamic[methodArray[0]];
                        }
                        catch (Exception ex)
                        {
                            Host.Logger.Error("获取Cef路由参数失败：", ex);
                        }
                        // GetMethod by name alone finds public methods only, and it throws
                        // AmbiguousMatchException when the name is overloaded.
                        routeModel.Method = routeModel.Plugin.GetType().GetMethod(methodArray[1]);
                    }
                }
            }
            catch (Exception ex)
            {
                Host.Logger.Error("解析Cef路由方法失败：", ex);
                throw new CustomCefException(ex, (int)ExceptionEnum.MethodParseError);
            }

            try
            {
                // Parameters are built only when a second argument exists and both the plugin and
                // the method resolved. Otherwise InParams stays as the RouteModel created it.
                if (args.Count() >= 2 && routeModel.Method != null && routeModel.Plugin != null)
                {
                    var parameters = routeModel.Method.GetParameters();
                    // With one parameter there are three cases: a JS string for a string parameter
                    // passes through as is; a JS object is mapped field by field with GetObject; a
                    // string for a class parameter must be JSON object text, and array text makes
                    // JObject.Parse throw. Any other combination adds nothing.
                    if (parameters.Count() == 1)
                    {
                        if (args[1].IsString && parameters.First().ParameterType.FullName.Equals("System.String"))
                            routeModel.InParams.Add(args[1].StringValue);

                        else if (args[1].IsObject)
                            routeModel.InParams.Add(GetObject(args[1], parameters.First().ParameterType));
                        else if (args[1].IsString && parameters.First().ParameterType.IsClass)
                        {
                            JToken json = JObject.Parse(args[1].StringValue);
                            routeModel.InParams.Add(json.ToObject(parameters.First().ParameterType));

                        }



                    }
                    else if (parameters.Count() > 1)
                    {
                        // Two or more parameters are read by name from the single second argument.
                        routeModel.InParams = JsonStringDeserialize(args[1], parameters);
                    }
                }
            }
            catch (Exception ex)
            {
                Host.Logger.Error("解析Cef路由参数失败：", ex);
                throw new CustomCefException(ex, (int)ExceptionEnum.ParamsParseError);
            }

            return routeModel;
        }

        /// <summary>
        /// The first argument carries the action name and an optional serial joined by "-". For
        /// example, "Plugin_GetList-42" gives actionName "Plugin_GetList" and serialNo "42", and
        /// the serial is copied into the response so the page can match the reply to its request.
        /// </summary>
        private void RouteAsync(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            string actionName = string.Empty;
            string strArgs = string.Empty;
            string serialNo = string.Empty;
            string actionNameSerialNo = string.Empty;
            CefResponseMsg funcReturnValue = new CefResponseMsg();
            Stopwatch stopwatch = new Stopwatch();
            double runtime = 0.0;
            try
            {
                if (e.Arguments == null)
                    return;


                actionNameSerialNo = e.Arguments.Count() > 0 ? e.Arguments[0]?.StringValue : string.Empty;
                strArgs = e.Arguments.Count() > 1 ? e.Arguments[1]?.StringValue : string.Empty;
                // A missing or empty first argument is logged and abandoned without any getApiData
                // callback.
                if (string.IsNullOrEmpty(actionNameSerialNo))
                {
                    Host.Logger?.Error($"JS调用 方法名：{actionName}  参数：{strArgs}；不合法中断执行。");
                    return;
                }
                var actionNameSerialNoArray = actionNameSerialNo.Split('-');
                if (actionNameSerialNoArray.Count() > 1)
                {
                    actionName = actionNameSerialNoArray[0];
                    serialNo = actionNameSerialNoArray[1];
                    funcReturnValue.SerialNo = serialNo;

                }
                else
                    actionName = actionNameSerialNo;

                Host.Logger?.Debug($"JS调用请求：{actionNameSerialNo} 方法名：{actionName}序列号：{serialNo} 参数：{strArgs}");

                CfrV8Context.GetCurrentContext();

                // Parsing happens here on the calling thread, so a parse failure goes straight to
                // the outer catch; only the invocation moves to the STA thread.
                var routeModel = ArgsHandle(e.Arguments);
                StartSTATask(serialNum =>
                {
                    try
                    {
                        stopwatch.Start(); //  开始监视代码运行时间
                        // Only CefResponseMsg results are kept and stamped with the serial. Any
                        // other return value leaves funcReturnValue as the empty response prepared
                        // above, which already carries the serial when one was given.
                        if (routeModel.Method.Invoke(routeModel.Plugin, routeModel.InParams.ToArray()) is CefResponseMsg result)
                        {
                            result.SerialNo = serialNum;
                            funcReturnValue = result;
                        }
                        // If the invocation throws, Stop is never reached and runtime stays 0.0.
                        stopwatch.Stop(); //  停止监视

                        runtime = stopwatch.Elapsed.TotalMilliseconds;//毫秒精度
                    }
                    catch (Exception ex)
                    {
                        Host.Logger?.Error($"异步执行前端调用方法失败,接口名称：{actionName}", ex);
                        throw new CustomCefException(ex, (int)ExceptionEnum.MethodInvokeError);
                    }
                }, serialNo).ContinueWith(t =>
                {
                    try
                    {
                        // The continuation runs after both success and failure. On failure,
                        // t.Exception.InnerException is the CustomCefException thrown inside the
                        // task, so the page receives a response with Success=false.
                        CallBackJsFunction(actionName, funcReturnValue, t?.Exception?.InnerException, runtime, true);
                    }
                    catch (Exception ex)
                    {
                        Host.Logger.Error("回调异常：", ex);
                        throw new CustomCefException(ex, (int)ExceptionEnum.MethodInvokeError);
                    }
                });

            }
            catch (Exception ex)
            {
                Host.Logger?.Error("Cef请求异常：", ex);
                // Failures before the thread starts, such as a parse error, are reported
                // immediately with a runtime of 0.
                CallBackJsFunction(actionName, funcReturnValue, ex, 0.0, true);
            }
        }


        /// <summary>
        /// The callback name is the whole first argument, including the plugin prefix. When the
        /// plugin or method cannot be resolved, no callback is sent. An empty argument list makes
        /// First() throw, which is reported with an empty actionName.
        /// </summary>
        private void Route(Object sender, CfrV8HandlerExecuteEventArgs e)
        {
            string actionName = string.Empty;
            object funcReturnValue = null;
            try
            {
                actionName = e.Arguments.First().StringValue;

                var routeModel = ArgsHandle(e.Arguments);

                if (routeModel.Method != null && routeModel.Plugin != null)
                {
                    try
                    {
                        funcReturnValue = routeModel.Method.Invoke(routeModel.Plugin, routeModel.InParams.ToArray());
                    }
                    catch (Exception ex)
                    {
                        ILogging sysLog = pluginDynamic.SysLog;
                        sysLog?.Error("同步执行前端调用方法失败：", ex);
                        throw new CustomCefException(ex, (int)ExceptionEnum.MethodInvokeError);
                    }

                    CallBackJsFunction($"{e.Arguments.First().StringValue}", funcReturnValue, null, 0.0, true);
                }
            }
            catch (Exception ex)
            {
                Host.Logger?.Error("Cef回调失败：", ex);
                CallBackJsFunction($"{actionName}", funcReturnValue, ex, 0.0, true);
            }
        }

        private List<string> GetSpecificDelegates(ICefUIPlugin plugin)
        {
            var methodNames = new List<string>();
            var methods = plugin.GetType().GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance);
            foreach (var item in methods)
            {
                methodNames.Add(item.Name);
            }
            return methodNames;
        }

        /// <summary>
        /// The instance is created through its type's public parameterless constructor. Every
        /// public property is then filled from the JS property with exactly the same name and
        /// converted by GetCfrV8Value.
        /// </summary>
        private object GetObject(CfrV8Value cfrV8Value, Type type)
        {
            var instance = type.Assembly.CreateInstance(type.FullName);
            var properties = type.GetProperties();
            foreach (var property in properties)
            {
                property.SetValue(instance, GetCfrV8Value(cfrV8Value.GetValue(property.Name), property), null);
            }

            return instance;
        }

        private object GetCfrV8Value(CfrV8Value cfrV8Value, PropertyInfo type)
        {
            // Conversion is chosen first by the property's full type name. Double, Int64 and
            // Decimal all read DoubleValue; for Int64, Convert.ChangeType rounds, so 3.7 becomes
            // 4.
            switch (type.PropertyType.FullName)
            {
                case "System.String":
                    {
                        return cfrV8Value.StringValue;
                    }
                case "System.Int32":
                    {
                        return cfrV8Value.IntValue;
                    }
                case "System.Boolean":
                    {
                        return cfrV8Value.BoolValue;
                    }
                case "System.Double":
                case "System.Int64":
                case "System.Decimal":
                    {
                        return Convert.ChangeType(cfrV8Value.DoubleValue, type.PropertyType);
                    }
                case "System.DateTime":
                    {
                        // A missing or unparsable date string yields default(DateTime) instead of
                        // throwing.
                        return DateTime.TryParse(cfrV8Value.StringValue, out var date) ? date : default(DateTime);
                    }
                default:
                    {
                        // Types in System.Collections.Generic, such as List<T>, are handled as
                        // arrays before the base-type switch. Every other unmatched type falls
                        // through to that switch.
                        if (type.PropertyType.Namespace == "System.Collections.Generic")
                            return GetCfrV8Array(cfrV8Value, type);
                        break;
                    }
            }

            // The second dispatch works on the base type. Classes deriving directly from Object
            // are built recursively, arrays go to GetCfrV8Array, and enums are made from the
            // integer value. Anything else, including classes with another base class, becomes
            // null.
            switch (type.PropertyType.BaseType.FullName)
            {
                case "System.Object":
                    {
                        return GetObject(cfrV8Value, type.PropertyType);
                    }
                case "System.Array":
                    {
                        return GetCfrV8Array(cfrV8Value, type);
                    }
                case "System.Enum":
                    {
                        return Enum.ToObject(type.PropertyType, cfrV8Value.IntValue);
                    }
                default:
                    return null;
            }
        }

        private object GetCfrV8Array(CfrV8Value cfrV8Value, PropertyInfo type)
        {
            Type listType = type.PropertyType;
            // The item type is the array's element type, or the first generic argument for a
            // collection such as List<T>.
            var itemType = listType.IsArray ? listType.GetElementType() : listType.GetGenericArguments()[0];
            var collection = new object();
            // BindingFlags.CreateInstance calls a constructor with ArrayLength as its only
            // argument. For T[] this builds an array of that length; for List<T> it builds an
            // empty list with that capacity.
            collection = listType.InvokeMember("Set", BindingFlags.CreateInstance,
                                            null,
                                            collection,
                                            new object[] { cfrV8Value.ArrayLength });

            for (int i = 0; i < cfrV8Value.ArrayLength; i++)
            {
                var item = cfrV8Value.GetValue(i);
                // Items convert as string, bool, any other primitive through DoubleValue, and
                // everything else as an object through GetObject. For example, JS [1,2,3] into a
                // List<int> gives 1, 2 and 3.
                var value = itemType == typeof(string) ? (object)item.StringValue : itemType == typeof(bool) ? item.BoolValue : itemType.IsPrimitive ? Convert.ChangeType(item.DoubleValue, itemType) : GetObject(item, itemType);
                // Arrays are filled by index because they already have their length; lists start
                // empty and are appended in order.
                if (collection is Array) ((Array)collection).SetValue(value, i); else ((IList)collection).Add(value);
            }
            return collection;
        }

        private static Task<T> StartSTATask<T>(Func<T> func)
        {
            var tcs = new TaskCompletionSource<T>();
            var thread = new Thread(() =>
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
        /// Each call starts a new STA thread and passes param (the request serial) to func. The
        /// returned task completes from that thread, faulted if func throws.
        /// </summary>
        private static Task StartSTATask(Action<string> func, string param = "")
        {
            var tcs = new TaskCompletionSource<object>();
            var thread = new Thread(() =>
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
        /// On exception, data is reused when it is a CefResponseMsg, which keeps its SerialNo;
        /// otherwise a new response is created, and in both cases Success is set to false. A
        /// CustomCefException supplies the ErrorCode; any other exception supplies its message.
        /// Without an exception, non-null data is serialized with dates as "yyyy-MM-dd HH:mm:ss",
        /// and null data sends an empty string.
        /// </summary>
        public bool CallBackJsFunction(string actionName, object data, Exception exception = null, double runtime = 0d, bool showDebugLog = true)
        {
            var result = string.Empty;
            if (exception != null)
            {
                var response = data as CefResponseMsg;
                if (response == null)
                    response = new CefResponseMsg();
                response.Success = false;
                if (exception is CustomCefException customCef)
                {
                    response.ErrorCode = customCef.Code;
                    response.CustomMsg = $"方法{actionName}执行失败：" + response.ErrorMsg;
                }
                else
                {
                    response.CustomMsg = $"方法{actionName}执行失败：{exception.Message}";
                }
                result = JsonConvert.SerializeObject(response);
            }
            else if (data != null)
            {
                var settings = new JsonSerializerSettings();
                settings.DateFormatHandling = DateFormatHandling.MicrosoftDateFormat;
                settings.DateFormatString = "yyyy-MM-dd HH:mm:ss";
                result = JsonConvert.SerializeObject(data, Formatting.None, settings);
            }

            if (showDebugLog)
            {
                Console.WriteLine();
                // The console and debug log show at most the first 1000 characters. Actions
                // starting with "LoginPage" are also logged in full at Warn level.
                var content = result.Length > 1000 ? result.Substring(0, 1000) : result;
                Console.WriteLine($"方法回调,方法名：{actionName}，运行时间：{runtime}，结果：{content}");
                Console.WriteLine();
                if (Host != null)
                {
                    Host.Logger?.Debug($"方法回调,方法名：{actionName}，运行时间：{runtime}，结果：{content}");
                }
                if (actionName.StartsWith("LoginPage"))
                    Host.Logger?.Warn($"方法回调,方法名：{actionName},运行时间：{runtime}，结果：{result}");

            }

            // Removes JSON escape sequences \r, \t and \n only when their backslash is not itself
            // escaped. For example, JSON text a\nb becomes ab, and a\\\nb becomes a\\b, while a\\n
            // keeps its escaped backslash and its n.
            result = Regex.Replace(result, @"(?<!\\)((?:\\\\)*)\\[rtn]", "$1");
            result = result.Replace("\r", "").Replace("\t", "").Replace("\n", "");
            // Backslashes are doubled and single quotes escaped so the JSON survives inside a
            // single-quoted JS literal. For example, JSON "x\"y" is written as "x\\"y", which
            // JavaScript reads back as "x\"y".
            result = result.Replace("\\", "\\\\").Replace("'", "\\'");

            // The page must define getApiData(name, jsonText); the return value is whatever
            // ExecuteJavascript reports.
            return WebBrowser.ExecuteJavascript($"getApiData('{actionName}','{result}');");
        }

        public void SendInfoToUIForm(string jsName, bool selfJsFuncation, string data, ICefWindow cefForm)
        {
            CefWindow winForm;
            try
            {
                // A null target is logged and the method returns without sending anything.
                if (cefForm == null)
                    throw new Exception("对象窗体不存在无法发送消息。");
            }
            catch (Exception ex)
            {
                this.Host.Logger.Error("发送UI消息异常", ex);
                return;
            }

            // The data has CR, TAB and LF removed and is escaped so it fits a single-quoted JS
            // literal; null or empty data becomes an empty string.
            if (!string.IsNullOrEmpty(data))
                data = data.Replace("\r", "").Replace("\t", "").Replace("\n", "").Replace("\\", "\\\\").Replace("'", "\\'");
            else
                data = string.Empty;
            winForm = cefForm as CefWindow;
            // When selfJsFuncation is true, the target page's function named jsName is called
            // directly; otherwise the call goes through that page's jsApi dispatcher. Targets that
            // are not a CefWindow receive nothing.
            if (selfJsFuncation)
            {
                if (winForm != null)
                    winForm.CefWebBrowser?.ExecuteJavascript($"{jsName}('{data}');");
            }
            else
            {
                if (winForm != null)
                    winForm.CefWebBrowser?.ExecuteJavascript($"jsApi('{jsName}','{data}');");
            }
        }

        public void ReLoadUrl(string url)
        {
            // Backslashes and single quotes in the URL are escaped so it can sit inside the
            // single-quoted assignment; a null url sets an empty address.
            this.WebBrowser.ExecuteJavascript("window.location.href='" + url?.Replace("\\", "\\\\").Replace("'", "\\'") + "';");
        }

        public void NoticeInfoToCurrentForm(string methodName, string msg)
        {
            try
            {
                // With a method name, msg is escaped and sent through jsApi. Without one, msg is
                // executed as raw JavaScript.
                if (!string.IsNullOrEmpty(methodName))
                {
                    this.WebBrowser.ExecuteJavascript($"jsApi('{methodName}','{msg?.Replace("\\", "\\\\").Replace("'", "\\'")}');");
                }
                else
                {
                    this.WebBrowser.ExecuteJavascript($"{msg} ");
                }
            }
            catch (Exception ex)
            {


            }
        }
    }
}
