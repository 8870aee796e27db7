/*
 * Pairs a caught exception with an integer code.
 */
using System;

namespace GALDALIA.Cef.Core.Models
{
    public class CustomCefException : Exception
    {
        public int Code { get; set; }
        public Exception CEFException { get; set; }

        /// <summary>
        /// The cause is kept in CEFException, not InnerException.
        /// </summary>
        public CustomCefException(Exception ex, int code)
        {
            this.CEFException = ex;
            this.Code = code;
        }
    }
}
