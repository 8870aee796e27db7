/*
 * Maps printer settings to and from JSON under camelCase names: printers for listings, invoices
 * and volumes, the list of available printers, and a compatibility switch.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace WelneFen.Model
{
    public class PrinterSettingInfo
    {
        //发票部分
        [JsonProperty("listingPrinter")]
        public string ListingPrinter { get; set; }
        [JsonProperty("invoicePrinter")]
        public string InvoicePrinter { get; set; }

        [JsonProperty("volumePrinter")]
        public string VolumePrinter { get; set; }

        //获取打印机列表
        [JsonProperty("printerList")]
        public List<string> PrinterList { get; set; }

        /// <summary>
        /// Nullable, so a payload that omits this flag leaves it null instead of reading as false.
        /// </summary>
        [JsonProperty("enableCompatibilityMode")]
        public bool? EnableCompatibilityMode { get; set; }
    }
}
