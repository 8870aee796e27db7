/*
 * Exposes a plugin's browser-hosted main form and its browser window.
 */
using System.Windows.Forms;

namespace GALDALIA.Cef.Core.Interface
{
    /// <summary>
    /// 以浏览器窗体为主界面的插件
    /// </summary>
    public interface ICefForm
    {
        Form GetCefForm();

        ICefWindow GetCefWindow();
    }
}
