/*
 * Shows a borderless pop-up with one message and closes it after six seconds. The constructor uses
 * the given text or, when that is empty, picks a random line from the host's "ShowMsg.json" plugin
 * config. Host and pluginDynamic hold the same reference.
 */
using GALDALIA.ElectronInvoice.Plugin.Models;
using GALDALIA.Plugin.Core;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace GALDALIA.ElectronInvoice.Plugin
{
    public partial class Msg_frm : Form
    {
        private string showMsg;

        protected dynamic pluginDynamic;
        /// <summary>
        /// 插件主程序宿主对象实例
        /// </summary>
        public IPluginHost Host
        {
            get
            {
                return pluginDynamic;
            }
            set
            {
                pluginDynamic = value;
            }
        }
        private DateTime dt = DateTime.Now;

		public Msg_frm(IPluginHost host,string msg)
		{
            Host = host;
            // Host must be set before this line, because GetMessageForShow reaches the config
            // manager through pluginDynamic.
            showMsg = string.IsNullOrEmpty(msg) ? GetMessageForShow() : msg;
            this.InitializeComponent();
		}

        private void Msg_frm_Load(object sender, EventArgs e)
        {
            label1.Text = showMsg;
            label1.ForeColor = System.Drawing.Color.Black;
            // Processes pending window messages so the new label text can be drawn before the
            // close timer starts.
            Application.DoEvents();
            CloseAsyc();
        }

        public void CloseAsyc()
        {
            try
            {
                Task.Factory.StartNew(() =>
                {
                    System.Threading.Thread.Sleep(6 * 1000);

                    // Invoke needs a live handle, so the close is skipped if the form was already
                    // closed or disposed during the wait.
                    if (this != null && !this.IsDisposed && this.IsHandleCreated)
                    {
                        this.Invoke(new Action(() =>
                        {
                            this.Close();
                        }));
                    }
                });
            }
            catch (Exception e)
            {
                Host.Logger.Error("关闭窗体异常", e);
            }
        }

        private string GetMessageForShow()
        {
            string msg = string.Empty;
            try
            {
                IConfigsManagerPlugin configsManager = pluginDynamic.SysConfigsManager;
                ShowMsg showMsgInfo = configsManager?.ReadPluginConfig<ShowMsg>("Common", "ShowMsg.json");
                if (showMsgInfo != null && showMsgInfo.msg_list.Count > 0)
                {
                    Random r = new Random();
                    // The upper bound of Next is exclusive, so with 3 messages the index is 0, 1
                    // or 2.
                    msg = showMsgInfo.msg_list[r.Next(0,showMsgInfo.msg_list.Count)];
                }
            }
            catch (Exception e)
            {
                if (Host.Logger != null)
                    Host.Logger.Error("获取展示信息异常：", e);
            }
            // Stays empty when the config is missing, its list is empty, or reading it throws.
            return msg;
        }
    }
}
