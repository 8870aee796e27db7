// Stand-in for CefSharp's start-up API (Cef, CefSharpSettings, CefSettings, CefCustomScheme,
// FolderSchemeHandlerFactory): records the settings it is given; starts no browser process.
using System.Collections.Generic;

namespace CefSharp
{
    public enum LogSeverity
    {
        Disable = 99
    }

    public static class Cef
    {
        /// <summary>The settings of the last Initialize.</summary>
        public static WinForms.CefSettings Settings { get; private set; }

        /// <summary>
        /// CefSharp starts the browser process here and can return false; this stub only stores the
        /// settings in Settings and always returns true.
        /// </summary>
        public static bool Initialize(WinForms.CefSettings cefSettings)
        {
            Settings = cefSettings;
            return true;
        }

        public static void Shutdown()
        {
        }
    }

    public static class CefSharpSettings
    {
        public static bool LegacyJavascriptBindingEnabled { get; set; }
    }

    public class CefCustomScheme
    {
        public string SchemeName { get; set; }
        public string DomainName { get; set; }
        public SchemeHandler.FolderSchemeHandlerFactory SchemeHandlerFactory { get; set; }
    }
}

namespace CefSharp.SchemeHandler
{
    public class FolderSchemeHandlerFactory
    {
        public FolderSchemeHandlerFactory(string rootFolder)
        {
            RootFolder = rootFolder;
        }

        public string RootFolder { get; }
    }
}

namespace CefSharp.WinForms
{
    public class CefSettings
    {
        public string CachePath { get; set; }
        public string Locale { get; set; }
        public string AcceptLanguageList { get; set; }
        public LogSeverity LogSeverity { get; set; }
        public int RemoteDebuggingPort { get; set; }
        public List<CefCustomScheme> CefCustomSchemes { get; } = new List<CefCustomScheme>();

        public void RegisterScheme(CefCustomScheme scheme)
        {
            CefCustomSchemes.Add(scheme);
        }
    }
}
