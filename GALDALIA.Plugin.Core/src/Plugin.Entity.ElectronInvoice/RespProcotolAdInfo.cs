/*
 * Protocol advertisement returned by the service: title, content and a link URL.
 */
namespace GALDALIA.Plugin.Entity.ElectronInvoice
{
    /// <summary>
    /// 协议广告
    /// </summary>
    public class RespProcotolAdInfo
    {
        public string Title { get; set; }

        public string Content { get; set; }

        public string Url { get; set; }
    }
}
