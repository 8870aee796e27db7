/*
 * Gateway requests for floating-window settings, tax website information and a client whitelist by
 * tax number, each returning a PostResultModel.
 */
using GALDALIA.Plugin.Entity.InvoiceData;
using GALDALIA.Plugin.Entity.NetworkChannel;

namespace GALDALIA.Plugin.Core.Interface
{
    /// <summary>
    /// 网关服务接口（HttpServices）
    /// </summary>
    public interface IGatwayHttpService
    {
        PostResultModel GetSuspensionSettingInfo(ReqSuspensionSetting req);

        PostResultModel GetTaxWebSiteInfo(ReqQdTaxWeb req);

        PostResultModel GetSDClientWhiteList(string taxNo);
    }
}
