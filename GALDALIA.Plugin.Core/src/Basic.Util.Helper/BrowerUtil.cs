/*
 * Hands the URL to the shell, which opens it with the default handler, such as the browser.
 */
using System.Diagnostics;

namespace GALDALIA.Basic.Util.Helper
{
    /// <summary>
    /// 系统浏览器
    /// </summary>
    public static class BrowerUtil
    {
        public static void OpenBrowerUrl(string url)
        {
            Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
        }
    }
}
