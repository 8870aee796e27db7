/*
 * Hosts a plugin's browser window inside a WinForms form and relays messages between web pages and
 * plugin windows. The host is kept in a dynamic field, so members such as UserConfigsManager,
 * SysConfigsManager and ENVCheckerUtil are resolved at run time. The CefWindow property builds a
 * browser window for the framework named in the host settings and caches it. LoadCefUrl and
 * InitAndRegesitedCefResources use that cached field directly, so CefWindow must be read first.
 * Two cache-clearing methods check stored records against UI or app versions, delete files under
 * the CefCache folder, and then write a new record. Messages from JavaScript are parsed into
 * JsInvokeModel and forwarded through the private SendInfoToUIForm to the master window and to
 * child plugin windows.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Windows.Forms;
using GALDALIA.Cef.Core.Interface;
using GALDALIA.Plugin.Core;
using GALDALIA.Plugin.Core.Interface;
using GALDALIA.Plugin.Entity;
using GALDALIA.Plugin.Entity.CefModel;
using Newtonsoft.Json;

namespace GALDALIA.NanUI.Core
{
    /// <summary>
    /// Cef主界面
    /// </summary>
    public class CefNanUICore : Form
    {
        /// <summary>
        /// Holds the host as dynamic; the Host property reads and writes this same field, so the
        /// two are always one value.
        /// </summary>
        protected dynamic pluginDynamic;

        /// <summary>
        /// 插件名称
        /// </summary>
        private string pluginName;

        public CefNanUICore()
        {
        }

        public CefNanUICore(IPluginHost context)
        {
            this.Host = context;
        }

        public IPluginHost Host
        {
            get { return pluginDynamic; }
            set { pluginDynamic = value; }
        }

        /// <summary>
        /// 插件名称
        /// </summary>
        public string PluginName
        {
            get
            {
                // Resolved lazily from the runtime type's attributes, so a derived class's
                // attribute counts; a non-empty value that was set explicitly wins, and any
                // reflection error leaves the name null.
                if (string.IsNullOrEmpty(pluginName))
                {
                    try
                    {
                        var attributes = this.GetType().GetCustomAttributes(true);
                        if (attributes != null)
                        {
                            // Matches the exact attribute type only, so subclasses of PluginExport
                            // are not picked up.
                            var exportAttribute = attributes.Where(f => f.GetType() == typeof(PluginExport)).FirstOrDefault();
                            if (exportAttribute != null)
                            {
                                var pluginExport = exportAttribute as PluginExport;
                                if (pluginExport != null)
                                {
                                    pluginName = pluginExport.Name;
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                }

                return pluginName;
            }
            set { pluginName = value; }
        }

        /// <summary>
        /// Chooses the target in NoticeJs: true sends through the host's window, false through this
        /// form's own cached window.
        /// </summary>
        public bool IsMainForm { get; set; } = false;

        /// <summary>
        /// cef窗体
        /// </summary>
        private ICefWindow cefWindow;

        /// <summary>
        /// cef窗体
        /// </summary>
        public ICefWindow CefWindow
        {
            get
            {
                // Created once per form; later reads return the same window even if the framework
                // setting changes.
                if (cefWindow != null)
                {
                    return cefWindow;
                }

                // Maps the setting to an implementation: "fx7" selects Cef.NanUI7, "fx8"
                // Cef.NanUI8, "CefSharp79" Cef.CefSharp7, and any other value, including null,
                // falls back to Cef.NanUI6.
                string cefType = Host.UnableResetSetting.CurrentCefFramework;
                if (cefType == "fx7")
                {
                    cefWindow = new Cef.NanUI7.CefWindow(Host);
                }
                else if (cefType == "fx8")
                {
                    cefWindow = new Cef.NanUI8.CefWindow(Host);
                }
                else if (cefType == "CefSharp79")
                {
                    cefWindow = new Cef.CefSharp7.CefWindow(Host);
                }
                else
                {
                    cefWindow = new Cef.NanUI6.CefWindow(Host);
                }

                return cefWindow;
            }
        }

        /// <summary>
        /// 获取CefSharpBrowerWindow窗体
        /// </summary>
        /// <returns>返回通用窗体</returns>
        public System.Windows.Forms.Form GetCefWindow()
        {
            return CefWindow.GetCefContainerForm();
        }

        /// <summary>
        /// Clears the browser disk cache when the UI was republished after the last recorded clear,
        /// or when the mapped UI version differs from the recorded one. It then records the clear
        /// time and version, so later calls do nothing until either value changes.
        /// </summary>
        public void ClearCacheFile()
        {
            var userConfigsManager = (IUserConfigsManagerPlugin)pluginDynamic.UserConfigsManager;
            try
            {
                // Uses the pluginName field, which is filled only once PluginName has been read or
                // set.
                var clearCacheConfig = userConfigsManager.ReadPluginConfig<ClearCacheInfo>(pluginName, "ClearCache.json", "Common");

                bool needClear = false;
                //判断是否发布了新的UI

                var uiReleaseDate = Host.UIInfo?.UIReleaseDate;
                var clearDate = clearCacheConfig?.ClearDate;

                if (!string.IsNullOrEmpty(uiReleaseDate))
                {
                    // A missing clear date always triggers a clear; otherwise both strings are
                    // parsed as DateTime, and an unparsable one throws into the catch below, which
                    // logs and skips the clear.
                    if (string.IsNullOrEmpty(clearDate) || (DateTime.Parse(uiReleaseDate) > DateTime.Parse(clearDate)))
                    {
                        needClear = true;
                    }
                }

                if (!needClear)
                {
                    var mappingUIVersion = Host.UIInfo?.MappingUIVersion;
                    //未改变任何UI版本
                    if (string.IsNullOrEmpty(mappingUIVersion))
                    {
                        return;
                    }
                    else
                    {
                        var uiVersion = clearCacheConfig?.UIVersion;
                        // Example: a mapping version "2.1" against a recorded "2.0", or against no
                        // record, gives a clear; an identical string (ordinal, case-sensitive
                        // comparison) skips it.
                        if (string.IsNullOrEmpty(uiVersion) || !mappingUIVersion.Equals(uiVersion))
                        {
                            needClear = true;
                        }
                    }
                }

                if (!needClear)
                {
                    return;
                }

                string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CefCache");
                var indexFile = Path.Combine(path, "index");
                // The index file goes first, then only top-level files whose names start with "f_"
                // are deleted; subfolders and other files stay.
                if (File.Exists(indexFile))
                {
                    File.Delete(indexFile);
                }

                DirectoryInfo dir = new DirectoryInfo(path);
                if (dir.Exists)
                {
                    dir.GetFiles().ToList().ForEach(f =>
                    {
                        if (f.Name.StartsWith("f_"))
                        {
                            f.Delete();
                        }
                    });
                }

                var config = new ClearCacheInfo();
                // This string is what the UI release date is compared against on the next call.
                config.ClearDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                // UIInfo cannot be null here, because setting needClear needed a value read from
                // it. With no mapping version, UIVersion stays empty, so a later mapping version
                // triggers another clear.
                if (!string.IsNullOrEmpty(Host.UIInfo.MappingUIVersion))
                {
                    config.UIVersion = Host.UIInfo.MappingUIVersion;
                }

                // Written last, so if any deletion throws, the old record stays and the clear is
                // tried again on the next call.
                userConfigsManager.CreatePluginConfig<ClearCacheInfo>(pluginName, "ClearCache.json", config, "Common");
            }
            catch (Exception ex)
            {
                Host.Logger.Error("删除缓存文件失败：" + ex.ToString());
            }
        }

        /// <summary>
        /// Clears the cache at most once per UIVersionSign, and only when the running app version
        /// is at or above the minimum in the system config. Unlike ClearCacheFile, it also tries to
        /// remove the whole CefCache folder.
        /// </summary>
        public void ClearLocalCacheFile(string pluginName = "")
        {
            var userConfigsManager = (IUserConfigsManagerPlugin)pluginDynamic.UserConfigsManager;
            try
            {
                // An empty argument falls back to the pluginName field.
                if (string.IsNullOrEmpty(pluginName))
                {
                    pluginName = this.pluginName;
                }

                var clearCacheConfig = ((IConfigsManagerPlugin)pluginDynamic.SysConfigsManager).ReadPluginConfig<LocalClearCacheConfigInfo>(pluginName, "LocalClearCacheConfigInfo.json");

                // Without a system config there is no minimum version to enforce, so nothing is
                // cleared.
                if (clearCacheConfig == null)
                {
                    return;
                }

                bool needClear = false;
                if (clearCacheConfig.MiniLocalVersion == Host.AppInfo.CurrentVersion)
                {
                    needClear = true;
                }
                else
                {
                    // Compares dotted versions part by part from the left, and the first differing
                    // part decides. Example: minimum 1.2.5, current 1.3.0: 1 equals 1, then 3 > 2
                    // sets needClear. With current 1.2.4, 4 < 5 stops with no clear. A non-numeric
                    // part throws into the outer catch.
                    var mini = clearCacheConfig.MiniLocalVersion.Split('.');
                    var current = Host.AppInfo.CurrentVersion.Split('.');

                    for (int i = 0; i < mini.Count(); i++)
                    {
                        var v = int.Parse(mini[i]);
                        if (int.Parse(current[i]) > v)
                        {
                            needClear = true;
                            break;
                        }
                        else if (int.Parse(current[i]) < v)
                        {
                            break;
                        }
                    }
                }

                if (!needClear)
                {
                    return;
                }

                // A missing record gives null, so the clear runs unless the config's sign is also
                // null.
                var clearedUIVersionSign = userConfigsManager.ReadPluginConfig<LocalClearCacheInfo>(pluginName, "LocalClearCache.json", "Common")?.UIVersionSign;

                if (clearedUIVersionSign == clearCacheConfig.UIVersionSign)
                {
                    return;
                }

                string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CefCache");
                var indexFile = Path.Combine(path, "index");
                if (File.Exists(indexFile))
                {
                    File.Delete(indexFile);
                }

                DirectoryInfo dir = new DirectoryInfo(path);
                if (dir.Exists)
                {
                    dir.GetFiles().ToList().ForEach(f =>
                    {
                        if (f.Name.StartsWith("f_"))
                        {
                            f.Delete();
                        }
                    });
                }

                try
                {
                    // Removes the remaining folder recursively; failures such as locked files are
                    // swallowed so the record below is still written.
                    dir.Delete(true);
                }
                catch (Exception)
                {
                }

                var config = new LocalClearCacheInfo();
                config.LastVersion = Host.AppInfo.CurrentVersion;
                // Storing the sign makes the check above skip later calls until the system config
                // carries a new sign.
                config.UIVersionSign = clearCacheConfig.UIVersionSign;

                userConfigsManager.CreatePluginConfig<LocalClearCacheInfo>(pluginName, "LocalClearCache.json", config, "Common");
            }
            catch (Exception ex)
            {
                Host.Logger.Error("删除缓存文件失败：" + ex.ToString());
            }
        }

        #region Cef调用C#方法接口

        /// <summary>
        /// 更新网路异常页面
        /// </summary>
        /// <returns></returns>
        public CefResponseMsg RefreshNetworkExceptionPage()
        {
            CefResponseMsg result = new CefResponseMsg();
            // Reloads the start URL from the environment checker; if the checker is null, a null
            // URL is passed on. The result always reports success.
            var loadUrl = ((IEnvironmentChecker)pluginDynamic.ENVCheckerUtil)?.GetLoadUrl("");
            this.CefWindow?.LoadCefUrl(loadUrl);

            result.Success = true;
            return result;
        }

        /// <summary>
        /// 向UI界面发送消息
        /// </summary>
        public CefResponseMsg SendInfoToUI(string data)
        {
            var result = new CefResponseMsg();
            try
            {
                // Without StartupInfo nothing is sent and the result is returned untouched.
                if (Host.StartupInfo != null)
                {
                    JsInvokeModel jsInvokeModel = JsonConvert.DeserializeObject<JsInvokeModel>(data);
                    if (jsInvokeModel == null || string.IsNullOrEmpty(jsInvokeModel.FunctionName))
                    {
                        result.Success = false;
                        result.CustomMsg = "请求参数不合法。";

                        Host.Logger.Error("通知信息数据不合法:" + data);
                        return result;
                    }

                    // Forwards to the host's window only when a master is configured and this form
                    // is not the main Cef form.
                    if (!string.IsNullOrEmpty(Host.StartupInfo.Master) && this.PluginName != Host.CefMainFormName)
                    {
                        //如果有自己的子界面
                        this.SendInfoToUIForm(jsInvokeModel.FunctionName, jsInvokeModel.SelfJsFuncation, jsInvokeModel.JsParams, Host.CefWindow);
                        result.Success = true;
                    }

                    // Each child found by ControlName gets the message, and children not found are
                    // skipped. Success becomes true once any send is attempted, even if that send
                    // only logs a missing window.
                    if (Host.StartupInfo.Children != null)
                    {
                        foreach (var item in Host.StartupInfo.Children)
                        {
                            // A non-null plugin that is not an ICefForm throws
                            // InvalidCastException into the catch below.
                            var childrenPlugin = (ICefForm)Host.GetPluginByName(item.ControlName);
                            if (childrenPlugin != null)
                            {
                                this.SendInfoToUIForm(jsInvokeModel.FunctionName, jsInvokeModel.SelfJsFuncation, jsInvokeModel.JsParams, childrenPlugin.GetCefWindow());
                                result.Success = true;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Host.Logger?.Error("通知消息异常", ex);
                result.Success = false;
                result.CustomMsg = "通知消息异常，请重试。";
            }

            return result;
        }

        /// <summary>
        /// 主窗体向子窗体输出消息
        /// </summary>
        /// <param name="selfJsFuncation"></param>
        /// <param name="data"></param>
        public void SendInfoToAllUIForm(bool selfJsFuncation, object data)
        {
            // Serializes the payload once and sends it to the page function ReceiveClientMessages
            // on the master window and on each child. The child whose PluginName equals this
            // form's is skipped, so a form does not message itself. There is no catch here, so
            // failures reach the caller.
            if (Host.StartupInfo != null)
            {
                var func = "ReceiveClientMessages";
                var receiveData = JsonConvert.SerializeObject(data);

                if (!string.IsNullOrEmpty(Host.StartupInfo.Master) && this.PluginName != Host.CefMainFormName)
                {//如果有自己的子界面
                    this.SendInfoToUIForm(func, selfJsFuncation, receiveData, Host.CefWindow);
                }

                if (Host.StartupInfo.Children != null)
                {
                    foreach (var item in Host.StartupInfo.Children)
                    {
                        var childrenPlugin = (CefNanUICore)Host.GetPluginByName(item.ControlName);
                        if (childrenPlugin != null)
                        {
                            if (this.PluginName != childrenPlugin.PluginName)
                            {
                                this.SendInfoToUIForm(func, selfJsFuncation, receiveData, childrenPlugin.CefWindow);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Logs and returns on a null window. Otherwise it strips line breaks and tabs from the
        /// data, turns null data into an empty string, and hands the window both the call and a
        /// reference to itself.
        /// </summary>
        private void SendInfoToUIForm(string funcName, bool selfJsFuncation, string data, ICefWindow cefWindow)
        {
            try
            {
                if (cefWindow == null)
                {
                    throw new Exception("对象窗体不存在无法发送消息。");
                }
            }
            catch (Exception ex)
            {
                Host.Logger.Error("发送UI消息异常", ex);
                return;
            }

            if (!string.IsNullOrEmpty(data))
            {
                // Example: "{\n\t\"a\":1\r\n}" becomes "{\"a\":1}".
                data = data.Replace("\r", "").Replace("\t", "").Replace("\n", "");
            }
            else
            {
                data = string.Empty;
            }

            if (cefWindow == null)
            {
                cefWindow = Host?.CefWindow;
            }

            cefWindow?.SendInfoToUIForm(funcName, selfJsFuncation, data, cefWindow);
        }
        #endregion

        #region Cef页面触发事件

        /// <summary>
        /// Js NoticeJs方法丰富Cef界面逻辑
        /// </summary>
        /// <param name="data">json信息</param>
        public void NoticeJs(string data)
        {
            try
            {
                Host.Logger?.Info("NoticeJs事件");
                // An empty payload is ignored without logging an error.
                if (string.IsNullOrEmpty(data))
                {
                    return;
                }

                JsInvokeModel jsInvokeModel = JsonConvert.DeserializeObject<JsInvokeModel>(data);
                if (jsInvokeModel == null || string.IsNullOrEmpty(jsInvokeModel.FunctionName))
                {
                    Host.Logger.Error("Noticejs通知信息数据不合法:" + data);
                    return;
                }

                // A non-main form uses its cached cefWindow field, which stays null until
                // CefWindow has been read; in that case the send only logs an error.
                if (IsMainForm)
                {
                    SendInfoToUIForm(jsInvokeModel.FunctionName, jsInvokeModel.SelfJsFuncation, jsInvokeModel.JsParams, Host.CefWindow);
                }
                else
                {
                    SendInfoToUIForm(jsInvokeModel.FunctionName, jsInvokeModel.SelfJsFuncation, jsInvokeModel.JsParams, cefWindow);
                }
            }
            catch (Exception ex)
            {
                Host.Logger.Error("Noticejs透传失败", ex);
            }
        }
        #endregion

        #region Cef页面触发事件

        /// <summary>
        /// 同步UI用户信息
        /// </summary>
        public void SyncUILoginInfo(object sender, ActionArgs args = null)
        {
            // Sends the JSON from args to the page function loginSuccess on the host's window;
            // null args send an empty string.
            SendInfoToUIForm("loginSuccess", false, args?.JsonString, Host.CefWindow);
        }
        #endregion

        public void LoadCefUrl(string url = "")
        {
            // An empty url is replaced by the environment checker's load URL.
            if (string.IsNullOrEmpty(url))
            {
                url = ((IEnvironmentChecker)pluginDynamic.ENVCheckerUtil)?.GetLoadUrl("");
            }

            // Uses the cached field, so CefWindow must have been read before this call.
            this.cefWindow.LoadCefUrl(url);
        }

        public void InitAndRegesitedCefResources(string pluginName = "")
        {
            // Registration runs before the default URL is loaded. The argument only reaches
            // registration and does not affect the URL lookup.
            this.cefWindow.InitAndRegesitedCefResources(pluginName);
            this.LoadCefUrl();
        }
    }
}
