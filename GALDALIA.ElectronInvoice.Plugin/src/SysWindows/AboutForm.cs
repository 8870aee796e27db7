/*
 * Shows the host application's name and current version in a small centered window that is kept as
 * one reusable instance. Callers fetch Instance, call InitContext with the host to fill the label,
 * and then show the form.
 */
using System.Drawing;
using System.Windows.Forms;
using GALDALIA.Plugin.Core;

namespace GALDALIA.ElectronInvoice.Plugin.SysWindows
{
    /// <summary>
    /// 关于：产品名称与版本
    /// </summary>
    public class AboutForm : Form
    {
        private static AboutForm instance;
        private readonly Label infoLabel = new Label { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter };

        private AboutForm()
        {
            Text = "关于";
            ClientSize = new Size(320, 160);
            StartPosition = FormStartPosition.CenterScreen;
            Controls.Add(infoLabel);
        }

        public static AboutForm Instance
        {
            get
            {
                // Closing a modeless form disposes it, so the instance is rebuilt instead of being
                // shown again after the user closes it.
                if (instance == null || instance.IsDisposed)
                {
                    instance = new AboutForm();
                }
                return instance;
            }
        }

        public void InitContext(IPluginHost host)
        {
            infoLabel.Text = string.Format("{0}\r\n版本：{1}", host.AppInfo.AppName, host.AppInfo.CurrentVersion);
        }
    }
}
