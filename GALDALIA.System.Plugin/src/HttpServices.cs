/*
 * Sends a request object as JSON by POST to a path resolved against the GatewayUrl read from the
 * HttpServices GatewayConfig system config. It copies the gateway's code, success flag, error and
 * model into a PostResultModel. The four Get methods only fix a path and pass their argument to
 * Post. The config file is read again on every call, and the token sent is whatever
 * HttpIdentityVerification.AccessToken holds, which LoginPage.Login sets and LoginPage.Logout
 * clears.
 */
using System;
using GALDALIA.Basic.Util;
using GALDALIA.CheckMainProgress.Plugin;
using GALDALIA.Plugin.Core;
using GALDALIA.Plugin.Core.Interface;
using GALDALIA.Plugin.Entity.ElectronInvoice;
using GALDALIA.Plugin.Entity.InvoiceData;
using GALDALIA.Plugin.Entity.NetworkChannel;
using Newtonsoft.Json;

namespace GALDALIA.System.Plugin
{
    /// <summary>
    /// 服务端接口：以json报文POST到网关（地址见Config\HttpServices\GatewayConfig.json）
    /// </summary>
    [PluginExport(Name = "HttpServices", Sort = 0)]
    public class HttpServices : IPlugin, IEInvoiceService, IGatwayHttpService
    {
        public IPluginHost Host { get; set; }

        /// <summary>
        /// POST到网关的接口路径，返回网关的结果（Model为字典或数组）
        /// </summary>
        public PostResultModel Post(string path, object data)
        {
            IConfigsManagerPlugin sysConfigs = ((dynamic)Host).SysConfigsManager;
            var gateway = sysConfigs.ReadConfigValueByPath<string>("HttpServices", "GatewayConfig", "$.GatewayUrl");
            var postParams = new HttpPostParams
            {
                URL = new Uri(new Uri(gateway), path).ToString(),
                PostData = JsonConvert.SerializeObject(data),
                Timeout = 30000
            };
            var result = new HttpRequest().PostData(postParams, HttpIdentityVerification.AccessToken);
            // A failed call is only logged and is still returned like a success, so callers must
            // check Success themselves.
            if (!result.Success)
            {
                Host.Logger?.Error("接口调用失败：" + path + "，" + result.ErrorMessage);
            }
            return new PostResultModel { Code = result.Code, Success = result.Success, ErrorMessage = result.ErrorMessage, Model = result.Model };
        }

        public PostResultModel GetProcotolAdInfo(ReqProcotolAd req)
        {
            return Post("api/protocol/ad", req);
        }

        public PostResultModel GetSuspensionSettingInfo(ReqSuspensionSetting req)
        {
            return Post("api/suspension/setting", req);
        }

        public PostResultModel GetTaxWebSiteInfo(ReqQdTaxWeb req)
        {
            return Post("api/taxweb/site", req);
        }

        public PostResultModel GetSDClientWhiteList(string taxNo)
        {
            return Post("api/sdclient/whitelist", new { TaxNo = taxNo });
        }
    }
}
