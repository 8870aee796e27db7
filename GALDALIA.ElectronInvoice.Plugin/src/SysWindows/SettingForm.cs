/*
 * Displays the host's product name, channel and running environment in a small fixed window
 * reached through one reusable instance; InitContext must run before the form is shown, or the
 * label stays empty.
 */
using System.Drawing;
using System.Windows.Forms;
using GALDALIA.Plugin.Core;

namespace GALDALIA.ElectronInvoice.Plugin.SysWindows
{
    /// <summary>
    /// 设置：产品与运行环境信息
    /// </summary>
    public class SettingForm : Form
    {
        private static SettingForm instance;
        private readonly Label infoLabel = new Label { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter };

        private SettingForm()
        {
            Text = "设置";
            ClientSize = new Size(360, 200);
            StartPosition = FormStartPosition.CenterScreen;
            Controls.Add(infoLabel);
        }

        public static SettingForm Instance
        {
            get
            {
                // The instance is rebuilt when it is missing or disposed, because closing the
                // window disposes it; the new instance again needs InitContext.
                if (instance == null || instance.IsDisposed)
                {
                    instance = new SettingForm();
                }
                return instance;
            }
        }

        public void InitContext(IPluginHost host)
        {
            infoLabel.Text = string.Format("产品：{0}\r\n渠道：{1}\r\n运行环境：{2}", host.AppInfo.ProductName, host.AppInfo.Channel, host.AppInfo.RunningEnvironment);
        }
    }
}
