/*
 * Wraps a raw window handle as an IWin32Window so WinForms can use it as an owner.
 */
using System;
using System.Windows.Forms;

namespace GALDALIA.Cef.Core.Models
{
    /// <summary>
    /// 以窗口句柄作为子窗体的所有者
    /// </summary>
    public class ParentForm : IWin32Window
    {
        public ParentForm(IntPtr handle)
        {
            Handle = handle;
        }

        public IntPtr Handle { get; }
    }
}
