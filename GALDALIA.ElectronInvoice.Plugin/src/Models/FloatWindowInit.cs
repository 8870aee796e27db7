/*
 * Finds a form of this process by exact title and records its handle, bounds and visibility in
 * static properties shared by every instance and caller. The float box position is that window's
 * top-left corner plus the configured offsets.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using GALDALIA.Plugin.Entity.ENVCheck;

namespace GALDALIA.ElectronInvoice.Plugin.Models
{
    /// <summary>
    /// 浮框跟随的开票软件窗体：按窗体标题查找，记录其位置
    /// </summary>
    public class FloatWindowInit
    {
        public static IntPtr KpIntPtr { get; private set; }

        public static Rectangle ParentRectangle { get; private set; }

        public static Rectangle FloatRectangle { get; private set; }

        public static bool KPUIExsit { get; private set; }

        /// <summary>
        /// 查找开票软件窗体，浮框位置为窗体位置加配置的偏移
        /// </summary>
        public bool InitRectangleBySetting(SuspensionRelativeWindow setting, SkKpSoftware kpSoftware)
        {
            var window = Application.OpenForms.Cast<Form>().FirstOrDefault(f => kpSoftware != null && f.Text == kpSoftware.WindowTitle);
            KpIntPtr = window == null ? IntPtr.Zero : window.Handle;
            GetKpSoftRectangle();
            // E.g. bounds at (100, 50) with Left 20 and Top 10 give (120, 60), size zero; when the
            // window is not visible, ParentRectangle keeps its previous value.
            FloatRectangle = new Rectangle(ParentRectangle.X + setting.Left, ParentRectangle.Y + setting.Top, 0, 0);
            return KPUIExsit;
        }

        /// <summary>
        /// 刷新开票软件窗体的位置与是否显示
        /// </summary>
        public static void GetKpSoftRectangle()
        {
            // Control.FromHandle returns null for IntPtr.Zero, so a window that was not found
            // reports KPUIExsit false.
            var window = Control.FromHandle(KpIntPtr) as Form;
            KPUIExsit = window != null && !window.IsDisposed && window.Visible;
            if (KPUIExsit)
            {
                ParentRectangle = window.Bounds;
            }
        }
    }
}
