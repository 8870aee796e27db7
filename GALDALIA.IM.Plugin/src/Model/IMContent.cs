/*
 * Wraps a list of IMMessage items; the list starts out null.
 */
using System.Collections.Generic;

namespace GALDALIA.IM.Plugin.Model
{
    /// <summary>
    /// 客服消息
    /// </summary>
    public class IMContent
    {
        public List<IMMessage> list { get; set; }
    }
}
