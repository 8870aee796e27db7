/*
 * Converts text to UTF-8 bytes and then to Base64, so "abc" becomes "YWJj"; null input throws.
 */
using System;
using System.Text;

namespace GALDALIA.IM.Plugin.Common
{
    /// <summary>
    /// Base64编码（UTF-8）
    /// </summary>
    public static class Base64Util
    {
        public static string Base64Encode(string text)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
        }
    }
}
