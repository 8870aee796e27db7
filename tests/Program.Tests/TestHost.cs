/*
 * Implements IPluginHost for tests on a dictionary of plug-ins keyed by name, answered alike by
 * GetPluginByName, the string indexer and dynamic member access, so plug-ins that look each other
 * up any of these ways see the same entries. The constructor seeds a logger that writes into the
 * public Log list and an environment checker with a start URL, and fills the setting objects other
 * code reads. Tests change behaviour by replacing entries in Plugins.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Windows.Forms;
using GALDALIA.Cef.Core.Interface;
using GALDALIA.Plugin.Core;
using GALDALIA.Plugin.Core.Interface;
using GALDALIA.Plugin.Entity;
using GALDALIA.Plugin.Entity.CommonEnums;
using GALDALIA.Plugin.Entity.ConfigModel;
using GALDALIA.Plugin.Entity.InvoiceSoft;

namespace Program.Tests
{
    /// <summary>
    /// A host for driving one engine alone: plug-ins by name from a dictionary, as the client's host resolves them.
    /// </summary>
    public class TestHost : DynamicObject, IPluginHost
    {
        public readonly Dictionary<string, object> Plugins = new Dictionary<string, object>();
        public readonly List<string> Log = new List<string>();

        /// <summary>
        /// FixedUrl hands this URL back whenever a caller asks for the load URL with a null or
        /// empty value.
        /// </summary>
        public TestHost(string startUrl = "http://appclient.pages.example/index.html")
        {
            Plugins["SysLog"] = new ListLogger(Log);
            Plugins["ENVCheckerUtil"] = new FixedUrl(startUrl);
            AppInfo = new AppInfo { AppName = "Program" };
            CefUrlConfigInfo = new CefUrlInfo();
            CefCustomSettingInfo = new CefCustomSetting();
            UnableResetSetting = new UnableResetSetting();
            StartupInfo = new StartupInfo();
        }

        /// <summary>
        /// Always returns true, so reading an unknown name through dynamic gives null instead of a
        /// binder exception.
        /// </summary>
        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            Plugins.TryGetValue(binder.Name, out result);
            return true;
        }

        public object this[string key]
        {
            get { return GetPluginByName(key); }
        }

        /// <summary>
        /// An unknown name gives null.
        /// </summary>
        public object GetPluginByName(string pluginName)
        {
            object plugin;
            Plugins.TryGetValue(pluginName, out plugin);
            return plugin;
        }

        /// <summary>
        /// The SysLog entry is looked up and cast on every read, so replacing it in Plugins changes
        /// the logger at once, and an entry that is not ILogging makes the cast throw.
        /// </summary>
        public ILogging Logger { get { return (ILogging)GetPluginByName("SysLog"); } }
        public Form MainForm { get; set; }
        public ICefWindow CefWindow { get; set; }
        public string CefMainFormName { get; set; }
        public AppInfo AppInfo { get; set; }
        public InvoiceSoftInfo InvoiceSoftInfo { get; set; }
        public TaxDiskInfo TaxDiskInfo { get; set; }
        public ThemeInfo CurrentThemeInfo { get; set; }
        public CefUrlInfo CefUrlConfigInfo { get; set; }
        public ProductCefUrlInfo ProductCefUrlInfo { get; set; }
        public CefCustomSetting CefCustomSettingInfo { get; set; }
        public GALDALIA.Plugin.Entity.Init.InitResourcesInfo InitResourcesInfo { get; set; }
        public UserInfo UserInfo { get; set; }
        public TenantInfo TenantInfo { get; set; }
        public CloundInfo CloundInfo { get; set; }
        public UIInfo UIInfo { get; set; }
        public GALDALIA.Plugin.Entity.Common.CommonInfo CommonInfo { get; set; }
        public StartupInfo StartupInfo { get; set; }
        public StartupSource SoftwareStartupSource { get; set; }
        public UnableResetSetting UnableResetSetting { get; set; }

        private class ListLogger : ILogging
        {
            private readonly List<string> log;

            public ListLogger(List<string> log)
            {
                this.log = log;
            }

            /// <summary>
            /// Each entry is "LEVEL msg"; locking on the list itself is the same lock the tests
            /// take to read or clear it while plug-ins log from other threads.
            /// </summary>
            private void Add(string level, string msg)
            {
                lock (log)
                {
                    log.Add(level + " " + msg);
                }
            }

            public void Trace(string msg) { Add("TRACE", msg); }
            public void Debug(string msg) { Add("DEBUG", msg); }
            public void Info(string msg) { Add("INFO", msg); }
            public void Warn(string msg) { Add("WARN", msg); }
            public void Error(string msg) { Add("ERROR", msg); }
            /// <summary>
            /// The exception text is appended directly to the message with no separator.
            /// </summary>
            public void Error(string msg, Exception ex) { Add("ERROR", msg + ex); }
        }

        private class FixedUrl : IEnvironmentChecker
        {
            private readonly string url;

            public FixedUrl(string url)
            {
                this.url = url;
            }

            /// <summary>
            /// For example, GetLoadUrl("") returns the start URL given to the host, while any
            /// non-empty URL comes back unchanged.
            /// </summary>
            public string GetLoadUrl(string url)
            {
                return string.IsNullOrEmpty(url) ? this.url : url;
            }

            public KpSoftDiskInfo GetdiskInfo() { return null; }
            public void KillSoft() { }
            public GALDALIA.Plugin.Entity.ENVCheck.KpSoftwareInfo GetKpSoftwareInfo() { return null; }
            public void DownloadClientRoteDll() { }
            public void UpdateClientRoteDll() { }
        }
    }
}
