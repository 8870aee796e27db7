// Stand-in for the ChromiumFX binding of NanUI 0.7 (namespaces Chromium, Chromium.Event): settings and
// browser handlers, whose events the test hooks raise as the browser would.
using System;
using Chromium.Event;

namespace Chromium
{
    public enum CfxLogSeverity
    {
        Disable
    }

    /// <summary>CEF settings given to Bootstrap.WithChromiumSettings.</summary>
    public class CfxSettings
    {
        public CfxLogSeverity LogSeverity { get; set; }
        public string AcceptLanguageList { get; set; }
        public bool MultiThreadedMessageLoop { get; set; }
        public string Locale { get; set; }
        public string CachePath { get; set; }
        public string BrowserSubprocessPath { get; set; }
        public int RemoteDebuggingPort { get; set; }
    }

    public class CfxLifeSpanHandler
    {
        public event CfxOnBeforePopupEventHandler OnBeforePopup;

        /// <summary>Test hook: a page opens a popup; answers the value the handler set last.</summary>
        public bool? RaiseBeforePopup(string url)
        {
            var e = new CfxOnBeforePopupEventArgs { TargetUrl = url };
            OnBeforePopup?.Invoke(this, e);
            return e.ReturnValue;
        }
    }

    public class CfxDownloadHandler
    {
        public event CfxOnBeforeDownloadEventHandler OnBeforeDownload;

        /// <summary>Test hook: a download starts; answers the callback the handler was given.</summary>
        public CfxBeforeDownloadCallback RaiseBeforeDownload()
        {
            var e = new CfxOnBeforeDownloadEventArgs();
            OnBeforeDownload?.Invoke(this, e);
            return e.Callback;
        }
    }

    public class CfxLoadHandler
    {
        public event EventHandler<CfxOnLoadEndEventArgs> OnLoadEnd;
        public event EventHandler<CfxOnLoadErrorEventArgs> OnLoadError;
    }

    public class CfxDisplayHandler
    {
        public event EventHandler<CfxOnTitleChangeEventArgs> OnTitleChange;
    }

    public class CfxKeyboardHandler
    {
        public event EventHandler<CfxOnKeyEventEventArgs> OnKeyEvent;

        /// <summary>Test hook: a key event with the given Windows key code (a key press unless another type is given).</summary>
        public void RaiseKeyEvent(int windowsKeyCode, CfxKeyEventType type = CfxKeyEventType.RawKeyDown)
        {
            OnKeyEvent?.Invoke(this, new CfxOnKeyEventEventArgs { Event = new CfxKeyEvent { Type = type, WindowsKeyCode = windowsKeyCode } });
        }
    }

    public enum CfxKeyEventType
    {
        RawKeyDown,
        Char
    }

    public class CfxKeyEvent
    {
        public CfxKeyEventType Type { get; set; }
        public int WindowsKeyCode { get; set; }
    }

    /// <summary>Records the path and dialog flag a download was continued with.</summary>
    public class CfxBeforeDownloadCallback
    {
        public string Path { get; private set; }
        public bool? ShowDialog { get; private set; }

        public void Continue(string downloadPath, bool showDialog)
        {
            Path = downloadPath;
            ShowDialog = showDialog;
        }
    }

    public class CfxDownloadItem
    {
        public bool IsComplete { get; set; }
        public bool IsCanceled { get; set; }
    }

    public class CfxDownloadItemCallback
    {
        public void Cancel() { }
        public void Dispose() { }
    }
}

namespace Chromium.Event
{
    public delegate void CfxOnBeforePopupEventHandler(object sender, CfxOnBeforePopupEventArgs e);
    public delegate void CfxOnBeforeDownloadEventHandler(object sender, CfxOnBeforeDownloadEventArgs e);

    public class CfxOnBeforePopupEventArgs
    {
        public string TargetUrl { get; set; }
        public bool? ReturnValue { get; private set; }

        public void SetReturnValue(bool value)
        {
            ReturnValue = value;
        }
    }

    public class CfxOnBeforeDownloadEventArgs
    {
        public CfxBeforeDownloadCallback Callback { get; } = new CfxBeforeDownloadCallback();
    }

    public class CfxOnDownloadUpdatedEventArgs
    {
        public CfxDownloadItem DownloadItem { get; set; }
        public CfxDownloadItemCallback Callback { get; set; }
    }

    public class CfxOnLoadEndEventArgs
    {
    }

    public class CfxOnLoadErrorEventArgs
    {
        public int ErrorCode { get; set; }
        public string ErrorText { get; set; }
        public string FailedUrl { get; set; }
    }

    public class CfxOnTitleChangeEventArgs
    {
    }

    public class CfxOnKeyEventEventArgs
    {
        public CfxKeyEvent Event { get; set; }
    }
}
