/*
 * Starts or stops the tray icon blink on the main form's UI thread. From another thread it goes
 * through Invoke, which waits until Blink finishes; with no main form, or when already on the UI
 * thread, it calls Blink directly.
 */
using System;
using GALDALIA.Basic.Util.Helper;
using GALDALIA.Plugin.Core;
using GALDALIA.Plugin.Core.Interface;

namespace GALDALIA.System.Plugin
{
    /// <summary>
    /// 托盘提醒：主窗体的托盘图标闪烁（在主窗体的界面线程上）
    /// </summary>
    [PluginExport(Name = "RobotWolf", Sort = 0)]
    public class RobotWolf : IPlugin, IRobotWolf
    {
        public IPluginHost Host { get; set; }

        public void NotifyIconBlink(bool blink)
        {
            var form = Host.MainForm;
            if (form != null && form.InvokeRequired)
            {
                form.Invoke(new Action(() => NotifyIconProvider.Instance.Blink(blink)));
                return;
            }
            NotifyIconProvider.Instance.Blink(blink);
        }
    }
}
