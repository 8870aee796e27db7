/*
 * Holds numeric operation codes as public static uint fields, grouped in ranges: 513–524, 772–775,
 * 1281–1289, 1537–1542 and 1793–1798, plus 4359. Every value is distinct, so each code identifies
 * one operation. They are static fields rather than constants, so code that reads them gets the
 * value at run time instead of a copy compiled into the caller.
 */
namespace WelneFen.Model
{
    public class OperateConstants
    {
        /// <summary>
        /// The fields are not in numeric order (515 comes before 513, and 1289 before 1287).
        /// Callers read each one by name, so the order has no effect.
        /// </summary>
        public static uint OpenInvoice = 515u;
        public static uint SearchInvoice = 513u;
        public static uint PrintInvoice = 519u;
        public static uint PrintInvoiceBill = 775u;
        public static uint InvoiceMessage = 521u;
        public static uint TaxDiskQualification = 4359u;
        public static uint InvoiceInvalid = 524u;

        public static uint RemainInvoice = 772u;
        public static uint GetTaxAuthorityCode = 774u;
        public static uint InitInvoiceMessage = 1281u;
        public static uint InvoiceUpload = 1282u;
        public static uint OpenJsp = 1283u;
        public static uint SearchInvoiceInfo = 1284u;
        public static uint RedLetterUpload = 1285u;
        public static uint RedLetterDownLoad = 1286u;
        public static uint RedLetterRepeal = 1289u;
        public static uint OnlineTax = 1287u;
        //原本的抄税
        public static uint MonitorBackToWrite = 1288u;// FLAG_MONITOR_BACK_TO_WRITE

        //成品油接口
        public static uint Init = 1537u;
        public static uint RefinedOilOnlineSearch = 1538u;
        public static uint RefinedOilSearch = 1539u;
        public static uint RefinedOilDownLoad = 1540u;
        public static uint RefinedOilBack = 1541u;
        public static uint RefinedOilApply = 1542u;

        public static uint WLGPCX = 1793u;//getWLGPCode
        public static uint WLGP = 1794u;//uploadWLGPCode
        public static uint  WLGPRTN = 1795u;//uploadRTNErrCode
        public static uint DISKSTATUS = 1796u;//reCheckDiskStatus
        public static uint UPLOADSTATUS = 1797u;//reCheckUploadIssued
        public static uint GPXXCX = 1798;//物流GPXXCX

    }
}
