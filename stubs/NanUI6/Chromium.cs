// Stand-in for the ChromiumFX bindings NanUI 0.6 hands to GALDALIA.Cef.NanUI6: settings, handler events, the page's JS objects and V8 values.
using System;
using System.Collections;
using System.Collections.Generic;
using Chromium.Event;
using Chromium.Remote;
using Chromium.Remote.Event;

namespace Chromium
{
    public enum CfxLogSeverity
    {
        Default,
        Disable
    }

    /// <summary>
    /// CEF settings, kept by Bootstrap.Load for a test to read.
    /// </summary>
    public class CfxSettings
    {
        public CfxLogSeverity LogSeverity { get; set; }
        public string AcceptLanguageList { get; set; }
        public string Locale { get; set; }
        public string CachePath { get; set; }
        public int RemoteDebuggingPort { get; set; }
    }

    public class CfxLifeSpanHandler
    {
        public EventHandler<CfxOnBeforePopupEventArgs> OnBeforePopup;
    }

    public class CfxLoadHandler
    {
        public EventHandler<CfxOnLoadEndEventArgs> OnLoadEnd;
        public EventHandler<CfxOnLoadErrorEventArgs> OnLoadError;
    }

    public class CfxDownloadHandler
    {
        public EventHandler<CfxOnBeforeDownloadEventArgs> OnBeforeDownload;
        public EventHandler<CfxOnDownloadUpdatedEventArgs> OnDownloadUpdated;
    }

    public class CfxKeyboardHandler
    {
        public EventHandler<CfxOnKeyEventEventArgs> OnKeyEvent;
    }

    /// <summary>
    /// A download's callback: keeps the path it was told to save to.
    /// </summary>
    public class CfxDownloadCallback
    {
        public string Path;

        /// <summary>
        /// Continue only records the path in this stub and nothing is saved, unlike CEF, where the
        /// download goes on to that file.
        /// </summary>
        public void Continue(string path, bool showDialog)
        {
            Path = path;
        }

        /// <summary>
        /// Cancel does nothing in this stub, unlike CEF, which stops the download.
        /// </summary>
        public void Cancel()
        {
        }

        public void Dispose()
        {
        }
    }

    public class CfxDownloadItem
    {
        public bool IsComplete { get; set; }
        public bool IsCanceled { get; set; }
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
}

namespace Chromium.Event
{
    public class CfxOnBeforePopupEventArgs : EventArgs
    {
        public string TargetUrl { get; set; }
        public bool? ReturnValue { get; private set; }

        public void SetReturnValue(bool value)
        {
            ReturnValue = value;
        }
    }

    public class CfxOnBeforeDownloadEventArgs : EventArgs
    {
        public string SuggestedName { get; set; }
        public CfxDownloadCallback Callback { get; } = new CfxDownloadCallback();
    }

    public class CfxOnDownloadUpdatedEventArgs : EventArgs
    {
        public CfxDownloadItem DownloadItem { get; } = new CfxDownloadItem();
        public CfxDownloadCallback Callback { get; } = new CfxDownloadCallback();
    }

    public class CfxOnLoadEndEventArgs : EventArgs
    {
    }

    public class CfxOnLoadErrorEventArgs : EventArgs
    {
        public int ErrorCode { get; set; }
        public string ErrorText { get; set; }
        public string FailedUrl { get; set; }
    }

    public class CfxOnKeyEventEventArgs : EventArgs
    {
        public CfxKeyEvent Event { get; } = new CfxKeyEvent();
    }
}

namespace Chromium.WebBrowser
{
    /// <summary>
    /// A JS object of the page: child objects, functions and registered .NET objects by name.
    /// </summary>
    public class JSObject : Dictionary<string, object>
    {
        public JSObject AddObject(string name)
        {
            var child = new JSObject();
            this[name] = child;
            return child;
        }

        public JSFunction AddFunction(string name)
        {
            var function = new JSFunction();
            this[name] = function;
            return function;
        }
    }

    public class JSFunction
    {
        public EventHandler<CfrV8HandlerExecuteEventArgs> Execute;
    }

    public class ChromiumWebBrowser
    {
        public int DevToolsShown;

        /// <summary>
        /// Only counts calls in this stub, unlike the real browser, which opens a DevTools window.
        /// </summary>
        public void ShowDevTools()
        {
            DevToolsShown++;
        }
    }
}

namespace Chromium.Remote
{
    /// <summary>
    /// A V8 value built from a .NET value: string, int, bool, IDictionary&lt;string, object&gt; (object) or IList (array).
    /// </summary>
    public class CfrV8Value
    {
        private readonly object value;

        public CfrV8Value(object value)
        {
            this.value = value;
        }

        public bool IsString => value is string;
        public bool IsObject => value is IDictionary<string, object> || value is IList;
        public string StringValue => value as string;
        public int IntValue => value is int ? (int)value : 0;
        public double DoubleValue => value is int || value is double ? Convert.ToDouble(value) : 0;
        public bool BoolValue => value is bool && (bool)value;
        public int ArrayLength => ((IList)value).Count;

        public CfrV8Value GetValue(string key)
        {
            object item;
            ((IDictionary<string, object>)value).TryGetValue(key, out item);
            return new CfrV8Value(item);
        }

        public CfrV8Value GetValue(int index)
        {
            return new CfrV8Value(((IList)value)[index]);
        }
    }

    public class CfrV8Context
    {
        /// <summary>
        /// Returns a new, empty context on every call in this stub, unlike ChromiumFX, where it
        /// gives the V8 context that is running at that moment.
        /// </summary>
        public static CfrV8Context GetCurrentContext()
        {
            return new CfrV8Context();
        }
    }
}

namespace Chromium.Remote.Event
{
    public class CfrV8HandlerExecuteEventArgs : EventArgs
    {
        public CfrV8HandlerExecuteEventArgs(CfrV8Value[] arguments)
        {
            Arguments = arguments;
        }

        public CfrV8Value[] Arguments { get; }
    }
}
