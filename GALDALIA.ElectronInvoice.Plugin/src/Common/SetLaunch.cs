/*
 * Adds or removes a per-user autostart value under the current user's Run key, mapping a name to
 * an executable path.
 */
using Microsoft.Win32;

namespace GALDALIA.ElectronInvoice.Plugin.Common
{
    /// <summary>
    /// 开机自启（当前用户Run项）
    /// </summary>
    public static class SetLaunch
    {
        private const string RunKey = @"Software\Microsoft\Windows\CurrentVersion\Run";

        public static void SetAutoStart(bool enable, string name, string exePath)
        {
            // CreateSubKey opens the key or creates it when missing; removing an absent value
            // raises no error because throwOnMissingValue is false.
            using (var key = Registry.CurrentUser.CreateSubKey(RunKey))
            {
                if (enable)
                {
                    key.SetValue(name, exePath);
                }
                else
                {
                    key.DeleteValue(name, false);
                }
            }
        }

        /// <summary>
        /// 客户端自启：以产品名称登记本程序
        /// </summary>
        public static void SetMeStart(string productName, bool enable)
        {
            SetAutoStart(enable, productName, System.Windows.Forms.Application.ExecutablePath);
        }
    }
}
