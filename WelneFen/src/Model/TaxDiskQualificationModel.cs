/*
 * Describes a tax-disk qualification reply. The JSON keys result, returnCode, msg and
 * invoiceTypeCode map onto PascalCase members, and data carries a qualification code and kind.
 */
using Newtonsoft.Json;

namespace WelneFen.Model
{
    public class TaxDiskQualificationModel
    {
        /// <summary>
        /// 平台返回状态
        /// </summary>
        [JsonProperty("result")]
        public bool Result { get; set; }
        /// <summary>
        /// 返回编码
        /// </summary>
        [JsonProperty("returnCode")]
        public string ReturnCode { get; set; }
        /// <summary>
        /// 返回信息
        /// </summary>
        [JsonProperty("msg")]
        public string ReturnMsg { get; set; }
        /// <summary>
        /// 发票种类代码
        /// </summary>
        [JsonProperty("invoiceTypeCode")]
        public string InvoiceTypeCode { get; set; }

        /// <summary>
        /// data has no JsonProperty, so it binds by its own name; Json.NET matches names
        /// case-insensitively when reading.
        /// </summary>
        public TaxQualificationInfo data {  get; set; }
    }

    public class TaxQualificationInfo
    {
        /// <summary>
        /// 资格测试信息
        /// </summary>
        public string TaxQualificationCode { get; set; }

        /// <summary>
        /// 税盘资格类型
        /// </summary>
        public TaxQualification TaxQualification { get; set; }
    }

    public enum TaxQualification
    {
        /// <summary>
        /// DefaultTaxpayer is 0, the value an unset TaxQualification takes. With no converter
        /// shown, Json.NET writes these values as the integers 0 to 3.
        /// </summary>
        DefaultTaxpayer,
        GeneralTaxpayer,
        SmallscaleTaxpayer,
        TransferTaxpayer
    }
}
