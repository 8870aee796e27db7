/*
 * Carries the prompt strings in msg_list; the list is null until assigned.
 */
using System.Collections.Generic;

namespace GALDALIA.ElectronInvoice.Plugin.Models
{
    /// <summary>
    /// 提示语
    /// </summary>
    public class ShowMsg
    {
        public List<string> msg_list { get; set; }
    }
}
