/*
 * Holds a tax-rate reply: status strings, an invoice type code, Dqbh, and a data object whose list
 * pairs each type with its rates and a dzkpxe value.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace WelneFen.Model
{
    public class TaxRateInfoModel
    {
        public TaxRateInfo data;
        /// <summary>
        /// The constructors create data and its taxRate list up front, so both are non-null even
        /// when a reply omits them.
        /// </summary>
        public TaxRateInfoModel()
        {
            data = new TaxRateInfo();
        }
        public string result { get; set; }
        public string ret { get; set; }
        public string msg { get; set; }
        /// <summary>
        /// 发票种类代码
        /// </summary>
        [JsonProperty("invoiceTypeCode")]
        public string InvoiceTypeCode { get; set; }

        public string Dqbh { get; set; }
    }

    public class TaxRateInfo
    {
        public List<TaxRateModel> taxRate;
        public TaxRateInfo()
        {
            taxRate = new List<TaxRateModel>();
        }
    }

    public class TaxRateModel
    {
        public string type { get; set; }
        public string[] taxRate { get; set; }

        public string dzkpxe { get; set; }
    }
}
