using System;

namespace GALDALIA.NanUI.Core.Models
{
    /// <summary>
    /// Keeps the caught exception in CEFException with a numeric code.
    /// </summary>
    public class CustomCEFException : Exception
    {
        public int Code { get; set; }
        public Exception CEFException { get; set; }

        public CustomCEFException(Exception ex, int code)
        {
            this.CEFException = ex;
            this.Code = code;
        }
    }
}
