using GALDALIA.Plugin.Entity.ElectronInvoice;
using GALDALIA.Plugin.Entity.NetworkChannel;

namespace GALDALIA.Plugin.Core.Interface
{
    /// <summary>
    /// 电子发票服务接口（HttpServices）
    /// </summary>
    public interface IEInvoiceService
    {
        /// <summary>
        /// 协议广告
        /// </summary>
        PostResultModel GetProcotolAdInfo(ReqProcotolAd req);
    }
}
