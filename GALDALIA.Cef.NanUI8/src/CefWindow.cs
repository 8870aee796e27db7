/*
 * Hosts a borderless NanUI Formium browser whose page reaches .NET through a CefObject bridge.
 * CSharpInvokeAsync hands a request name and parameter text to RouteAsync. RouteAsync binds a
 * plugin and method by reflection in ArgsHandle, runs the call on a new STA thread and posts the
 * reply back through CallBackJsFunction into the page's getApiData. After each page load the
 * host's context objects are injected as window.PluginService, popups go to the shell, and
 * OpenSubWindow creates or reuses child windows by WinId. Host must be set before the page loads,
 * since StartUrl, routing and context injection all read it.
 */
using GALDALIA.Cef.Core;
using GALDALIA.Cef.Core.Interface;
using GALDALIA.Cef.Core.Models;
using GALDALIA.Plugin.Core;
using GALDALIA.Plugin.Entity;
using GALDALIA.Plugin.Entity.CefModel;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NetDimension.NanUI8;
using NetDimension.NanUI8.Browser;
using NetDimension.NanUI8.JavaScript;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace GALDALIA.Cef.NanUI8
{
    /// <summary>
    /// 他浏览器基类
    /// </summary>
    public class CefWindow :  Formium, ICefWindow
    {
        /// <summary>
        /// Same object as Host, held as dynamic so ArgsHandle can index it by plugin name at
        /// runtime; that lookup is bound late and fails only when a request uses it.
        /// </summary>
        protected dynamic pluginDynamic;

        public override HostWindow.HostWindowType WindowType { get; } = HostWindow.HostWindowType.Borderless;

        public IPluginHost Host { get => pluginDynamic; set => pluginDynamic = value; }

        /// <summary>
        /// Child windows keyed by WinId; a null WinId is stored under the empty key, so such
        /// windows replace each other's entry, and an entry whose form is disposed is dropped on
        /// the next open of that id.
        /// </summary>
        public System.Collections.Generic.Dictionary<string, SubCefWindow> SubWindowList = new System.Collections.Generic.Dictionary<string, SubCefWindow>();

        public CefWindow(IPluginHost context) : base()
        {
            StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.AutoShowMask = false;
            Host = context;
            // CefForm is the WinForms form hosting the browser; child windows, ShowSub and
            // GetCefContainerForm all work on it rather than on this Formium.
            CefForm = HostWindowInternal;
        }

        public override string StartUrl  // 主程序的加载地址
        {
            get
            {
                // Reads Host on every call, so Host must be non-null before the browser asks for
                // its start address.
                return Host.CefUrlConfigInfo.BWHelperUrl;
            }
        }
        public bool IsNanUI6 { get; set; }
        public System.Windows.Forms.Form CefForm { get; set; }

        private void MainWindow_BeforePopup(object sender, BeforePopupEventArgs e)
        {
            // Marking the popup handled stops CEF from opening a window of its own; the target is
            // opened outside the browser instead, on the UI thread through InvokeIfRequired.
            e.Handled = true;

            InvokeIfRequired(() =>
            {
                OpenExternalUrl(e.TargetUrl);
            }); 
        }

        private void OpenExternalUrl(string newUrl)
        {
            try
            {
                // Shell-executes the address with the open verb so Windows picks the registered
                // handler; if that throws, iexplore.exe is tried, and a second failure is
                // swallowed, so the user sees no error.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(newUrl) { UseShellExecute = true, Verb = "open" });
            }
            catch (Exception)
            {
                try
                {
                    System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("iexplore.exe", newUrl) { UseShellExecute = true, Verb = "open" });
                }
                catch (Exception)
                {

                }
            }
        }

        /// <summary>
        /// WebBrowser is visible event
        /// </summary>
        /// <remarks>
        /// This override is used to trigger one-time initialization that must only occur after it becomes visible, 
        /// including registering the javascript object and the load end handler.
        /// </remarks>
        protected override void OnReady()
        {
            
            // Registers CefObject first, then subscribes LoadEnd so the context is re-injected
            // after every load, and BeforePopup so new windows go to the shell.
            RegisterWindowlCefObject();
            
            this.LoadEnd += CefWindow_LoadEnd;
            this.BeforePopup += MainWindow_BeforePopup;
        }
        /// <summary>
        /// 浏览器显示时赋值上下文服务
        /// </summary>
        public void InitContext()
        {
            // Snapshots the host's context objects at call time, so a later change on Host reaches
            // the page only at the next load end or call.
            var json = JsonConvert.SerializeObject(new ContextObject()
            {
                TaxDiskInfo= Host.TaxDiskInfo,
                AppInfo= Host.AppInfo,
                UserInfo= Host.UserInfo,
                TenantInfo= Host.TenantInfo,
                CloundInfo = Host.CloundInfo,
                CommonInfo = Host.CommonInfo,
                UIInfo= Host.UIInfo,
                StartupInfo = Host.StartupInfo
            });

            // Doubles backslashes and escapes single quotes so the JSON survives inside a
            // single-quoted JavaScript literal; e.g. {"n":"O'Neil"} is written as {"n":"O\'Neil"},
            // and JSON.parse receives the original text.
            json = json.Replace("\\", "\\\\").Replace("'", "\\'");
            ExecuteJavaScript($"window.PluginService = JSON.parse('{json}');");
        }

        private void CefWindow_LoadEnd(object sender, LoadEndEventArgs e)
        {
            // Runs on every LoadEnd event, including navigations and reloads, so each new document
            // gets window.PluginService again.
            InitContext();
        }

        /// <summary>
        /// Registers the object that will be used as a bridge between the DotNet and Javascript.
        /// </summary>
        public void RegisterWindowlCefObject()
        {
            var jsObj = JavaScriptValue.CreateObject();
            jsObj.SetValue("CSharpInvoke", JavaScriptValue.CreateFunction(args =>
            {
                return null;
            }));

            jsObj.SetValue("CSharpInvokeAsync", JavaScriptValue.CreateFunction(args =>
            {
                // Returns null to JavaScript at once; the real result arrives later through
                // getApiData, matched by the serial number carried in the request name.
                RouteAsync(args);
                return null;
            }));

            RegisterExternalObjectValue("CefObject", jsObj);
        }

        #region CEF路由

        /// <summary>
        /// Parses the request name, binds the target, then runs it on a fresh STA thread whose
        /// continuation posts the response or failure back to the page. Requests with null args or
        /// an empty name are dropped with no reply at all.
        /// </summary>
        private void RouteAsync(JavaScriptValue[] args)
        {
            string actionName = string.Empty;     // 方法名      
            string paramStr = string.Empty;       //                   
            string serialNo = string.Empty;       // 序列号
            string funcName = string.Empty;     //  
            CefResponseMsg funcReturnValue = new CefResponseMsg();   // 初始化返回值
            System.Diagnostics.Stopwatch stopwatch = new System.Diagnostics.Stopwatch();
            double runtime = 0.0;
            try
            {
                if (args == null)
                {
                    return;
                }
            
                // args[0] is the request name and args[1] the parameter text; a missing second
                // argument leaves paramStr empty.
                funcName = args.Count() > 0 ? args[0].GetString() : string.Empty;
                paramStr = args.Count() > 1 ? args[1]?.GetString() : string.Empty;

                if (string.IsNullOrEmpty(funcName))
                {
                    Host.Logger?.Error($"JS调用 方法名：{actionName}  参数：{paramStr}；不合法中断执行。");
                    return;
                }

                // Only the first '-' split matters here: "Invoice_Query-12" gives actionName
                // "Invoice_Query" and serialNo "12", and the serial number is copied onto the
                // default response so even an empty reply can be matched.
                var arrFunName = funcName.Split('-');
                if (arrFunName.Count() > 1)
                {
                    actionName = arrFunName[0];
                    serialNo = arrFunName[1];
                    funcReturnValue.SerialNo = serialNo;
                }
                else
                {
                    actionName = funcName;//收集序列号，用于JS判断
                }

                Host.Logger?.Debug($"JS调用请求：{funcName} 方法名：{actionName}序列号：{serialNo} 参数：{paramStr}");

                // Throws CustomCefException on a parse failure, which the outer catch turns into
                // an immediate failure callback with a runtime of 0.
                var route = ArgsHandle(args); // 获取 对象实例，参数等数据

                // The lambda closes over funcReturnValue, stopwatch and runtime; they are written
                // on the STA thread and read in the continuation, which only starts after that
                // thread has completed the task.
                StartSTATask((serialNum) =>
                {
                    try
                    {
                        stopwatch.Start();
                        // Only a CefResponseMsg result is kept; any other return type, or null,
                        // leaves the default response in place, so the page still gets a reply
                        // carrying the serial number if one was given.
                        var returnValue = route.Method.Invoke(route.Plugin, route.InParams.ToArray()) as CefResponseMsg;
                        if (returnValue != null)
                        {
                            // Overwrites whatever serial number the plugin set, so replies always
                            // echo the caller's number.
                            returnValue.SerialNo = serialNum;

                            funcReturnValue = returnValue;
                        }

                        stopwatch.Stop();
                        // Runtime covers only the invoke; if it throws, this line is skipped and
                        // the callback reports 0.
                        runtime = stopwatch.Elapsed.TotalMilliseconds;
                    }
                    catch (Exception exc)
                    {
                        Host.Logger?.Error($"异步执行前端调用方法失败,接口名称：{actionName}", exc);

                        // Wraps the failure as MethodInvokeError; the continuation unwraps it from
                        // the task's AggregateException through InnerException.
                        throw new CustomCefException(exc, (int)ExceptionEnum.MethodInvokeError);
                    }

                }, serialNo).ContinueWith((t) =>
                {
                    // On success t.Exception is null and funcReturnValue is sent as data; on
                    // failure the CustomCefException makes CallBackJsFunction reply with Success
                    // false.
                    try
                    {
                        // 执行异常时，直接返回
                        CallBackJsFunction(actionName, funcReturnValue, t?.Exception?.InnerException, runtime);
                    }
                    catch (Exception exc)
                    {
                        Host.Logger.Error("回调异常：", exc);
                    }
                });
            }
            catch (Exception exc)
            {
                Host.Logger?.Error("Cef请求异常：", exc);

                // Synchronous failure path: replies on the calling thread with the default runtime
                // of 0.
                CallBackJsFunction(actionName, funcReturnValue, exc);
            }
        }

        /// <summary>
        /// Builds the RouteModel: the plugin comes from indexing the host with the first name part,
        /// the method from a reflection lookup of the second part, and a parameter from args[1]
        /// only when the method takes exactly one.
        /// </summary>
        private RouteModel ArgsHandle(JavaScriptValue[] args)
        {
            RouteModel route = new RouteModel();
            try
            {
                if (args.Count() >= 1)//获取插件及方法名
                {
                    // Splits on both '_' and '-', dropping empty pieces: "Invoice_Query-12" yields
                    // Invoice, Query and 12, so pluginDynamic["Invoice"] and method "Query" are
                    // used and the serial part is ignored. Fewer than two pieces leave Plugin and
                    // Method unset.
                    var funcArr = args[0].GetString().Split(new string[] { "_", "-" }, StringSplitOptions.RemoveEmptyEntries);
                    if (funcArr.Count() >= 2)
                    {
                        try
                        {
                            // A failed lookup is only logged; Plugin stays unset, the GetType call
                            // below then throws into the outer catch, and the page gets
                            // MethodParseError.
                            route.Plugin = pluginDynamic[funcArr[0]];
                        }
                        catch (Exception ex)
                        {
                            Host.Logger.Error("获取Cef路由参数失败：", ex);
                        }
                        // GetMethod(string) matches a public method by exact, case-sensitive name;
                        // no match gives null, which skips parameter binding below.
                        route.Method = route.Plugin.GetType().GetMethod(funcArr[1]);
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
                if (args.Count() >= 2 && route.Method != null && route.Plugin != null)//处理参数值
                {
                    var paramArr = route.Method.GetParameters();
                    // Methods with zero or several parameters get no bound values; only the
                    // single-parameter case is filled from args[1].
                    if (paramArr.Count() == 1)
                    {
                        // 目前检测参数是字符串形式可能不能过滤字符串，此处兼容一个String类型参数的方法处理。后续开发插件建议不定义参数类型为String的方法兼容
                        if (args[1].IsString && paramArr.First().ParameterType.FullName.Equals("System.String"))
                        {
                            // A string parameter receives the raw text, unparsed.
                            route.InParams.Add(args[1]?.GetString());
                        }
                        else if (args[1].IsString && paramArr.First().ParameterType.IsClass) // if参数为json串且路由参数是类:按类型转换
                        {
                            var paramJson = args[1].GetString();
                            // Any other class parameter is bound by parsing the text as a JSON
                            // object and converting it with Json.NET, e.g. {"Code":"A1"} fills a
                            // Code property; text that is not an object throws and is reported as
                            // ParamsParseError.
                            var json = JObject.Parse(paramJson);
                            route.InParams.Add(json.ToObject(paramArr.First().ParameterType));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Host.Logger.Error("解析Cef路由参数失败：", ex);
                throw new CustomCefException(ex, (int)ExceptionEnum.ParamsParseError);
            }

            return route;
        }

        /// <summary>
        /// 获取插件实现的接口功能提供的方法
        /// </summary>
        /// <param name="plugin"></param>
        /// <returns></returns>
        private List<string> GetSpecificDelegates(ICefUIPlugin plugin)
        {
            var type = plugin.GetType();

            List<string> result = new List<string>();

            // Public, Instance and DeclaredOnly list only public instance methods defined on the
            // plugin's own runtime type, not inherited ones; property accessors declared there are
            // included, and each overload adds its name again.
            type.GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly).ToList().ForEach(method =>
            {
                result.Add(method.Name);
            }
           );
            return result;
        }

        /// <summary>
        /// Runs func on a new dedicated STA thread per call and completes the returned task with
        /// its result or its exception.
        /// </summary>
        private static Task<T> StartSTATask<T>(Func<T> func)
        {
            var tcs = new TaskCompletionSource<T>();

            var t = new Thread(() =>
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

            // The apartment state has to be set before Start; the thread is started only after
            // that.
            t.SetApartmentState(ApartmentState.STA);
            t.Start();

            return tcs.Task;
        }

        /// <summary>
        /// Same pattern for an action taking one string, through which RouteAsync passes the serial
        /// number; the task completes with null or with the thrown exception.
        /// </summary>
        private static Task StartSTATask(Action<string> func, string param = "")
        {
            var tcs = new TaskCompletionSource<object>();

            // The second Thread argument, 1024, is the maximum stack size requested for this
            // worker.
            var t = new Thread(() =>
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

            t.SetApartmentState(ApartmentState.STA);
            t.Start();

            return tcs.Task;
        } 
        #endregion

        public void InitAndRegesitedCefResources(string pluginName = "")
        {
        }

        /// <summary>
        /// 执行页面JS函数
        /// </summary>
        /// <param name="actionName">方法名</param>
        /// <param name="data">返回值</param>
        /// <param name="exception">异常</param>
        /// <param name="runtime">运行时间 单位毫秒</param>
        /// <param name="showDebugLog">显示运行时间日志</param>
        /// <returns></returns>
        public bool CallBackJsFunction(string actionName, object data, Exception exception = null, double runtime = 0.0, bool showDebugLog = true)
        {
            // With an exception the reply is always a CefResponseMsg marked unsuccessful, reusing
            // data when it already is one; otherwise data is serialized as is, and with both null
            // the page receives an empty string.
            try
            {
                string jsonstr = string.Empty;
                if (exception != null)
                {
                    var response = data as CefResponseMsg;
                    if (response == null)
                    {
                        response = new CefResponseMsg();
                    }
                    response.Success = false;
                    var ex = exception as CustomCefException;
                    if (ex == null)
                    {
                        response.CustomMsg = $"方法{actionName}执行失败：{exception.Message}";
                    }
                    else
                    {
                        // For a CustomCefException the code goes into ErrorCode and the message is
                        // built from the response's ErrorMsg rather than from the exception text.
                        response.ErrorCode = ex.Code;
                        response.CustomMsg = $"方法{actionName}执行失败：" + response.ErrorMsg;
                    }

                    jsonstr = JsonConvert.SerializeObject(response);
                }
                else if (data != null)
                {
                    var setting = new JsonSerializerSettings();
                    setting.DateFormatHandling = DateFormatHandling.MicrosoftDateFormat;
                    // A set DateFormatString takes effect over the Microsoft date format for
                    // DateTime values, so dates go out as year-month-day hour:minute:second text.
                    setting.DateFormatString = "yyyy-MM-dd HH:mm:ss";
                    jsonstr = JsonConvert.SerializeObject(data, Formatting.None, setting);
                }

                if (showDebugLog)
                {
                    Console.WriteLine();
                    // Logs at most the first 1000 characters of the reply.
                    var showjson = jsonstr.Length > 1000 ? jsonstr.Substring(0, 1000) : jsonstr;
                    Console.WriteLine($"方法回调,方法名：{actionName}，运行时间：{runtime}，结果：{showjson}");
                    Console.WriteLine();

                    if(Host!=null)
                    {
                        Host.Logger?.Debug($"方法回调,方法名：{actionName}，运行时间：{runtime}，结果：{showjson}");
                    }
                }

                // Removes escaped r, t and n sequences inside JSON strings while keeping any even
                // run of backslashes before them: the JSON text a\nb becomes ab, but a\\n, an
                // escaped backslash followed by n, is left intact.
                jsonstr = Regex.Replace(jsonstr, @"(?<!\\)((?:\\\\)*)\\[rtn]", "$1");
                // Then strips raw carriage returns, tabs and newlines so the script is a single
                // line.
                jsonstr = jsonstr.Replace("\r", "").Replace("\t", "").Replace("\n", "");
                // Escapes for the single-quoted JavaScript literal as in InitContext; JavaScript
                // undoes the doubling, so getApiData receives the JSON text unchanged.
                jsonstr = jsonstr.Replace("\\", "\\\\").Replace("'", "\\'");
                // Passes actionName without the serial number; the method returns true once the
                // script is issued and false if any step threw.
                ExecuteJavaScript($"getApiData('{actionName}','{jsonstr}');");
                
                return true;
            }
            catch (Exception exc)
            {
                Host.Logger?.Warn($"方法回调,方法名：{actionName},运行时间：{runtime}，结果：{exc.Message}");
                return false;
            }
        }

        /// <summary>
        /// 获取Cef弹出窗口
        /// </summary>
        public Form GetCefContainerForm()
        {
            return CefForm;
        }

        /// <summary>
        /// 加载网页
        /// </summary>
        /// <param name="url"></param>
        public void LoadCefUrl(string url)
        {
            LoadUrl(url);

            // Blocks the calling thread for 200 ms after LoadUrl, then runs a script that
            // navigates again only if the page's address differs from url, otherwise logging to
            // the browser console.
            System.Threading.Thread.Sleep(200);
            // Escapes url for the single-quoted literals in that script.
            url = url?.Replace("\\", "\\\\").Replace("'", "\\'");
            ExecuteJavaScript("if(window.location.href!='" + url + "'){ window.location.href='" + url + "';}else{console.log('loaded success');}");
        }

        public void SendInfoToUIForm(string funcName, bool selfJsFuncation, string data, ICefWindow cefWindow)
        {
            Formium formium = null;
            if(cefWindow==null)
            {
                // Without an explicit target the host's CefWindow is used; a target that is not a
                // Formium makes the cast throw, while a null host leaves formium null and nothing
                // runs.
                formium = (Formium)this.Host?.CefWindow;
            }
            else
            {
                formium = (Formium)cefWindow;
            }

            data = data?.Replace("\\", "\\\\").Replace("'", "\\'");
            // true calls funcName('data') directly on the page, false routes through
            // jsApi('funcName','data'); only data is escaped, so funcName is inserted as written.
            if (selfJsFuncation)
            {
                formium?.ExecuteJavaScript($"{funcName}('{data}');");
            }
            else
            {
                formium?.ExecuteJavaScript($"jsApi('{funcName}','{data}');");
            }
        }

        public void OpenSubWindow(SubCefWindowInfo subCefWindowInfo)
        {
            // Every child window takes the main form's icon, overwriting any WinIcon already in
            // the info.
            subCefWindowInfo.WinIcon = Host.MainForm.Icon;

            SubCefWindow sub = null;
            if (!string.IsNullOrEmpty(subCefWindowInfo.WinId))
            {
                // Only a live form is reused: a hidden one passes this test, a closed and disposed
                // one does not.
                if (SubWindowList?.TryGetValue(subCefWindowInfo.WinId, out sub) == true && sub.CefForm != null && !sub.CefForm.Disposing && !sub.CefForm.IsDisposed)
                {
                    // A reused window is moved to NormalWinBounds even if it was first opened with
                    // MaxWinBounds.
                    sub.WindowChangeLocation(subCefWindowInfo.NormalWinBounds);
                    if (subCefWindowInfo.Reload)
                    {
                        sub.ReLoadUrl(subCefWindowInfo.Url);
                    }

                    ShowSub(sub, subCefWindowInfo);

                    return;
                }
                else if(SubWindowList?.TryGetValue(subCefWindowInfo.WinId, out sub) == true)
                {
                    // 避免关闭窗体立即打开窗体导致窗体未返回Id信息，造成关闭后再次打开名字不一样的竞争问题
                    SubWindowList.Remove(subCefWindowInfo.WinId);
                }
            }

            // 子窗体Id不存在，则新建
            sub = new SubCefWindow(subCefWindowInfo, Host);
            if (subCefWindowInfo.IsTopMost)
            {
                sub.TopMost = true;
            }
            ShowSub(sub, subCefWindowInfo);

            // The entry is stored only after ShowSub returns; with ShowDialog that is once the
            // modal window has closed.
            SubWindowList[subCefWindowInfo.WinId ?? string.Empty] = sub;
        }

        private void ShowSub(SubCefWindow sub,SubCefWindowInfo subCefWindowInfo)
        {
            // Four cases: modal or not, each with or without an owner; a ParentForm built from the
            // ShowMaster handle is passed as the owner.
            if (subCefWindowInfo.ShowDialog)
            {
                if (subCefWindowInfo.ShowMaster != IntPtr.Zero)
                {
                    // ShowDialog blocks the caller until this dialog closes.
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
                    // Only the ownerless non-modal case is activated explicitly.
                    sub.CefForm.Activate();
                }
            }
        }

        public void InvokeSubWindowEvent(string subCefWinId, string fucName, string paramOrJs)
        {
        }

        public void UpdateShowInTaskbar(bool showInTaskbar)
        {
        }
    }
}
