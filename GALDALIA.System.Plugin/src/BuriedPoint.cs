/*
 * Builds an anonymous record from the event name, payload, remark, product, version, current tax
 * number and local time, then posts it to api/buriedpoint through the host's HttpServices member.
 */
using System;
using System.Threading.Tasks;
using GALDALIA.Plugin.Core;
using GALDALIA.Plugin.Entity.BuriedPoint;

namespace GALDALIA.System.Plugin
{
    /// <summary>
    /// 埋点：事件连同产品、版本、税号发送到网关
    /// </summary>
    [PluginExport(Name = "BuriedPoint", Sort = 0)]
    public class BuriedPoint : IPlugin, IBuriedPoint
    {
        public IPluginHost Host { get; set; }

        public void PostBuriedPointInfo(ClickEventEnum clickEvent, object data = null, string remark = "")
        {
            var point = new
            {
                Event = clickEvent.ToString(),
                Data = data,
                Remark = remark,
                Host.AppInfo.ProductName,
                Host.AppInfo.Version,
                Host.TaxDiskInfo?.TaxNo,
                Time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")
            };
            // Bound through dynamic at runtime: a host without this member throws, and a null
            // value posts nothing.
            HttpServices services = ((dynamic)Host).HttpServices;
            services?.Post("api/buriedpoint", point);
        }
    }
}
