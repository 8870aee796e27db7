/*
 * Hosts a Chromium page in a WinForms sub-window and routes calls from JavaScript to plugin
 * methods and back. The constructor registers the JS entry points. When the page calls
 * CefObject.CSharpInvokeAsync with a route string and an argument, RouteAsync parses them through
 * ArgsHandle, which uses GetObject, GetCfrV8Value and GetCfrV8Array to turn V8 values into CLR
 * objects. It then runs the method on a new STA thread, and CallBackJsFunction serializes the
 * result into a call to the page's getApiData. Window placement is read from SubCefWindowInfo on
 * the first Load and on WindowChangeLocation.
 */
using GALDALIA.Basic.Util.Helper;
using GALDALIA.Cef.Core;
using GALDALIA.Cef.Core.Models;
using GALDALIA.Plugin.Core;
using GALDALIA.Plugin.Entity;
using GALDALIA.Plugin.Entity.CefModel;
using Chromium;
using Chromium.Event;
using Chromium.Remote;
using Chromium.Remote.Event;
using Chromium.WebBrowser;
using Microsoft.CSharp.RuntimeBinder;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using NetDimension.NanUI;

namespace GALDALIA.Cef.NanUI6
{
    public partial class SubCefWindow : Formium
    {
        /// <summary>
        /// Holds the host as dynamic so that ArgsHandle can look up a plugin by a name string
        /// through the host's indexer; Host reads and writes this same field.
        /// </summary>
        protected dynamic pluginDynamic;
        public IPluginHost Host { get => (IPluginHost)pluginDynamic; set => pluginDynamic = value; }
        private Boolean isLoaded = false;

        private System.ComponentModel.IContainer components = null;

        private SubCefWindowInfo SubCefWindowInfo { get; set; }

        /// <summary>
        /// Only sets the designer defaults; it leaves SubCefWindowInfo and Host null, so Load would
        /// fail on a window built this way.
        /// </summary>
        private SubCefWindow()
        {
            InitializeComponent();
        }

        public SubCefWindow(SubCefWindowInfo subCefWindowInfo, IPluginHost host)
        {
            InitializeComponent();
            Host = host;
            this.SubCefWindowInfo = subCefWindowInfo;
            this.Text = SubCefWindowInfo.Title;
            if (SubCefWindowInfo.WinIcon != null)
            {
                this.Icon = SubCefWindowInfo.WinIcon;
            }
            if (SubCefWindowInfo.BorderLess)
            {
                this.FormBorderStyle = FormBorderStyle.None;
            }
            else
            {
                this.FormBorderStyle = FormBorderStyle.FixedSingle;
            }

            // CefObject is reused if it is already registered, so the lookup guards against adding
            // the same global name twice.
            JSObject jsObject = null;
            //添加静态方法
            string objName = "CefObject";
            if (!GlobalObject.ContainsKey(objName))
            {
                jsObject = GlobalObject.AddObject(objName);
            }
            else
            {
                jsObject = GlobalObject[objName] as JSObject;
            }
            if (this != null && jsObject != null)
            {
                // Every CefObject.CSharpInvokeAsync call from the page lands in RouteAsync.
                jsObject.AddFunction("CSharpInvokeAsync").Execute += RouteAsync;
            }
            #region 在JS调用这个函数来关闭表单
            GlobalObject
                .AddFunction("closeSubWin")
                .Execute += (_, args) =>
                {
                    try
                    {
                        // The master window is shown only after Close, and only when a nonzero
                        // handle was supplied.
                        this.Close();
                        if (SubCefWindowInfo.ShowMaster != IntPtr.Zero)
                        {
                            Win32Helper.Win_ShowWindow(SubCefWindowInfo.ShowMaster);
                        }
                    }
                    catch (Exception)
                    {

                    }
                };
            #endregion
            #region 在JS调用这个函数来隐藏表单
            GlobalObject.AddFunction("hideSubWin").Execute += (_, args) =>
            {
                try
                {
                    this.Hide();
                    // Runs the optional callback after hiding; both null-conditionals let a
                    // missing SubCefWindowInfo or callback pass silently.
                    SubCefWindowInfo?.HideCallback?.Invoke();
                }
                catch (Exception)
                {
                }
            };
            #endregion

            // Exposes the host object itself to JavaScript alongside CefObject.
            this.GlobalObject.RegisterJSObject(Host);

            KeyboardHandler.OnKeyEvent += KeyboardHandler_OnKeyEvent;
        }

        private void SubCefWindow_Load(object sender, EventArgs e)
        {
            // Load can fire again, so this flag keeps the URL load and the 2000 ms retry to the
            // first time only.
            if (isLoaded) { return; }
            isLoaded = true;
            // Manual placement is needed so the Location set next is not overridden by Windows.
            this.StartPosition = FormStartPosition.Manual;
            IniSubCefWindowClientSize();
            this.LoadUrl(SubCefWindowInfo.Url);
            Task.Factory.StartNew(() =>
            {
                try
                {
                    // After 2000 ms the page is checked, and it is pointed at the URL again if it
                    // is still on about:blank; any failure is swallowed.
                    Thread.Sleep(2000);
                    //url未加载完成
                    this.ExecuteJavascript("if(window.location.href=='about:blank'){" +
                                $" window.location.href='{SubCefWindowInfo.Url}';" +
                                 "}else{" +
                                 "console.log('loaded success');" +
                                 "}",
                                 "about:blank", 1);
                }
                catch (Exception)
                {
                }
            });
        }
        private void IniSubCefWindowClientSize()
        {
            Rectangle _formRectBounds = new Rectangle();

            // Bounds are chosen by the Maximized flag; Location takes X and Y, and the width and
            // height set the client area, not the outer frame.
            if (SubCefWindowInfo.Maximized)
            {
                _formRectBounds = SubCefWindowInfo.MaxWinBounds;
            }
            else
            {
                _formRectBounds = SubCefWindowInfo.NormalWinBounds;
            }
            this.Location = new Point(_formRectBounds.X, _formRectBounds.Y);
            this.ClientSize = new Size(_formRectBounds.Width, _formRectBounds.Height);
        }
        public void ReLoadUrl(string url)
        {
            this.LoadUrl(url);
            // Backslashes are doubled before single quotes are escaped, so the inserted
            // backslashes are not doubled again and the URL stays one single-quoted JS literal; a
            // null URL stays null.
            url = url?.Replace("\\", "\\\\").Replace("'", "\\'");
            // The script reassigns location only when the page is not already on the URL, which
            // covers a LoadUrl that did not take effect.
            this.ExecuteJavascript("if(window.location.href!='" + url + "'){" +
                    $" window.location.href='{url}';" +
                     "}else{" +
                     "console.log('loaded success');" +
                     "}",
                     "about:blank", 1);
        }

        public void WindowChangeLocation(Rectangle rect)
        {
            // Bounds are re-read from SubCefWindowInfo, so the new position must be stored there
            // before this call.
            IniSubCefWindowClientSize();
        }

        /// <summary>
        /// 解析Cef路由参数
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        private RouteModel ArgsHandle(CfrV8Value[] args)
        {
            // Splits args[0] on '_' or '-' with empty parts dropped: "Order_Save-42" gives
            // ["Order","Save","42"]; "Order" selects the plugin from the host and "Save" the
            // public method. If the plugin lookup fails, Plugin stays null, GetType throws, and
            // the outer catch turns this into MethodParseError.
            var routeModel = new RouteModel();
            try
            {
                if (args.Count() >= 1)
                {
                    var pluginNameAndMethodName = args[0].StringValue.Split(new[] { "_", "-" }, StringSplitOptions.RemoveEmptyEntries);
                    if (pluginNameAndMethodName.Count() >= 2)
                    {
                        try
                        {
                            routeModel.Plugin = pluginDynamic[pluginNameAndMethodName[0]];
                        }
                        catch (Exception ex)
                        {
                            Host.Logger.Error("获取Cef路由参数失败：", ex);
                        }
                        routeModel.Method = ((object)routeModel.Plugin).GetType().GetMethod(pluginNameAndMethodName[1]);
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
                //参数个数为1个的时候当Object处理
                if (args.Count() >= 2 && routeModel.Method != null && routeModel.Plugin != null)
                {
                    // Arguments are built only when at least two args were passed and both the
                    // plugin and the method were found; otherwise InParams stays empty.
                    var methodParamInfo = routeModel.Method.GetParameters();
                    //UI插件的前端Invoke接口参数排除了有序列号字段后外层不会再包含一层Param，所以参数至多为1
                    if (methodParamInfo.Count() == 1)
                    {
                        #region 无序列号
                        // With one parameter: a JS string goes straight into a string parameter, a
                        // JS object is mapped property by property, and a JSON string destined for
                        // a class is parsed with JObject. Any other pairing adds no argument.
                        if (args[1].IsString && methodParamInfo.First().ParameterType.FullName.Equals("System.String"))
                        {

                            routeModel.InParams.Add(args[1].StringValue);
                        }
                        //解析Object对象/Class对象
                        else if (args[1].IsObject)
                            routeModel.InParams.Add(GetObject(args[1], methodParamInfo.First().ParameterType));
                        //解析非Sting非Object的复杂类，且参数类似于send(data:DataModel)格式
                        else if (args[1].IsString && methodParamInfo.First().ParameterType.IsClass)
                        {
                            var json = JObject.Parse(args[1].StringValue);
                            routeModel.InParams.Add(json.ToObject(methodParamInfo.First().ParameterType));
                        }
                        #endregion
                    }
                    //UI插件的前端Invoke接口参数排除了有序列号字段后外层不会再包含一层Param，所以参数多余1的时候要区分是序列化过的字符串，还是已经按照正常方式传输过来的对象
                    else if (methodParamInfo.Count() > 1)
                    {
                        // With several parameters, the second JS argument is split into
                        // per-parameter values by name.
                        routeModel.InParams = JsonStringDeserialize(args[1], methodParamInfo);
                    }
                }
            }
            catch (Exception ex)
            {
                Host.Logger.Error("解析Cef路由参数失败：", ex);
                // Any conversion failure is rethrown as ParamsParseError so that the caller can
                // report it to the page.
                throw new CustomCefException(ex, (int)ExceptionEnum.ParamsParseError);
            }

            return routeModel;
        }

        /// <summary>
        /// 异步路由
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RouteAsync(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            // Runs the whole round trip. A null argument array or an empty route string returns
            // without any callback to the page. For "Order_Save-42", splitting on '-' alone gives
            // actionName "Order_Save" and serial "42", while ArgsHandle resolves the plugin and
            // method from the same string.
            var actionName = string.Empty;
            var param = string.Empty;
            var serialNum = string.Empty;
            var apiWords = string.Empty;
            CefResponseMsg funcReturnValue = new CefResponseMsg();
            var stopwatch = new Stopwatch();
            Double runtime = 0;
            try
            {
                if (e.Arguments == null) { return; }
                apiWords = e.Arguments.Count() > 0 ? e.Arguments[0]?.StringValue : String.Empty;
                param = e.Arguments.Count() > 1 ? e.Arguments[1]?.StringValue : String.Empty;
                if (string.IsNullOrEmpty(apiWords))
                {
                    Host.Logger?.Error($"JS调用 方法名：{actionName}  参数：{param}；不合法中断执行。");
                    return;
                }
                var apiWordsArray = apiWords.Split(new[] { '-' });
                if (apiWordsArray.Count() > 1)
                {
                    actionName = apiWordsArray[0];
                    serialNum = apiWordsArray[1];
                    // The serial is stamped on the default response, so even a method that returns
                    // nothing usable answers with the right SerialNo.
                    funcReturnValue.SerialNo = serialNum;
                }
                else
                {
                    actionName = apiWords;
                }
                Host.Logger?.Debug($"JS调用请求：{apiWords} 方法名：{actionName}" +
                    $"序列号：{serialNum} 参数：{param}");

                CfrV8Context.GetCurrentContext();
                // V8 values are turned into CLR objects here, on the calling thread, before the
                // worker starts; the worker only touches routeModel.
                var routeModel = ArgsHandle(e.Arguments);
                StartSTATask((string serialNo) =>
                {
                    try
                    {
                        stopwatch.Start();
                        // The result is used only if it is a CefResponseMsg; otherwise the default
                        // response captured above is sent.
                        var tempFuncReturnValue = routeModel.Method.Invoke(routeModel.Plugin, routeModel.InParams.ToArray()) as CefResponseMsg;
                        if (tempFuncReturnValue != null)
                        {
                            tempFuncReturnValue.SerialNo = serialNo;
                            funcReturnValue = tempFuncReturnValue;
                        }
                        // If Invoke throws, this line is skipped, so runtime stays 0 for failed
                        // calls.
                        stopwatch.Stop();
                        runtime = stopwatch.Elapsed.TotalMilliseconds;
                    }
                    catch (Exception ex)
                    {
                        Host.Logger?.Error($"异步执行前端调用方法失败,接口名称：{actionName}", ex);
                        // The wrapped exception faults the task, and the continuation reads it
                        // back from t.Exception.InnerException.
                        throw new CustomCefException(ex, (int)ExceptionEnum.MethodInvokeError);
                    }
                }, serialNum).ContinueWith(t =>
                {
                    try
                    {
                        // Runs only after the STA task has finished, so it sees the
                        // funcReturnValue and runtime that the worker assigned.
                        CallBackJsFunction(actionName, funcReturnValue, t?.Exception?.InnerException, runtime);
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
                // Parse errors from ArgsHandle land here and are reported to the page with runtime
                // 0.
                CallBackJsFunction(actionName, funcReturnValue, ex);
            }
        }

        /// <summary>
        /// 通过反射获取插件特定接口的名字集合
        /// </summary>
        /// <param name="plugin"></param>
        /// <returns></returns>
        private List<string> GetSpecificDelegates(ICefUIPlugin plugin)
        {
            List<string> result = new List<string>();
            // DeclaredOnly limits the list to public instance methods declared on the plugin's
            // concrete type, leaving out inherited ones such as ToString.
            var methods = plugin.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
            foreach (var item in methods)
            {
                result.Add(item.Name);
            }
            return result;
        }

        #region CfrV8Value 私有方法

        /// <summary>
        /// 解析传递过来的参数 参数类型只有两种string 、Object
        /// </summary>
        /// <param name="cfrV8Value"></param>
        /// <returns></returns>
        private object GetObject(CfrV8Value cfrV8Value, Type type)
        {
            var assembly = type.Assembly;
            // CreateInstance needs a public parameterless constructor and returns null if the name
            // does not resolve in the type's own assembly.
            object singleModel = assembly.CreateInstance(type.FullName);
            var properties = type.GetProperties();
            foreach (var item in properties)
            {
                // Every public property is filled from the JS property of the same name, so each
                // must have a setter; nested values are converted by GetCfrV8Value.
                item.SetValue(singleModel, GetCfrV8Value(cfrV8Value.GetValue(item.Name), item), null);
            }
            return singleModel;
        }
        /// <summary>
        /// 解析参数
        /// </summary>
        /// <param name="cfrV8Value"></param>
        /// <returns></returns>
        private object GetCfrV8Value(CfrV8Value cfrV8Value, PropertyInfo type)
        {
            // Picks a conversion by the property's type name. Double, Int64 and Decimal are read
            // as a JS double and converted, so 3.7 becomes 4 for an Int64. A date that fails to
            // parse becomes DateTime's default.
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
                    break;
            }

            // Any type in System.Collections.Generic takes the list path, which reads the first
            // generic argument as the element type.
            if (type.PropertyType.Namespace == "System.Collections.Generic")
                return GetCfrV8Array(cfrV8Value, type);

            // The fallback keys on the base type: plain classes recurse into GetObject, arrays are
            // filled element by element, and enums are built from the integer value. Anything
            // else, such as a nullable or a struct, yields null.
            switch (type.PropertyType.BaseType.FullName)
            {
                case "System.Object":
                    return GetObject(cfrV8Value, type.PropertyType);
                case "System.Array":
                    return GetCfrV8Array(cfrV8Value, type);
                case "System.Enum":
                    return Enum.ToObject(type.PropertyType, cfrV8Value.IntValue);
                default:
                    break;
            }
            return default(object);
        }
        /// <summary>
        /// 解析数组
        /// </summary>
        /// <param name="cfrV8Value"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        private object GetCfrV8Array(CfrV8Value cfrV8Value, PropertyInfo type)
        {
            Type listType = type.PropertyType;
            // The element type comes from the array's element type, or from the first generic
            // argument for a list.
            Type itemType = listType.IsArray ? listType.GetElementType() : listType.GetGenericArguments()[0];
            Object arrayModel = new Object();

            // With CreateInstance the member name is ignored and a constructor taking the JS
            // length is called: for T[] this makes an array of that length, for List<T> an empty
            // list with that capacity. This is why the loop below writes arrays by index but
            // appends to lists.
            arrayModel = listType.InvokeMember("Set",
                BindingFlags.CreateInstance,
                null,
                arrayModel,
                new object[] { cfrV8Value.ArrayLength });
            for (int i = 0; i < cfrV8Value.ArrayLength; i++)
            {
                var item = cfrV8Value.GetValue(i);
                // Each element is converted by type: strings and bools are read directly, other
                // primitives go through the JS double, and everything else is mapped as an object.
                // For example, [1,2] into int[] gives {1,2}.
                var value = itemType == typeof(string) ? (object)item.StringValue : itemType == typeof(bool) ? item.BoolValue : itemType.IsPrimitive ? Convert.ChangeType(item.DoubleValue, itemType) : GetObject(item, itemType);
                if (arrayModel is Array) ((Array)arrayModel).SetValue(value, i); else ((IList)arrayModel).Add(value);
            }
            return arrayModel;
        }

        #endregion

        /// <summary>
        /// 创建STA子线程执行代码
        /// </summary>
        /// <param name="func">被调用的方法</param>
        /// <param name="param">被调用方法的参数，目前方法参数只有string一种</param>
        /// <returns></returns>
        static Task StartSTATask(Action<String> func, String param = "")
        {
            // A dedicated thread set to a single-threaded apartment runs the plugin method. The
            // TaskCompletionSource turns its end into a Task that completes with null or faults
            // with the exception that was thrown. The second Thread argument is the maximum stack
            // size.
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
        /// 前端页面F5刷新
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void KeyboardHandler_OnKeyEvent(object sender, CfxOnKeyEventEventArgs e)
        {
            try
            {
                // Key code 123 only returns early when dev tools are disabled, so it changes
                // nothing here. Key code 116 on raw key-down reloads the page.
                if (e.Event.Type == CfxKeyEventType.RawKeyDown && e.Event.WindowsKeyCode == 123)
                {
                    if (!Host.CefCustomSettingInfo.IsShowDevTool)
                    { return; }
                }
                else if (e.Event.Type == CfxKeyEventType.RawKeyDown && e.Event.WindowsKeyCode == 116)
                {
                    this.ExecuteJavascript($"window.location.reload();");
                }
            }
            catch (Exception ex)
            {
                Host.Logger.Error("快捷方式异常：", ex);
            }
        }

        /// <summary>
        /// 主动调用前端方法(InvokeResultMsg)
        /// </summary>
        /// <param name="actionName"></param>
        /// <param name="data"></param>
        /// <param name="exception"></param>
        /// <param name="runtime"></param>
        /// <param name="showDebugLog"></param>
        /// <returns></returns>
        public bool CallBackJsFunction(string actionName, Object data, Exception exception = null, Double runtime = 0, bool showDebugLog = true)
        {
            // Builds the JSON sent to the page. An exception overrides data: a non-CefResponseMsg
            // payload is replaced by a new failure response, and a CustomCefException adds its
            // Code. Null data with no exception sends an empty string.
            var jsonString = string.Empty;
            #region 序列化
            if (exception != null)
            {
                var model = (data as CefResponseMsg) ?? new CefResponseMsg();
                model.Success = false;
                if (!(exception is CustomCefException ex))
                {
                    model.CustomMsg = $"方法{actionName}执行失败：{exception.Message}";
                }
                else
                {
                    model.ErrorCode = ex.Code;
                    model.CustomMsg = $"方法{actionName}执行失败：" + model.ErrorMsg;
                }

                jsonString = JsonConvert.SerializeObject(model);
            }
            else if (data != null)
            {

                JsonSerializerSettings jsonSerializerSetting = new JsonSerializerSettings();
                jsonSerializerSetting.DateFormatHandling = DateFormatHandling.MicrosoftDateFormat;
                // DateFormatString makes every DateTime serialize as "yyyy-MM-dd HH:mm:ss" in the
                // success path; the error path keeps the default settings.
                jsonSerializerSetting.DateFormatString = "yyyy-MM-dd HH:mm:ss";

                jsonString = JsonConvert.SerializeObject(data, Formatting.None, jsonSerializerSetting);
            }
            #endregion

            if (showDebugLog)
            {
                Console.WriteLine();
                // Logs are cut to the first 1000 characters, except that actions starting with
                // LoginPage also get the full JSON at Warn level.
                string debugStr = jsonString.Length > 1000 ? jsonString.Substring(0, 1000) : jsonString;
                Console.WriteLine($"方法回调,方法名：{actionName}，运行时间：{runtime}，结果：{debugStr}");
                Console.WriteLine();
                if (Host != null) Host.Logger?.Debug($"方法回调,方法名：{actionName}，运行时间：{runtime}，结果：{debugStr}");
                if (actionName.StartsWith("LoginPage"))
                {
                    Host.Logger?.Warn($"方法回调,方法名：{actionName},运行时间：{runtime}，结果：{jsonString}");
                }
            }
            //替换空白符
            jsonString = Regex.Replace(jsonString, @"(?<!\\)((?:\\\\)*)\\[rtn]", "$1");
            // The regex above drops escaped \r, \t and \n sequences whose backslash is not itself
            // escaped, and $1 keeps any even run of backslashes in front. These lines then strip
            // raw control characters and escape backslashes and single quotes, so the JSON fits on
            // one line inside the single-quoted getApiData argument.
            jsonString = jsonString.Replace("\r", "")
                     .Replace("\t", "")
                     .Replace("\n", "")
                     .Replace("\\", "\\\\")
                     .Replace("'", "\\'");
            //主动调用前端方法
            return this.ExecuteJavascript($"getApiData('{actionName}','{jsonString}');");
        }
        /// <summary>
        /// With a method name, the message is escaped and passed to the page's jsApi. Without one,
        /// the message itself runs as script. Errors are swallowed.
        /// </summary>
        public void NoticeInfoToCurrentForm(String methodName, String msg)
        {
            try
            {
                if (!String.IsNullOrEmpty(methodName))
                {
                    this.ExecuteJavascript($"jsApi('{methodName}','{msg?.Replace("\\", "\\\\").Replace("'", "\\'")}');");
                }
                else
                {
                    this.ExecuteJavascript($"{msg} ");
                }
            }
            catch (Exception)
            {
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The Load handler is wired here; this is what makes SubCefWindow_Load perform the first
        /// navigation.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleDimensions = new SizeF(6F, 12F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(585, 478);
            this.FormBorderStyle = FormBorderStyle.None;
            this.Name = "SubCefWindow";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.Manual;
            this.Text = "SubCefWindow";
            this.Load += new EventHandler(this.SubCefWindow_Load);
            this.ResumeLayout(false);
        }
    }
}
