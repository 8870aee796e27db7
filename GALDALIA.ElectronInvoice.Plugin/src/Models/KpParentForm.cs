/*
 * Passes a raw window handle to ParentForm so that window can serve as owner.
 */
using System;
using GALDALIA.Cef.Core.Models;

namespace GALDALIA.ElectronInvoice.Plugin.Models
{
    /// <summary>
    /// 以开票软件窗体为所有者
    /// </summary>
    public class KpParentForm : ParentForm
    {
        public KpParentForm(IntPtr handle) : base(handle)
        {
        }
    }
}
