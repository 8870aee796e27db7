using Newtonsoft.Json;

namespace GALDALIA.ElectronInvoice.Plugin.ViewModels
{
    /// <summary>
    /// 全电操作说明网址
    /// </summary>
    public class QdWebInfo
    {
        /// <summary>
        /// 城市code
        /// </summary>
        [JsonProperty("code")]
        public string CityCode { get; set; }

        /// <summary>
        /// 城市名称
        /// </summary>
        [JsonProperty("cityName")]
        public string CityName { get; set; }

        /// <summary>
        /// 常用网站
        /// </summary>
        [JsonProperty("commonWebsites")]
        public string WebUrl { get; set; }

        /// <summary>
        /// 网址描述
        /// </summary>
        [JsonProperty("websitesDesc")]
        public string WebDesc { get; set; }

        /// <summary>
        /// 网址标题
        /// </summary>
        [JsonProperty("websitesName")]
        public string WebTitle { get; set; }

    }

}
