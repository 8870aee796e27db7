// Stand-in for NanUI 0.8's browser event arguments (NetDimension.NanUI8.Browser).
using System;

namespace NetDimension.NanUI8.Browser
{
    public class BeforePopupEventArgs : EventArgs
    {
        internal BeforePopupEventArgs(string targetUrl)
        {
            TargetUrl = targetUrl;
        }

        public string TargetUrl { get; }

        public bool Handled { get; set; }
    }

    public class LoadEndEventArgs : EventArgs
    {
    }
}
