// Stand-in for the CefSharp handler interfaces (ILifeSpanHandler, IDownloadHandler, IKeyboardHandler)
// and the types in their signatures; ChromiumWebBrowser's test hooks raise them.
namespace CefSharp
{
    /// <summary>
    /// This is empty here, whereas CefSharp's IWebBrowser, IBrowser and IFrame each declare many
    /// members.
    /// </summary>
    public interface IWebBrowser
    {
    }

    public interface IBrowser
    {
    }

    public interface IFrame
    {
    }

    public interface IPopupFeatures
    {
    }

    public interface IWindowInfo
    {
    }

    public interface IBrowserSettings
    {
    }

    public enum WindowOpenDisposition
    {
        NewForegroundTab
    }

    public enum KeyType
    {
        RawKeyDown
    }

    public enum CefEventFlags
    {
        None
    }

    public class DownloadItem
    {
        public string SuggestedFileName { get; set; }
    }

    public interface IBeforeDownloadCallback
    {
        void Continue(string downloadPath, bool showDialog);
    }

    public interface IDownloadItemCallback
    {
    }

    public interface ILifeSpanHandler
    {
        bool OnBeforePopup(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, string targetUrl, string targetFrameName, WindowOpenDisposition targetDisposition, bool userGesture, IPopupFeatures popupFeatures, IWindowInfo windowInfo, IBrowserSettings browserSettings, ref bool noJavascriptAccess, out IWebBrowser newBrowser);
        void OnAfterCreated(IWebBrowser chromiumWebBrowser, IBrowser browser);
        bool DoClose(IWebBrowser chromiumWebBrowser, IBrowser browser);
        void OnBeforeClose(IWebBrowser chromiumWebBrowser, IBrowser browser);
    }

    public interface IDownloadHandler
    {
        void OnBeforeDownload(IWebBrowser chromiumWebBrowser, IBrowser browser, DownloadItem downloadItem, IBeforeDownloadCallback callback);
        void OnDownloadUpdated(IWebBrowser chromiumWebBrowser, IBrowser browser, DownloadItem downloadItem, IDownloadItemCallback callback);
    }

    public interface IKeyboardHandler
    {
        bool OnPreKeyEvent(IWebBrowser chromiumWebBrowser, IBrowser browser, KeyType type, int windowsKeyCode, int nativeKeyCode, CefEventFlags modifiers, bool isSystemKey, ref bool isKeyboardShortcut);
        bool OnKeyEvent(IWebBrowser chromiumWebBrowser, IBrowser browser, KeyType type, int windowsKeyCode, int nativeKeyCode, CefEventFlags modifiers, bool isSystemKey);
    }

    public class LoadErrorEventArgs : System.EventArgs
    {
        public int ErrorCode { get; set; }
        public string ErrorText { get; set; }
        public string FailedUrl { get; set; }
    }

    public class BindingOptions
    {
        public bool CamelCaseJavascriptNames { get; set; } = true;
    }

    public class JavascriptObjectRepository
    {
        /// <summary>The bound objects by their JS name.</summary>
        public readonly System.Collections.Generic.Dictionary<string, object> Objects = new System.Collections.Generic.Dictionary<string, object>();

        /// <summary>Whether an object's method names reach the page camel-cased (the default).</summary>
        public readonly System.Collections.Generic.Dictionary<string, bool> CamelCase = new System.Collections.Generic.Dictionary<string, bool>();

        /// <summary>
        /// CefSharp rejects a name that is already bound; this stub overwrites the earlier object
        /// and its camel-case flag.
        /// </summary>
        public void Register(string name, object objectToBind, bool isAsync = false, BindingOptions options = null)
        {
            Objects[name] = objectToBind;
            CamelCase[name] = options?.CamelCaseJavascriptNames ?? true;
        }
    }
}
