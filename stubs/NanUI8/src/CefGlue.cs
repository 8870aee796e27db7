// Stand-in for the Xilium.CefGlue settings that NanUI 0.8 passes to CEF.
namespace Xilium.CefGlue
{
    public enum CefLogSeverity
    {
        Disable
    }

    public class CefSettings
    {
        public bool WindowlessRenderingEnabled { get; set; }

        public CefLogSeverity LogSeverity { get; set; }
    }
}
