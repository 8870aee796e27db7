/*
 * NanUI Formium window that lets page script call plugin methods and receive results, like the
 * CefSharp window. InitAndRegesitedCefResources must run after construction: it adds a global
 * CefObject with CSharpInvoke and CSharpInvokeAsync, registers resource folders and attaches the
 * load, key, download and popup handlers. ArgsHandle finds plugin and method and converts
 * JavaScript arguments by reflection. Route invokes synchronously, RouteAsync on a new STA thread,
 * and both report through CallBackJsFunction, which calls getApiData. SubWindowList keeps sub
 * windows by id.
 */
using GALDALIA.Plugin.Core;
using GALDALIA.Plugin.Entity;
using GALDALIA.Plugin.Entity.CefModel;
using Chromium;
using Chromium.Event;
using Chromium.Remote;
using Chromium.Remote.Event;
using Chromium.WebBrowser;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NetDimension.NanUI;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.ComponentModel;
using GALDALIA.Cef.Core;
using GALDALIA.Cef.Core.Interface;
using GALDALIA.Cef.Core.Models;

namespace GALDALIA.Cef.NanUI6
{
    /// <summary>
    /// 前端窗口模型类
    /// </summary>
    public partial class CefWindow : Formium,ICefWindow
    {

        /// <summary>
        /// 插件上下文
        /// </summary>
        protected dynamic pluginDynamic;

        private IContainer components;

        /// <summary>
        ///     插件类
        /// </summary>
        public IPluginHost Host
        {
            get { return pluginDynamic; }
            set { pluginDynamic = value; }
        }

        /// <summary>
        ///     是否为NATUI6加载器
        /// </summary>
        public bool IsNanUI6 { get; set; } = true;
        /// <summary>
        /// 子窗体集合
        /// </summary>
        public Dictionary<string, SubCefWindow> SubWindowList = new Dictionary<string, SubCefWindow>();


        /// <summary>
        /// Builds only the designer layout; Host and CefForm stay unset.
        /// </summary>
        private CefWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        ///     构造函数
        /// </summary>
        /// <param name="context">上下文</param>
        public CefWindow(IPluginHost context)
        {
            // Host is set first so the later setup can already log through it.
            this.Host = context;
            this.InitializeComponent();
            this.CefForm = this;
            this.EnableFormShadow = false;
            this.BorderWidth = 0;
            // Replaces the CenterParent position that InitializeComponent set.
            this.StartPosition = FormStartPosition.CenterScreen;
        }

        /// <summary>
        ///     当前插件的窗口对象
        /// </summary>
        /// <value></value>
        public Form CefForm { get; set; }


        /// <summary>
        ///     初始化事件处理器
        /// </summary>
        protected void InitEventHandler()
        {
        }

        /// <summary>
        ///     文档载入失败事件处理器
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LoadHandler_OnLoadError(object sender, CfxOnLoadErrorEventArgs e)
        {
            // Logging errors, such as a missing Host or Logger, are swallowed so a load error
            // never throws back into CEF.
            try
            {
                Host.Logger.Error($"load error,errorcode:{e.ErrorCode},errortext:{e.ErrorText},failurl:{e.FailedUrl}");
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        ///     弹出窗口的事件处理器，这里添加对某些特定弹出窗口的处理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LifeSpanHandler_OnBeforePopup(object sender, CfxOnBeforePopupEventArgs e)
        {
            //这里在弹出新的界面的时候，使用外部浏览器来打开，也可以自定义其他处理方式，如果使用外部浏览器打开则返回值为true，否则为false
            var url = e.TargetUrl;
            Uri targetUri;
            // Targets that are not absolute http or https URLs are logged and cancelled by
            // returning true, so no popup window opens.
            if (!Uri.TryCreate(url, UriKind.Absolute, out targetUri) ||
                (targetUri.Scheme != Uri.UriSchemeHttp && targetUri.Scheme != Uri.UriSchemeHttps))
            {
                try
                {
                    Host.Logger?.Warn($"popup url not opened in browser:{url}");
                }
                catch (Exception ex)
                {
                }
                e.SetReturnValue(true);
                return;
            }

            try
            {
                // The shell opens the URL in the default browser. If that fails, iexplore.exe is
                // started with the URL, and only if that also fails does the return value false
                // let CEF open the popup itself.
                Process.Start(new ProcessStartInfo(url) {UseShellExecute = true, Verb = "open"});
            }
            catch (Exception ex2)
            {
                try
                {
                    Process.Start(new ProcessStartInfo("iexplore.exe", url)
                        {UseShellExecute = true, Verb = "open"});
                }
                catch (Exception ex3)
                {
                    e.SetReturnValue(false);
                    return;
                }
            }

            e.SetReturnValue(true);
        }

        /// <summary>
        ///     浏览器下载更新事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DownloadHandler_OnDownloadUpdated(object sender, CfxOnDownloadUpdatedEventArgs e)
        {
            try
            {
                if (e.DownloadItem.IsComplete)
                    //取消并释放资源        
                    e.Callback.Dispose();
                else if (e.DownloadItem.IsCanceled)
                    //取消下载    
                    e.Callback.Cancel();
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        ///     即将开始下载事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DownloadHandler_OnBeforeDownload(object sender, CfxOnBeforeDownloadEventArgs e)
        {
            try
            {
                // The save dialog still appears, because the second argument of Continue is true;
                // the desktop path is only its starting suggestion.
                var filePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop),
                    e.SuggestedName);
                //设置下载保存路径        
                e.Callback.Continue(filePath, true);
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        ///     前端路由入参预处理
        /// </summary>
        /// <param name="args"></param>
        private RouteModel ArgsHandle(CfrV8Value[] args)
        {
            // Plugin and Method stay null when the call name has fewer than two parts; both
            // callers check for that or fail on it.
            RouteModel routeModel = new RouteModel();
            //处理插件和方法
            try
            {
                if (args.Count() >= 1)
                {
                    // Splits on both separators and drops empty pieces, so "Orders_Query-17" gives
                    // Orders, Query and 17; the serial number is not used here.
                    var pluginsFunc = args[0].StringValue.Split(new string[] {"_", "-"}, StringSplitOptions.RemoveEmptyEntries);
                    if (pluginsFunc.Count() >= 2)
                    {
                        //获取插件 
                        try
                        {
                            // A failed lookup is only logged and leaves Plugin null; the GetType
                            // call below then throws and is reported as MethodParseError.
                            routeModel.Plugin = pluginDynamic[pluginsFunc[0]];
                        }
                        catch (Exception ex)
                        {
                            Host.Logger.Error("获取Cef路由参数失败：", ex);
                        }

                        //获取路由方法 
                        routeModel.Method = routeModel.Plugin.GetType().GetMethod(pluginsFunc[1]);
                    }
                }
            }
            catch (Exception ex)
            {
                Host.Logger.Error("解析Cef路由方法失败：", ex);
                throw new CustomCefException(ex, (int)ExceptionEnum.MethodParseError);
            }

            // 处理路由方法的参数
            try
            {
                // Arguments are converted only when a second JavaScript argument exists and both
                // plugin and method were found; otherwise InParams stays empty.
                if (args.Count() >= 2 && routeModel.Method != null && routeModel.Plugin != null)
                {
                    var parameters = routeModel.Method.GetParameters();
                    // With one parameter, a string argument goes in unchanged for a string
                    // parameter, a JavaScript object is mapped by GetObject, and a string for any
                    // other class is parsed as a JSON object. A number or bool argument, or a
                    // string for a value-type parameter, adds nothing.
                    if (parameters.Count() == 1)
                    {
                        //处理字符串调用
                        if (args[1].IsString &&
                            parameters.First().ParameterType.FullName.Equals("System.String"))
                        {
                            routeModel.InParams.Add(args[1].StringValue);
                        }
                        else if (args[1].IsObject)
                        {
                            routeModel.InParams.Add(GetObject(args[1], parameters.First().ParameterType));
                        }
                        else if (args[1].IsString && parameters.First().ParameterType.IsClass)
                        {
                            var jObject = JObject.Parse(args[1].StringValue);
                            routeModel.InParams.Add(jObject.ToObject(parameters.First().ParameterType));
                        }
                    }
                    else if (parameters.Count() > 1)
                    {
                        // Several parameters are matched by name from the second argument, given
                        // as JSON text or as object properties.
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
        ///     异步调用JS
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RouteAsync(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            // These locals are shared with the worker thread and the continuation below:
            // funcReturnValue and runtime are written by the thread and read when the continuation
            // sends the callback.
            string actionName = string.Empty;
            string data = string.Empty;
            string serialNo = string.Empty;
            string actionWithSerialNo = string.Empty;
            CefResponseMsg funcReturnValue = new CefResponseMsg();
            Stopwatch stopwatch = new Stopwatch();
            double runtime = 0;
            try
            {
                // With no arguments or an empty call name the call returns without any callback to
                // the page.
                if (e.Arguments!=null)
                {
                    actionWithSerialNo = e.Arguments?.Count() > 0 ? e.Arguments[0]?.StringValue : string.Empty;
                    data = e.Arguments?.Count() > 1 ? e.Arguments[1]?.StringValue : string.Empty;
                    if (string.IsNullOrEmpty(actionWithSerialNo))
                    {
                        Host.Logger?.Error($"JS调用 方法名：{actionName}  参数：{data}；不合法中断执行。");
                        return;
                    }

                    // "Orders_Query-17" gives actionName "Orders_Query" and serial 17, which is
                    // stored on the default response so that even a non-CefResponseMsg result
                    // carries it back.
                    var actionWithSerialNoArray = actionWithSerialNo.Split('-');
                    if (actionWithSerialNoArray.Count() > 1)
                    {
                        actionName = actionWithSerialNoArray[0];
                        serialNo = actionWithSerialNoArray[1];
                        funcReturnValue.SerialNo = serialNo;
                    }
                    else
                    {
                        actionName = actionWithSerialNo;
                    }

                    Host.Logger?.Debug(
                        $"JS调用请求：{actionWithSerialNo} 方法名：{actionName}序列号：{serialNo} 参数：{data}");

                    //JS执行上下文
                    CfrV8Context.GetCurrentContext();
                    // Arguments are converted here, before the thread switch, so the worker thread
                    // only receives the plain .NET values in routeModel; a parse failure goes
                    // straight to the outer catch.
                    var routeModel = ArgsHandle(e.Arguments);
                    // serialNo is handed in as serialNum and copied onto a returned
                    // CefResponseMsg; any other return value is dropped and the default response
                    // is sent.
                    StartSTATask(serialNum =>
                    {
                        try
                        {
                            stopwatch.Start();
                            // When ArgsHandle found no method, Method is null and this line
                            // throws, which is reported as MethodInvokeError.
                            var returnValue = routeModel.Method.Invoke(routeModel.Plugin, routeModel.InParams.ToArray()) as CefResponseMsg;
                            if (returnValue != null)
                            {
                                returnValue.SerialNo = serialNum;
                                funcReturnValue = returnValue;
                            }
                            stopwatch.Stop();
                            // runtime covers only the method call and stays 0 when the call
                            // throws.
                            runtime = stopwatch.Elapsed.TotalMilliseconds;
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
                            // Runs after the STA thread ends, whether it finished or threw.
                            // t.Exception wraps the thrown CustomCefException, so InnerException
                            // is what carries the error code.
                            CallBackJsFunction(actionName, funcReturnValue, t?.Exception?.InnerException, runtime);
                        }
                        catch (Exception ex)
                        {
                            Host.Logger.Error("回调异常：", ex);
                        }
                    });
                        
                }
            }
            catch (Exception ex)
            {
                Host.Logger?.Error("Cef请求异常：", ex);
                // Reports parse and setup failures; runtime is 0 on this path.
                CallBackJsFunction(actionName, funcReturnValue, ex);
            }

        }

        /// <summary>
        ///     同步调用JS
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Route(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            string funcName = string.Empty;
            object returnValue = null;
            try
            {
                // An empty argument array makes First throw, which the catch reports under an
                // empty name.
                funcName = e.Arguments.First().StringValue;
                var routeModel = ArgsHandle(e.Arguments);

                // When the plugin or method was not found nothing is invoked and no callback is
                // sent.
                if (routeModel.Method != null && routeModel.Plugin != null)
                {
                    try
                    {
                        // Runs synchronously inside the Execute event; any return value, not only
                        // a CefResponseMsg, is serialized for the page.
                        returnValue = routeModel.Method.Invoke(routeModel.Plugin, routeModel.InParams.ToArray());
                    }
                    catch (Exception ex)
                    {
                        ((ILogging)pluginDynamic.SysLog)?.Error("同步执行前端调用方法失败：", ex);
                        throw new CustomCefException(ex, (int)ExceptionEnum.MethodInvokeError);
                    }

                    // The callback name is the whole first argument, serial suffix included,
                    // unlike RouteAsync, which sends only the part before '-'.
                    CallBackJsFunction($"{e.Arguments.First().StringValue}", returnValue);
                }
            }
            catch (Exception ex)
            {
                Host.Logger?.Error("Cef回调失败：", ex);
                // returnValue is still null when the failure came before or during Invoke, so a
                // fresh CefResponseMsg is built for the error.
                CallBackJsFunction(funcName, returnValue, ex);
            }
        }

        /// <summary>
        /// 获取公共的方法列表(基类和接口的方法不算内)
        /// </summary>
        /// <param name="plugin">插件类</param>
        /// <returns></returns>
        private List<string> GetSpecificDelegates(ICefUIPlugin plugin)
        {
            var methodList = new List<string>();
            // DeclaredOnly leaves out inherited members, but property accessors such as get_Name
            // are methods and are listed, and an overloaded name appears once per overload.
            var methods = plugin.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
            foreach (var method in methods)
            {
                methodList.Add(method.Name);
            }
            return methodList;
        }
      

        /// <summary>
        ///     转换复杂对象
        /// </summary>
        /// <param name="cefV8Value">大于3的入参</param>
        /// <param name="type">参数类型</param>
        /// <returns></returns>
        private object GetObject(CfrV8Value cefV8Value, Type type)
        {
            // The type needs a public parameterless constructor. Every public property is then
            // written from the JavaScript property of the same name, so each must have a setter.
            var instance = type.Assembly.CreateInstance(type.FullName);

            //获取属性
            foreach (var property in type.GetProperties())
            {
                property.SetValue(instance, GetCfrV8Value(cefV8Value.GetValue(property.Name), property), null);
            }

            return instance;
        }

        /// <summary>
        ///     CfrV8Value转换为指定类型
        /// </summary>
        /// <param name="cfrV8Value">CfrV8Value</param>
        /// <param name="type">转换类型</param>
        /// <returns></returns>
        private object GetCfrV8Value(CfrV8Value cfrV8Value, PropertyInfo type)
        {
            // Switches on the exact full type name, so only these types are read directly;
            // nullable versions like int? fall through.
            var typeFullName = type.PropertyType.FullName;
            switch (typeFullName)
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
                    // JavaScript numbers come in as double and are converted; for Int64 the value
                    // is rounded, so 2.6 becomes 3.
                    return Convert.ChangeType(cfrV8Value.DoubleValue, type.PropertyType);
                case "System.DateTime":
                    // A missing or unparseable string gives DateTime's default value rather than
                    // an error.
                    return DateTime.TryParse(cfrV8Value.StringValue, out var date) ? date : default(DateTime);
            }

            var typeNameSpace = type.PropertyType.Namespace;
            // Any type from System.Collections.Generic, such as List<T>, is filled as a list.
            if (typeNameSpace == "System.Collections.Generic")
            {
                return GetCfrV8Array(cfrV8Value, type);
            }

            // Chooses by base type: plain classes are filled recursively by GetObject, arrays
            // element by element, and enums from the integer value. Other types come back null,
            // for example int?, whose base type is ValueType.
            var baseTypeFullName = type.PropertyType.BaseType.FullName;
            switch (baseTypeFullName)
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
        ///     转换为集合
        /// </summary>
        /// <param name="cfrV8Value"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        private object GetCfrV8Array(CfrV8Value cfrV8Value, PropertyInfo type)
        {
            var listType = type.PropertyType;
            // The item type is the array's element type or the first generic argument, so
            // List<int> gives int.
            var itemType = listType.IsArray ? listType.GetElementType() : listType.GetGenericArguments()[0];
            var collection = new object();
            // Creates the collection with the JavaScript array length as constructor argument: for
            // an array that is its size, for List<T> only its capacity, so lists start empty and
            // are filled with Add below.
            collection = listType.InvokeMember("Set", BindingFlags.CreateInstance, null, collection,
                new object[] {cfrV8Value.ArrayLength});
            for (var j = 0; j < cfrV8Value.ArrayLength; j++)
            {
                var item = cfrV8Value.GetValue(j);
                // Strings and bools are read directly, other primitives such as int go through
                // DoubleValue and Convert.ChangeType, and anything else is built by GetObject.
                // Example: [1,2] into List<int> adds 1 and then 2.
                var value = itemType == typeof(string) ? (object)item.StringValue : itemType == typeof(bool) ? item.BoolValue : itemType.IsPrimitive ? Convert.ChangeType(item.DoubleValue, itemType) : GetObject(item, itemType);
                if (collection is Array) ((Array)collection).SetValue(value, j); else ((IList)collection).Add(value);
            }

            return collection;
        }

        /// <summary>
        ///     异步执行JS回调方法
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="func"></param>
        /// <returns></returns>
        static Task<T> StartSTATask<T>(Func<T> func)
        {
            // The thread is not joined; the task completes with func's result or its exception
            // when the thread ends.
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
        ///     异步执行JS回调方法
        /// </summary>
        /// <param name="func"></param>
        /// <returns></returns>
        static Task StartSTATask(Action<string> func, string param = "")
        {
            var tcs = new TaskCompletionSource<object>();
            Thread thread = new Thread(() =>
            {
                try
                {
                    // param is passed through unchanged; RouteAsync uses it to hand over the
                    // serial number.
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
        ///     快捷方式事件处理器
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void KeyboardHandler_OnKeyEvent(object sender, CfxOnKeyEventEventArgs e)
        {
            try
            {
                // Same keys as the CefSharp window: developer tools only when IsShowDevTool is
                // set, otherwise a page reload.
                if (e.Event.Type == CfxKeyEventType.RawKeyDown && e.Event.WindowsKeyCode == 123)
                {
                    
                    if (!Host.CefCustomSettingInfo.IsShowDevTool)return;
                    this.Chromium.ShowDevTools();
                }
                else if (e.Event.Type == CfxKeyEventType.RawKeyDown && e.Event.WindowsKeyCode == 116)
                {
                    //刷新当前页面
                    this.ExecuteJavascript("window.location.reload();");
                }
            }
            catch (Exception ex)
            {
                // Any exception, including one from a missing setting object, is logged instead of
                // reaching CEF.
                Host.Logger.Error("快捷方式异常：", ex);
            }
        }

        /// <summary>
        ///     加载结束事件处理器
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LoadHandler_OnLoadEnd(object sender, CfxOnLoadEndEventArgs e)
        {
            InitEventHandler();
        }

        /// <summary>
        ///     【Cef全局台】初始化并且注册Cef公共资源
        /// </summary>
        /// <param name="pluginName">插件名称</param>
        public void InitAndRegesitedCefResources(string pluginName = "")
        {
            try
            {
                // 插件类型
                JSObject js = null;
                var jsGlobalKey = "CefObject";
                // Reuses an existing CefObject global instead of adding a second one.
                if (!this.GlobalObject.ContainsKey(jsGlobalKey))
                {
                    js = this.GlobalObject.AddObject(jsGlobalKey);
                }
                else
                {
                    js = this.GlobalObject[jsGlobalKey] as JSObject;
                }

                if (this != null && js != null)
                {
                    // Each call attaches the functions and handlers again, so this must run once
                    // per window, after construction and before the page uses CefObject.
                    js.AddFunction("CSharpInvoke").Execute += Route;
                    js.AddFunction("CSharpInvokeAsync").Execute += RouteAsync;
                    //注册资源
                    Bootstrap.RegisterFolderResources(
                        Path.Combine(Application.StartupPath, "AddIns", pluginName?.ToString(), "Resources"),
                        $"{pluginName?.ToLower()}.page");
                    //注册PDF.js的资源
                    Bootstrap.RegisterFolderResources(Path.Combine(Application.StartupPath, "AddIns"),
                        "shared.resources.example");
                    //文档载入结束
                    this.LoadHandler.OnLoadEnd += LoadHandler_OnLoadEnd;
                    //文档载入失败
                    this.LoadHandler.OnLoadError += LoadHandler_OnLoadError;
                    //快捷方式事件处理器
                    this.KeyboardHandler.OnKeyEvent += KeyboardHandler_OnKeyEvent;
                    //开始下载事件
                    this.DownloadHandler.OnBeforeDownload += DownloadHandler_OnBeforeDownload;
                    //下载更新事件
                    this.DownloadHandler.OnDownloadUpdated += DownloadHandler_OnDownloadUpdated;
                    //弹出窗口事件
                    this.LifeSpanHandler.OnBeforePopup += LifeSpanHandler_OnBeforePopup;
                }


                //注册C#后台的类到Js
                this.GlobalObject.RegisterJSObject(this.Host);
            }
            catch (Exception ex)
            {
                ((ILogging)pluginDynamic.SysLog)?.Error("注册公共Host类到前端失败：" + ex.ToString());
            }
        }


        /// <summary>
        ///     JS回调之后执行回调
        /// </summary>
        /// <param name="actionName"></param>
        public bool CallBackJsFunction(string actionName, object data,Exception exception=null,double runtime=0,bool showDebugLog=true)
        {
            // Builds JSON from the error or the data, fits it into a single-quoted JavaScript
            // string and calls getApiData(actionName, json). It returns what ExecuteJavascript
            // returns, or false after a warning when anything throws.
            try
            {
                // Stays empty when there is no exception and data is null, so the page then
                // receives an empty string.
                string result = string.Empty;
                
                if (exception != null)
                {
                    // Reuses a CefResponseMsg passed as data so its SerialNo survives.
                    var customError = data as CefResponseMsg;
                    if (customError == null)
                    {
                        customError = new CefResponseMsg();
                    }
                    customError.Success = false;
                    var customCefException = exception as CustomCefException;
                    // A plain exception leaves ErrorCode unset and uses its Message; a
                    // CustomCefException supplies the code, and the text then comes from ErrorMsg.
                    if (customCefException == null)
                    {

                        customError.CustomMsg = $"方法{actionName}执行失败：{exception.Message}";
                    }
                    else
                    {
                        customError.ErrorCode = customCefException.Code;
                        customError.CustomMsg = $"方法{actionName}执行失败：" + customError.ErrorMsg;
                    }

                    // Error responses use the default serializer settings, without the date format
                    // applied to normal results.
                    result = JsonConvert.SerializeObject(customError);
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
                    // Only the logged copy is cut to 1000 characters.
                    var logResult = result.Length > 1000 ? result.Substring(0, 1000) : result;                  
                    Console.WriteLine($"方法回调,方法名：{actionName}，运行时间：{runtime}，结果：{logResult}");
                    Console.WriteLine();
                    if (Host != null)
                    {
                        Host.Logger?.Debug($"方法回调,方法名：{actionName}，运行时间：{runtime}，结果：{logResult}");
                    }
                }

                // Drops the JSON escapes \r, \t and \n that follow an even number of backslashes
                // and keeps those backslash pairs, so a line break inside a string value is
                // removed rather than sent. The JSON text a\nb becomes ab, while an escaped
                // backslash followed by n stays as it is.
                result = Regex.Replace(result, @"(?<!\\)((?:\\\\)*)\\[rtn]", "$1");
                // Removes any raw carriage return, tab or newline characters still left in the
                // text.
                result = result.Replace("\r", "").Replace("\t", "").Replace("\n", "");
                // Backslashes are doubled before quotes are escaped, so the escapes added for
                // quotes are not doubled again.
                result = result.Replace("\\", "\\\\").Replace("'", "\\'");
                return ExecuteJavascript($"getApiData('{actionName}','{result}');");
            }
            catch (Exception ex)
            {
                Host.Logger?.Warn($"方法回调,方法名：{actionName},运行时间：{runtime}，结果：{ex.Message}");
                return false;
            }           
        }

        /// <summary>
        ///     获取窗口容器对象
        /// </summary>
        /// <returns></returns>
        public Form GetCefContainerForm()
        {
            return this.CefForm;
        }

        /// <summary>
        ///     重新加载url
        /// </summary>
        /// <param name="url"></param>
        public void LoadCefUrl(string url)
        {
            // Loads the URL, waits 200 ms on the calling thread, then runs a script that navigates
            // again only when the page's address differs from the URL.
            this.LoadUrl(url);
            Thread.Sleep(200);
            // Escaped because the URL is placed inside single-quoted JavaScript strings.
            url = url?.Replace("\\", "\\\\").Replace("'", "\\'");
            this.ExecuteJavascript(
                "if(window.location.href!='" + url + "'){ window.location.href='" + url + "';}else{console.log('loaded success');}",
                "about:blank");
        }

        /// <summary>
        /// 发送消息给前端UI窗体
        /// </summary>
        /// <param name="funcName">方法明</param>
        /// <param name="selfJsFuncation">是否自己写方法</param>
        /// <param name="data">数据</param>
        /// <param name="cefWindow">Cef窗口实例,为null的时候通知主窗体</param>
        public void SendInfoToUIForm(string funcName, bool selfJsFuncation, string data, ICefWindow cefWindow)
        {
            Formium cefUI = null;
            if (cefWindow == null)
            {
                // A null target means the host's main window; the cast throws when the window
                // object is not a Formium.
                cefUI = (Formium) Host?.CefWindow;
            }
            else
            {
                cefUI = (Formium) cefWindow;
            }

            // Only data is escaped; funcName is inserted as it is.
            data = data?.Replace("\\", "\\\\").Replace("'", "\\'");
            if (selfJsFuncation)
            {
                cefUI?.ExecuteJavascript($"{funcName}('{data}');");
            }
            else
            {
                cefUI?.ExecuteJavascript($"jsApi('{funcName}','{data}');");
            }
        }

        /// <summary>
        /// 打开子窗口
        /// </summary>
        /// <param name="subCefWindowInfo">子窗口信息</param>
        public void OpenSubWindow(SubCefWindowInfo subCefWindowInfo)
        {
            // The icon is copied before switching threads; the rest runs on the UI thread through
            // RequireUIThread.
            subCefWindowInfo.WinIcon = this.Icon;
            this.RequireUIThread(() =>
            {
                #region 判断窗体是否存在
                // Only a non-empty WinId can reuse a window. Without one a new window is always
                // created and stored under the empty string, replacing the previous entry.
                if (!string.IsNullOrEmpty(subCefWindowInfo.WinId))
                {
                    SubCefWindow subCefWindow = null;
                    var result = SubWindowList?.TryGetValue(subCefWindowInfo.WinId, out subCefWindow);
                    // Windows that are disposing or disposed are not reused; their entry is
                    // removed below and a new window takes its place.
                    if (result == true && subCefWindow != null && !subCefWindow.Disposing && !subCefWindow.IsDisposed)
                    {
                        // A reused window gets the new bounds and, if Reload is set, the new URL;
                        // ShowMaster and TopMost are applied only to newly created windows.
                        subCefWindow.WindowChangeLocation(subCefWindowInfo.NormalWinBounds);
                        if (subCefWindowInfo.Reload)
                        {
                            subCefWindow.ReLoadUrl(subCefWindowInfo.Url);
                        }
                        //显示窗体
                        if (subCefWindowInfo.IsVisible)
                        {
                            if (subCefWindowInfo.ShowDialog)
                            {
                                // ShowDialog blocks here until the dialog closes.
                                subCefWindow.ShowDialog();
                            }
                            else
                            {

                                subCefWindow.Show();
                                subCefWindow.Activate();
                            }
                        }

                        return;
                    }

                    //无效的实例从集合中移除
                    if (result == true)
                    {
                        SubWindowList.Remove(subCefWindowInfo.WinId);
                    }
                }

                #endregion

                #region 创建新窗体并显示

                // The window is created even when IsVisible is false; it is then stored hidden and
                // can be shown by a later call with the same WinId.
                var newSubCefWindow = new SubCefWindow(subCefWindowInfo,Host);
                //设置为置顶窗口
                if (subCefWindowInfo.IsTopMost)
                {
                    newSubCefWindow.TopMost = true;
                }

                //显示窗体
                if (subCefWindowInfo.IsVisible)
                {
                    if (subCefWindowInfo.ShowDialog)
                    {
                        if (subCefWindowInfo.ShowMaster != IntPtr.Zero)
                        {
                            var showMasterParent = new ParentForm(subCefWindowInfo.ShowMaster);
                            newSubCefWindow.ShowDialog(showMasterParent);
                        }
                        else
                        {
                            newSubCefWindow.ShowDialog();
                        }
                    }
                    else
                    {
                        if (subCefWindowInfo.ShowMaster != IntPtr.Zero)
                        {
                            var showMasterParent = new ParentForm(subCefWindowInfo.ShowMaster);
                            newSubCefWindow.Show(showMasterParent);
                        }
                        else
                        {
                            newSubCefWindow.Show();
                            newSubCefWindow.Activate();
                        }
                    }
                }

                // The entry is written after showing, so a modal dialog is added only once
                // ShowDialog returns after the dialog is closed.
                SubWindowList[subCefWindowInfo.WinId ?? string.Empty] = newSubCefWindow;
                #endregion
                return;
            });
        }


        /// <summary>
        /// 子窗体调用事件
        /// </summary>
        /// <param name="subCefWinId">子窗体标识</param>
        /// <param name="fucName">方法名</param>
        /// <param name="paramOrJs">参数或者代码</param>
        public void InvokeSubWindowEvent(string subCefWinId, string fucName, string paramOrJs)
        {
            // Empty ids and unknown or disposed windows are ignored; otherwise the sub window
            // handles the name and the parameter or script.
            if (!string.IsNullOrEmpty(subCefWinId))
            {
                SubCefWindow subCefWindow = null;
                var result = SubWindowList?.TryGetValue(subCefWinId, out subCefWindow);
                if (result == true && subCefWindow != null && !subCefWindow.Disposing && !subCefWindow.IsDisposed)
                {
                    subCefWindow.NoticeInfoToCurrentForm(fucName, paramOrJs);
                    return;
                }
            }
        }

        /// <inheritdoc />
        /// <summary>
        /// 修复兼容性问题
        /// </summary>
        /// <param name="showInTaskbar">是否在任务栏显示</param>
        public void UpdateShowInTaskbar(bool showInTaskbar)
        {
            // Runs on the UI thread and waits; a failure to change the setting is swallowed.
            Invoke(new Action(() =>
            {
                try
                {
                    this.ShowInTaskbar = showInTaskbar;
                }
                catch (Exception ex)
                {
                }
            }));
        }

        /// <summary>
        /// 初始化上下文
        /// </summary>
        public void InitContext()
        {
            
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows 窗体设计器生成的代码

        /// <summary>
        /// 设计器支持所需的方法 - 不要修改
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // CefWindow
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(298, 261);
            this.Name = "CefWindow";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "CefWindow";
            this.ResumeLayout(false);

        }

        #endregion
    }
}
