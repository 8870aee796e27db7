/*
 * Turns front-end JSON and XML requests into GoldTax property settings and calls, or into
 * base64-wrapped FPXT_COM_INPUT commands, and shapes the replies as JSON or business XML.
 * AisinoBusiness is the entry point. It answers busy while an invoice is being issued. Otherwise
 * it takes buzLockerObj, stores a new GoldTax in the static goldTax and dispatches on businessId.
 * Operate and BatchUpload both hold lockerObj during each device call. Paired InPut and OutPut
 * converters run in that order, the first sending the command and the second shaping its reply.
 * InitializeV3 fills the static taxNo, extNo and diskNo that several builders read.
 */
using WelneFen.Model;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using System.Timers;
using System.Xml;
using TaxCardX;

namespace WelneFen.Module
{
    /// <summary>
    /// 金税操作开票
    /// </summary>
    public class AXNOperate
    {
        /// <summary>
        /// 接口定义
        /// </summary>
        private static GoldTax goldTax;
        /// <summary>
        /// Holds the spbm and je of each discounted line (fphxz "2"), so that a later discount line
        /// can compute its rate.
        /// </summary>
        private static List<Dictionary<string, string>> beDiscountedDic = new List<Dictionary<string, string>>();
        /// <summary>
        /// Serializes the device: both Operate and BatchUpload lock it.
        /// </summary>
        private static readonly object lockerObj = new object();
        private static readonly object uploadLockObj = new object();
        /// <summary>
        /// Held for a whole AisinoBusiness request, so only one request uses goldTax at a time.
        /// </summary>
        private static readonly object buzLockerObj = new object();
        private static string diskChannelPath = Path.Combine(Environment.GetFolderPath(
   Environment.SpecialFolder.ApplicationData), "BWBC");
        /// <summary>
        /// Cached install folder. It stays null until GetPath finds a registry value. Once it is
        /// non-empty, GetPath returns it without reading the registry again, so every later
        /// CreateFile call in the process writes under the same folder.
        /// </summary>
        private static string filePath;
        /// <summary>
        /// taxNo, diskNo and extNo are filled by a successful InitializeV3 and stay null until
        /// then.
        /// </summary>
        public static string taxNo;
        /// <summary>
        /// Device number text, copied from CheckCode by InitializeV3. The red-letter upload writes
        /// it as Sbbh and the red-letter download writes it as SBBH, so both requests carry an
        /// empty element until initialization has succeeded.
        /// </summary>
        public static string diskNo;
        /// <summary>
        /// Machine number as text. CreateFile compares it with the part of a folder name after the
        /// first '.'. The red-letter upload sends it as Kpjh, the red-letter download as KPJH, and
        /// the ticket feedback as FJH.
        /// </summary>
        public static string extNo;
        public static string keypwd;
        /// <summary>
        /// 是否正在开具发票
        /// </summary>
        private static bool isOpening = false;

        /// <summary>
        /// 自动开具定时器
        /// </summary>
        private static Timer invoiceUploadTimer = null;
        private static readonly object Locker = new Object();

        /// <summary>
        /// Must return 0 before InitializeV3 opens the card. BWClient.dll has to be found on the
        /// normal DLL search path.
        /// </summary>
        [DllImport("BWClient.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, EntryPoint = "pretx")]
        public static extern int pretx();
        [DllImport("kernel32.dll", EntryPoint = "LoadLibrary")]
        private static extern IntPtr LoadLibrary(string path);

        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool SetDllDirectory(string path);

        /// <summary>
        /// 获取时间戳
        /// </summary>
        /// <returns></returns>
        private string GetTimeStamp()
        {
            // Whole seconds since the Unix epoch, taken from DateTime.Now. Convert.ToInt64 rounds
            // the fractional seconds to the nearest whole second.
            return Convert.ToInt64((DateTime.Now - new DateTime(1970, 1, 1, 0, 0, 0, 0)).TotalSeconds).ToString();
        }
        /// <summary>
        /// 生成失败返回数据
        /// </summary>
        /// <param name="code"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        private string FaultXml(string code,string msg)
        {
            StringBuilder strXmlBuilder = new StringBuilder();
            // The CODE and MESS values are appended as is, with no XML escaping.
            strXmlBuilder.AppendLine("<?xml version=\"1.0\" encoding=\"GBK\"?>");
            strXmlBuilder.AppendLine("<RETURN>");
            strXmlBuilder.AppendLine("<OUTPUT>");
            strXmlBuilder.Append("<CODE>").Append(code).AppendLine("</CODE>");
            strXmlBuilder.Append("<MESS>").Append(msg).AppendLine("</MESS>");
            strXmlBuilder.AppendLine("</OUTPUT>");
            strXmlBuilder.AppendLine("</RETURN>");
            return strXmlBuilder.ToString();
        }

        /// <summary>
        /// 生成失败返回数据(发票上传模式)
        /// </summary>
        /// <param name="code"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        private string FaultCommonXml(string code, string msg)
        {
            // Produces the same FPXT_COM_OUTPUT/CODE and MESS layout that the converters here read
            // from real device replies, so a locally built failure and a device reply can be
            // parsed with the same XPaths.
            StringBuilder strXmlBuilder = new StringBuilder();
            strXmlBuilder.AppendLine("<?xml version=\"1.0\" encoding=\"GBK\"?>");
            strXmlBuilder.AppendLine("<FPXT_COM_OUTPUT>");
            strXmlBuilder.Append("<CODE>").Append(code).AppendLine("</CODE>");
            strXmlBuilder.Append("<MESS>").Append(msg).AppendLine("</MESS>");
            strXmlBuilder.AppendLine("</FPXT_COM_OUTPUT>");
            return strXmlBuilder.ToString();
        }
        /// <summary>
        /// 金税盘操作
        /// </summary>
        /// <param name="bussinessId">操作类型</param>
        /// <param name="retCode">结果编码</param>
        /// <param name="retMsg">结果报文</param>
        private void Operate(uint bussinessId, ref Int16 retCode, ref string retMsg)
        {
            // Reset first, so every exit reports a code. A thrown call reports -1 and "接口异常".
            retMsg = string.Empty;
            retCode = 0;
            // Shares lockerObj with BatchUpload, so GoldTax calls and command envelopes never
            // overlap.
            lock (lockerObj)
            {

                try
                {
                    // OperateAXN only dispatches to one GoldTax method. The outcome is read
                    // afterwards from goldTax.RetCode and RetMsg, so those two properties must
                    // describe the call that just ran.
                    OperateAXN(bussinessId);
                    retCode = goldTax.RetCode;
                    retMsg = goldTax.RetMsg;
                    // Every outcome is logged with the numeric business id, success and device
                    // failure alike. Only thrown exceptions skip this line and go to the error log
                    // in the catch.
                    Logger.WriteLog(bussinessId.ToString() + "执行结果，code：" + retCode + "，msg：" + retMsg, "Log");
                }
                catch (Exception ex)
                {
                    Logger.WriteErrLog("接口异常：", ex);
                    retCode = -1;
                    retMsg = "接口异常";
                }
            }
        }
        /// <summary>
        /// 操作
        /// </summary>
        /// <param name="bussinessId">操作类型</param>
        private void OperateAXN(uint bussinessId)
        {
            // Several ids share one GoldTax call: 513 and 772 both call GetInfo, and 519 and 775
            // both call PrintInv. What differs is the properties the caller set beforehand, such
            // as GoodsListFlag.
            switch (bussinessId)
            {
                // Each converter passes on the businessId it received from AisinoBusiness
                // unchanged, so these labels are compared against request ids. 515 runs Invoice on
                // whatever header and goods-list properties ConvertOpenInvoiceInput left on
                // goldTax. OpenAndUpload then treats RetCode 4011 as issued and anything else as a
                // failure.
                case 515:
                    {
                        Logger.WriteLog("开具:Invoice开始", "Log");
                        goldTax.Invoice();
                        Logger.WriteLog("开具:Invoice结束", "Log");
                    }
                    break;
                // ConvertSearchInvoiceNumInput sets only InfoKind before it reaches this case. On
                // RetCode 3011 it reads InfoTypeCode, InfoNumber and InvStock from goldTax
                // afterwards.
                case 513:
                    {
                        Logger.WriteLog("号码代码查询:GetInfo开始", "Log");
                        goldTax.GetInfo();
                        Logger.WriteLog("号码代码查询:GetInfo结束", "Log");
                    }
                    break;
                case 772:
                    {
                        Logger.WriteLog("剩余票量:GetInfo开始", "Log");
                        goldTax.GetInfo();
                        Logger.WriteLog("剩余票量:GetInfo结束", "Log");
                    }
                    break;
                // ConvertPrintInvoiceInput sets InfoKind, InfoTypeCode, InfoNumber, GoodsListFlag
                // and InfoShowPrtDlg before it reaches either print case. It treats only RetCode
                // 5011 as printed.
                case 519:
                    {
                        Logger.WriteLog("发票打印:PrintInv开始", "Log");
                        goldTax.PrintInv();
                        Logger.WriteLog("发票打印:PrintInv结束", "Log");
                    }
                    break;
                case 775:
                    {
                        Logger.WriteLog("清单打印:PrintInv开始", "Log");
                        goldTax.PrintInv();
                        Logger.WriteLog("清单打印:PrintInv结束", "Log");
                    }
                    break;
                // ConvertInvoiceInvalidInput sets InfoKind, InfoTypeCode and InfoNumber first. It
                // accepts RetCode 6011, or a RetMsg that contains one fixed phrase, as voided.
                case 524:
                    {
                        Logger.WriteLog("发票作废:CancelInv开始", "Log");
                        goldTax.CancelInv();
                        Logger.WriteLog("发票作废:CancelInv结束", "Log");
                    }
                    break;
                // ConvertSearchInvoiceInput sets the same three properties as the void request. On
                // RetCode 9011 it returns goldTax.Info as the reply text.
                case 1284:
                    {
                        Logger.WriteLog("单张发票查询:QryInv开始", "Log");
                        goldTax.QryInv();
                        Logger.WriteLog("单张发票查询:QryInv结束", "Log");
                    }
                    break;
                // The upload that follows an issue does not pass through this case. The background
                // task in OpenAndUpload calls UploadInvoice directly while it holds lockerObj.
                case 1282:
                    {
                        Logger.WriteLog("发票上传:UploadInvoice开始", "Log");
                        goldTax.UploadInvoice();
                        Logger.WriteLog("发票上传:UploadInvoice结束", "Log");
                    }
                    break;
                case 1797:
                    {
                        Logger.WriteLog("发票上传状态更新:UpdateInvoiceStatus开始", "Log");
                        goldTax.UpdateInvoiceStatus();
                        Logger.WriteLog("发票上传状态更新:UpdateInvoiceStatus结束", "Log");
                    }
                    break;
                // An unlisted id makes no device call. Operate then reports whatever RetCode and
                // RetMsg the current GoldTax already holds.
                default:
                    Logger.WriteLog("operate开始:其他", "Log");
                    break;
            }
        }
        /// <summary>
        /// 根据物理路径运输文件
        /// </summary>
        /// <param name="bussinessId"></param>
        /// <param name="inputXml"></param>
        /// <returns></returns>
        private string BatchUpload(UInt32 bussinessId, string inputXml)
        {
            string outPutStr = string.Empty;
            // Shares lockerObj with Operate, so a command envelope and a GoldTax call never run at
            // the same time.
            lock (lockerObj)
            {
                try
                {
                    // BatchUpload catches every exception and returns an empty string. Callers
                    // that pass the result to LoadXml then throw, and end in their own catch.
                    outPutStr = goldTax.BatchUpload(inputXml);
                }
                catch (Exception ex)
                {
                    // The failing envelope is logged before the exception, so the command ID and
                    // its base64 DATA can be matched with the error that follows.
                    Logger.WriteErrLog("inputXml:" + inputXml);
                    Logger.WriteErrLog("接口异常：", ex);
                }
                return outPutStr;
            }
        }
       
        /// <summary>
        /// 转换发票种类
        /// </summary>
        /// <param name="invoiceType"></param>
        /// <returns></returns>
        private int ConvertNewInvoiceType(string invoiceType)
        {
            // Any code not listed maps to 0, the same device kind as "004".
            if (invoiceType == "004")
            {
                return 0;
            }
            else if (invoiceType == "007")
            {
                return 2;
            }
            else if (invoiceType == "025")
            {
                // Each listed front-end code maps to a device kind that RevortInvoiceType maps
                // back; for example "025" becomes 41 and 41 comes back as "025". An unlisted code
                // such as "999" becomes 0, and 0 comes back as "004", so only listed codes survive
                // the round trip.
                return 41;
            }
            else if (invoiceType == "026")
            {
                return 51;
            }
            else if (invoiceType == "028")
            { return 52;  }
            else if (invoiceType == "005")
            { return 12; }
            else if (invoiceType == "006")
            { return 42; }
            else
            {
                return 0;
            }

        }
        /// <summary>
        /// 还原发票种类
        /// </summary>
        /// <param name="invoiceType"></param>
        /// <returns></returns>
        private string RevortInvoiceType(string invoiceType)
        {
            // The inverse of ConvertNewInvoiceType. An unlisted value passes through unchanged, so
            // front-end codes such as "004" come back as they are.
            if (invoiceType == "0")
            {
                return "004";
            }
            else if (invoiceType == "2")
            {
                return "007";
            }
            else if (invoiceType == "41")
            {
                return "025";
            }
            else if (invoiceType == "51")
            {
                return "026";
            }
            else if (invoiceType == "52")
            {
                return "028";
            }
            else if (invoiceType == "12")
            {
                return "005";
            }
            else if (invoiceType == "42")
            {
                return "006";
            }
            else
            {
                return invoiceType;
            }

        }

        /// <summary>
        /// 特殊票种处理
        /// </summary>
        /// <param name="tspz"></param>
        /// <param name="hsslbs"></param>
        /// <returns></returns>
        private string SpecialInvoice(string tspz, string hsslbs)
        {
            // hsslbs "2" wins over any tspz. An unlisted tspz gives "0000000000".
            if (hsslbs == "2")
            {
                return "0000000020";
            }
            else if (tspz == "02")
            {
                return "0000000060";
            }
            else if (tspz == "08")
            {
                return "0000000090";
            }
            else if (tspz == "16")
            {
                return "0000000016";
            }
            else if (tspz == "12")
            {
                return "0000000012";
            }
            else
            {
                return "0000000000";
            }
        }

        /// <summary>
        /// 备注转换，红字信息表或专票代码号码，前面拼接
        /// </summary>
        /// <param name="fpzl"></param>
        /// <param name="yfpdm"></param>
        /// <param name="yfphm"></param>
        /// <param name="hptzdbh"></param>
        /// <param name="remark"></param>
        /// <returns></returns>
        private string ConvertBZ(string fpzl, string yfpdm, string yfphm, string hptzdbh, string remark)
        {
            // fpzl is the device kind ("0" or "2"), not the front-end code. The notice number is
            // used only for "0", and the original code and number only for "2".
            if (fpzl == "0" && !string.IsNullOrEmpty(hptzdbh))
            {
                remark = "开具红字增值税专用发票信息表编号" + hptzdbh + remark;
            }
            else if (fpzl == "2" && (!string.IsNullOrEmpty(yfpdm) && !string.IsNullOrEmpty(yfphm)))
            {
                remark = "对应正数发票代码:" + yfpdm + "号码:" + yfphm + remark;
            }
            return remark;
        }

        /// <summary>
        /// Sets the motor-vehicle invoice fields on goldTax and sends the goods-code data (command
        /// ID 1100). No goods list is built on this path. An empty msg on return lets
        /// AisinoBusiness go on to OpenAndUpload.
        /// </summary>
        private void ConvertOpenInvoice005Input(UInt32 businessId, string inputJson, string operate, ref string msg)
        {
            // One builder is used twice. It first holds the inner FPXT goods-code document, which
            // is logged and base64-encoded, and is then replaced by a new builder for the
            // FPXT_COM_INPUT envelope.
            StringBuilder strXmlBuilder = new StringBuilder();
            ElectronicReturnInfo returnInfo = new ElectronicReturnInfo();
            returnInfo.data = new ReturnData();
            try
            {
                // Every key read below must be present. SelectToken returns null for a missing
                // key, ToString then throws, and the catch returns the "do not reissue" message.
                JObject jObject = JObject.Parse(inputJson);
                // 客户地址=场地证明信息0普通车1新车
                string cdzmxx = jObject.SelectToken(".pybs").ToString();
                // Only "0" maps to "1". Any other pybs, empty included, maps to "2".
                goldTax.InfoClientAddressPhone = (cdzmxx == "0") ? "1" : "2";
                // The buyer tax code comes from ghfsbh on this path, while the non-vehicle path
                // reads ghdwsbh for the same property. Neither value goes through
                // inputStringRaplce here.
                goldTax.InfoClientTaxCode = jObject.SelectToken(".ghfsbh").ToString();
                goldTax.InfoClientName = jObject.SelectToken(".ghdwmc").ToString();
                goldTax.IDCard = jObject.SelectToken(".sfzhm").ToString();
                goldTax.VehicleKind = jObject.SelectToken(".cllx").ToString();
                goldTax.BrandModel = jObject.SelectToken(".cpxh").ToString();
                goldTax.OriginPlace = jObject.SelectToken(".cd").ToString();
                goldTax.QualityCertificate = jObject.SelectToken(".hgzh").ToString();
                goldTax.ImpCertificateNo = jObject.SelectToken(".jkzmsh").ToString();
                goldTax.CommInspectionNo = jObject.SelectToken(".sjdh").ToString();
                goldTax.EngineNo = jObject.SelectToken(".fdjhm").ToString();
                goldTax.VehicleNo = jObject.SelectToken(".cjhm").ToString();
                goldTax.ManufacturerName = jObject.SelectToken(".scqymc").ToString();
                // jshj must be a non-empty number. double.Parse uses the current culture, so its
                // decimal separator decides how text such as "113.00" is read. Any parse failure
                // lands in the catch with the do-not-reissue message.
                goldTax.AmountTaxTotal = double.Parse(jObject.SelectToken(".jshj").ToString());
                // Seller contact fields come from dh, zh, dz and khyh. Here SellerAddress takes
                // dz; the non-vehicle path instead sets SellerAddress to "1" or "2" from tspz.
                goldTax.SellerPhone = jObject.SelectToken(".dh").ToString();
                goldTax.SellerAccount = jObject.SelectToken(".zh").ToString();
                goldTax.SellerAddress = jObject.SelectToken(".dz").ToString();
                goldTax.SellerBank = jObject.SelectToken(".khyh").ToString();
                var slbs = string.Empty;
                if (!string.IsNullOrEmpty(jObject.SelectToken(".zzssl").ToString()))
                {
                    // zzssl "0.13" gives "13". An empty zzssl leaves slbs empty, and the
                    // Int16.Parse on the next line then throws into the catch.
                    slbs = (Convert.ToDouble(jObject.SelectToken(".zzssl").ToString()) * 100).ToString("0.#");
                }
                // A fractional percent such as "1.5" also makes Int16.Parse throw here. JoinGoods
                // special-cases it, but this motor-vehicle path does not.
                goldTax.InfoTaxRate = Int16.Parse(slbs);
                // dw is read here as Tonnage, although JoinGoods reads the same key name from a
                // goods line as the unit.
                goldTax.Tonnage = jObject.SelectToken(".dw").ToString();
                goldTax.PeopleNo = jObject.SelectToken(".xcrs").ToString();

                //备注需要拼接对应正票发票代码号码
                string remark = string.Empty;
                // Only yfpdm and yfphm feed the remark. No bz is read on this path, so without
                // both values InfoNotes is set to an empty string.
                string yfpdm = jObject.SelectToken(".yfpdm").ToString();
                string yfphm = jObject.SelectToken(".yfphm").ToString();
                if (!string.IsNullOrEmpty(yfpdm) && !string.IsNullOrEmpty(yfphm))
                {
                    remark = "对应正数发票代码:" + yfpdm + "号码:" + yfphm + remark;
                }
                // Only the prefix built above is in remark at this point, so these replacements
                // act on the code and number text.
                remark = remark.Replace("&#x000A;", "\r\n");
                remark = remark.Replace("&nbsp;", " ");
                goldTax.InfoNotes = remark;
                //取值范围0：出口零税率；1：免税；2：不征税；3：普通零税率 
                string lslbs = jObject.SelectToken(".slbs").ToString();//征免类型代码
                string zzstsgl = jObject.SelectToken(".zzstsgl").ToString();//不含税金额所对应的增值税优惠政策类型的管理要求
                string yhzcbs = jObject.SelectToken(".yhzcbs").ToString();//零税率标识
                //增值税特殊管理为空且税率为0
                if (string.IsNullOrEmpty(lslbs) && slbs == "0")
                {
                    // Example: an empty slbs code with a rate of "0" gives "3". If yhzcbs is also
                    // "1", the block below replaces that value from zzstsgl.
                    lslbs = "3";
                }
                //如果使用零税率，根据征免类型代码转换对应的编号
                if (yhzcbs == "1" && !string.IsNullOrEmpty(lslbs))
                {
                    // Only exact text matches count. Once yhzcbs is "1" and lslbs is non-empty,
                    // any other zzstsgl, empty included, gives "3".
                    if (zzstsgl == "免税")
                    {
                        lslbs = "1";
                    }
                    else if (zzstsgl == "出口零税率")
                    {
                        lslbs = "0";
                    }
                    else if (zzstsgl == "不征税")
                    {
                        lslbs = "2";
                    }
                    else
                    {
                        lslbs = "3";
                    }
                }
                strXmlBuilder.Append("<?xml version=\"1.0\" encoding=\"GBK\"?>");
                strXmlBuilder.AppendLine("<FPXT>");
                strXmlBuilder.AppendLine("<INPUT>");
                strXmlBuilder.AppendLine("<GoodsNo>");
                // JoinGoods sends the same fixed GoodsNoVer text, so both paths describe goods
                // codes in one format.
                string goodsNoVer = "32.0";
                strXmlBuilder.Append("<GoodsNoVer>").Append(goodsNoVer).AppendLine("</GoodsNoVer>");
                // spbm and zxbm are read from the top level of the vehicle request, not from a
                // goods line. Their values are appended as element text as they are.
                strXmlBuilder.Append("<GoodsTaxNo>").Append(jObject.SelectToken(".spbm").ToString()).AppendLine("</GoodsTaxNo>");
                strXmlBuilder.Append("<TaxPre>").Append(yhzcbs).AppendLine("</TaxPre>");
                strXmlBuilder.Append("<TaxPreCon>").Append(zzstsgl).AppendLine("</TaxPreCon>");
                strXmlBuilder.Append("<ZeroTax>").Append(lslbs).AppendLine("</ZeroTax>");
                strXmlBuilder.Append("<CropGoodsNo>").Append(jObject.SelectToken(".zxbm").ToString()).AppendLine("</CropGoodsNo>");
                strXmlBuilder.Append("<TaxDeduction>").Append("").AppendLine("</TaxDeduction>");
                strXmlBuilder.AppendLine("</GoodsNo>");
                strXmlBuilder.AppendLine("</INPUT>");
                strXmlBuilder.AppendLine("</FPXT>");
                Logger.WriteLog(strXmlBuilder.ToString(), "Log");
                // The inner FPXT document is GBK-encoded, base64-encoded, and placed in DATA of
                // the FPXT_COM_INPUT envelope. Every device command in this class is sent in this
                // shape.
                var dataStr = ConvertToBase64(strXmlBuilder.ToString());
                strXmlBuilder = new StringBuilder();
                strXmlBuilder.Append("<?xml version=\"1.0\" encoding=\"GBK\"?>");
                strXmlBuilder.AppendLine("<FPXT_COM_INPUT>");
                // The envelope ID 1100 is the one JoinGoods uses for every goods line, so the
                // vehicle path and the goods-list path send the same command shape.
                strXmlBuilder.Append("<ID>").Append("1100").AppendLine("</ID>");
                strXmlBuilder.Append("<DATA>").Append(dataStr).AppendLine("</DATA>");
                strXmlBuilder.AppendLine("</FPXT_COM_INPUT>");
                Logger.WriteLog("加密后报文：" + strXmlBuilder.ToString(), "Log");
                // The reply is loaded as XML. An empty reply from a failed BatchUpload throws in
                // LoadXml and ends in the catch below, which sets the do-not-reissue message and
                // stops the issue.
                var output = BatchUpload(businessId, strXmlBuilder.ToString());
                XmlDocument xmlInput = new XmlDocument();
                xmlInput.LoadXml(output);
                string retCode = XmlUtil.getNodeText(xmlInput, "//FPXT_COM_OUTPUT/CODE");
                string retMsg = XmlUtil.getNodeText(xmlInput, "//FPXT_COM_OUTPUT/MESS");
                // Only "0000" counts as success. Any other code puts the device message into msg,
                // and the caller then returns it instead of issuing.
                if (retCode != "0000")
                {
                    Logger.WriteLog("机动车商品信息上传失败，retCode：" + retCode + ",retMsg:" + retMsg, "Log");
                    msg = retMsg;
                }
            }
            catch (Exception ex)
            {
                Logger.WriteErrLog("机动车发票开具，转换开具结果报文报错："+ex.ToString());
                // The failure message tells the operator not to reissue, so that a second invoice
                // is not opened for the same sale.
                msg = "机动车发票开具，请联系管理员。请勿继续开票，避免开具重复发票。";
                returnInfo.msg = msg;
                returnInfo.result = "false";
            }
        }
        /// <summary>
        /// base64解码，结果GBK编码
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        private string DecodeBase64(string code)
        {
            string decodeStr = "";
            // FromBase64String runs outside the try, so invalid base64 throws to the caller. Only
            // a decoding failure falls back to returning the input as is.
            byte[] bytes = Convert.FromBase64String(code);
            try
            {
                // On .NET Framework the name "GB2312" resolves to code page 936, matching the GBK
                // declared in the XML headers.
                decodeStr = Encoding.GetEncoding("GB2312").GetString(bytes);
            }
            catch
            {
                decodeStr = code;
            }
            return decodeStr;
        }
        /// <summary>
        /// GBK编码后的base64编码
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        private string ConvertToBase64(string data)
        {
            // Encodes with the same code page that DecodeBase64 reads, so a round trip restores
            // the text.
            return Convert.ToBase64String(Encoding.GetEncoding("GB2312").GetBytes(data));
        }

        /// <summary>
        /// 创建文件夹
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="msg"></param>
        private void CreateFile(string fileName, string msg, string taxNo)
        {
            try
            {
                // GetPath caches the install folder in the static filePath. The registry is read
                // only while filePath is empty.
                filePath = GetPath();
                // If GetPath returned null, the DirectoryInfo constructor throws and the catch
                // logs it, so no file is written and the invoice conversion still goes on.
                DirectoryInfo folder = new DirectoryInfo(filePath);
                // GetDirectories with no arguments lists only the direct subfolders of the install
                // folder. Nested folders are never searched for the taxNo and extNo match.
                var DirectorInfos = folder.GetDirectories().ToList();
                DirectorInfos.ForEach(o => { 

                    // Writes into every subfolder whose name contains taxNo and whose part after
                    // the first '.' equals extNo; for example, with taxNo "ABC" and extNo "0",
                    // folder "ABC.0" matches. A folder name without '.' makes Split(...)[1] throw.
                    // The catch logs it, and the remaining folders are skipped.
                    if (o.Name.Contains(taxNo) && o.Name.Split('.')[1] == extNo) 
                    {
                        // FileMode.Create overwrites an existing file. StreamWriter with no
                        // encoding argument writes UTF-8 without a BOM.
                        var fs = new FileStream(Path.Combine(o.FullName, fileName), FileMode.Create, FileAccess.Write);
                        var sw = new StreamWriter(fs);
                        sw.Write(msg);
                        // Closing the StreamWriter flushes its buffer into fs and closes fs, so
                        // msg reaches the file before the explicit fs.Close().
                        sw.Close();
                        fs.Close();
                    }
                });
            }
            catch (Exception ex)
            { 
                // A failure only reaches the log. The calling invoice conversion goes on building
                // the invoice whether or not CHYY.txt was written.
                Logger.WriteErrLog(fileName + "创建异常：", ex);
            }
        }
        /// <summary>
        /// 更换中文符号。防止报文部分符号转义
        /// </summary>
        /// <param name="inputString"></param>
        /// <returns></returns>
        private string inputStringRaplce(string inputString)
        {
            // Turns the escaped newline entity into CRLF and &nbsp; into a space. Any other entity
            // is left as is.
            inputString = inputString.Replace("&#x000A;", "\r\n");
            inputString = inputString.Replace("&nbsp;", " ");
            return inputString;
        }

        /// <summary>
        /// 拼接明细
        /// </summary>
        /// <param name="businessId"></param>
        /// <param name="item"></param>
        ///<param name="kcje"></param>
        ///<param name="msg"></param>
        private void JoinGoods(UInt32 businessId, JToken item, ref string kcje, ref string msg)
        {
            // kcje is passed back by ref and overwritten for every line. After the caller's loop
            // it holds only the last line's kcje.
            kcje = ((JObject)item).SelectToken(".kcje").ToString();
            // fphxz picks the branch below. "2" records the line for a later discount lookup and
            // uses spmc, "1" names the line after its discount rate, and any other value uses
            // spmc.
            string fphxz = ((JObject)item).SelectToken(".fphxz").ToString();
            string spbm = ((JObject)item).SelectToken(".spbm").ToString();
            string amount = ((JObject)item).SelectToken(".je").ToString();
            string hsbz = ((JObject)item).SelectToken(".hsbz").ToString();
            string price = ((JObject)item).SelectToken(".dj").ToString();
            var slbs = string.Empty;
            if (!string.IsNullOrEmpty(((JObject)item).SelectToken(".sl").ToString()))
            {
                // Format "0.#" keeps at most one decimal and drops a trailing zero. "0.13" times
                // 100 becomes "13", and "0.015" times 100 becomes "1.5". An empty sl leaves slbs
                // empty.
                slbs = (Convert.ToDouble(((JObject)item).SelectToken(".sl").ToString()) * 100).ToString("0.#");
            }
            // se and je must be non-empty numbers. double.Parse throws on empty text.
            goldTax.ListTaxAmount = double.Parse(((JObject)item).SelectToken(".se").ToString());
            // ListTaxAmount and ListAmount are set for every kind of line before the branch, so a
            // discount line carries its own je and se just as a normal line does.
            goldTax.ListAmount = double.Parse(amount);
            if (fphxz == "2")
            {
                // Nothing in this class clears beDiscountedDic. It grows across invoices for the
                // life of the process, and a discount lookup also sees entries added by earlier
                // invoices' lines with fphxz "2".
                var dis = new Dictionary<string, string>();
                dis.Add("spbm", spbm);
                dis.Add("je", amount);
                beDiscountedDic.Add(dis);
                // The discounted line keeps its own goods name, passed through inputStringRaplce.
                // Only the discount line gets a generated name.
                goldTax.ListGoodsName = inputStringRaplce(((JObject)item).SelectToken(".spmc").ToString());
            }
            else if (fphxz == "1")
            {
                var zkl = 0.0;
                // The discounted line (fphxz "2") must be handled before its discount line (fphxz
                // "1"), because the lookup reads entries added by earlier calls. Matching is by
                // spbm only. With no earlier entry for this spbm, zkl stays 0 and the name becomes
                // "折扣(0%)".
                beDiscountedDic.ToList().ForEach(o =>
                {
                    if (o["spbm"] == spbm)
                    {
                        // Discount rate = |discount je / discounted je|. For example, a discounted
                        // line with je "100" and its discount line with je "-10" give 0.1. ForEach
                        // visits every entry, so when several share the spbm, the last one decides
                        // the rate.
                        zkl = double.Parse(amount) / double.Parse(o["je"]);
                        zkl = zkl > 0 ? zkl : -zkl;
                    }
                });
                // double.ToString() with no format prints up to 15 significant digits on .NET
                // Framework, so 0.1 * 100 shows as "10" and the name reads "折扣(10%)".
                goldTax.ListGoodsName = "折扣(" + (zkl * 100).ToString() + "%)";
            }
            else
            {
                goldTax.ListGoodsName = inputStringRaplce(((JObject)item).SelectToken(".spmc").ToString());
            }
            goldTax.ListTaxItem = ((JObject)item).SelectToken(".spsm").ToString();
            goldTax.ListStandard = inputStringRaplce(((JObject)item).SelectToken(".ggxh").ToString());
            goldTax.ListUnit = inputStringRaplce(((JObject)item).SelectToken(".dw").ToString());
            var quantity = ((JObject)item).SelectToken(".spsl").ToString();
            // An empty quantity or unit price is sent as 0 rather than failing.
            goldTax.ListNumber = string.IsNullOrEmpty(quantity) ? 0 : double.Parse(quantity);
            goldTax.ListPrice = string.IsNullOrEmpty(price) ? 0 : double.Parse(price);
            // InfoTaxRate is the rate in percent as Int16; for example, sl "0.13" becomes 13. The
            // 1.5% rate ("0.015" becomes "1.5") cannot parse as Int16, so it is sent as 150. Any
            // other fractional percent, or an empty sl, makes Int16.Parse throw.
            goldTax.InfoTaxRate = slbs == "1.5" ? (Int16)150 : Int16.Parse(slbs);
            // JoinGoods has no try of its own. A parse failure here, such as an empty hsbz or a
            // fractional rate, propagates to ConvertOpenInvoiceInput, whose catch sets "开具报文转换异常"
            // and stops the issue.
            goldTax.ListPriceKind = Int16.Parse(hsbz);

             // This is the same zero-rate remapping as the motor-vehicle path, applied to this
             // line's slbs, zzstsgl and yhzcbs. For example, a line with sl "0" and an empty slbs
             // sends ZeroTax "3".
             string lslbs = ((JObject)item).SelectToken(".slbs").ToString();
            string zzstsgl = ((JObject)item).SelectToken(".zzstsgl").ToString();
            string yhzcbs = ((JObject)item).SelectToken(".yhzcbs").ToString();
            if (string.IsNullOrEmpty(lslbs) && slbs == "0")
            {
                lslbs = "3";
            }
            //如果使用零税率，根据征免类型代码转换对应的编号
            if (yhzcbs == "1" && !string.IsNullOrEmpty(lslbs))
            {
                if (zzstsgl == "免税")
                {
                    lslbs = "1";
                }
                else if (zzstsgl == "出口零税率")
                {
                    lslbs = "0";
                }
                else if (zzstsgl == "不征税")
                {
                    lslbs = "2";
                }
                else
                {
                    lslbs = "3";
                }
            }
            StringBuilder strXmlBuilder = new StringBuilder();
            strXmlBuilder.Append("<?xml version=\"1.0\" encoding=\"GBK\"?>");
            strXmlBuilder.AppendLine("<FPXT>");
            strXmlBuilder.AppendLine("<INPUT>");
            strXmlBuilder.AppendLine("<GoodsNo>");
            string goodsNoVer = "32.0";
            strXmlBuilder.Append("<GoodsNoVer>").Append(goodsNoVer).AppendLine("</GoodsNoVer>");
            strXmlBuilder.Append("<GoodsTaxNo>").Append(spbm).AppendLine("</GoodsTaxNo>");
            strXmlBuilder.Append("<TaxPre>").Append(yhzcbs).AppendLine("</TaxPre>");
            strXmlBuilder.Append("<TaxPreCon>").Append(zzstsgl).AppendLine("</TaxPreCon>");
            strXmlBuilder.Append("<ZeroTax>").Append(lslbs).AppendLine("</ZeroTax>");
            // zxbm and kcje are read from this line, so each line sends its own CropGoodsNo and
            // TaxDeduction in its goods-code command.
            strXmlBuilder.Append("<CropGoodsNo>").Append(((JObject)item).SelectToken(".zxbm").ToString()).AppendLine("</CropGoodsNo>");
            // Unlike the motor-vehicle path, TaxDeduction carries this line's kcje.
            strXmlBuilder.Append("<TaxDeduction>").Append(((JObject)item).SelectToken(".kcje").ToString()).AppendLine("</TaxDeduction>");
            strXmlBuilder.AppendLine("</GoodsNo>");
            strXmlBuilder.AppendLine("</INPUT>");
            strXmlBuilder.AppendLine("</FPXT>");
            Logger.WriteLog(strXmlBuilder.ToString(), "Log");
            var dataStr = ConvertToBase64(strXmlBuilder.ToString());
            strXmlBuilder = new StringBuilder();
            strXmlBuilder.Append("<?xml version=\"1.0\" encoding=\"GBK\"?>");
            strXmlBuilder.AppendLine("<FPXT_COM_INPUT>");
            strXmlBuilder.Append("<ID>").Append("1100").AppendLine("</ID>");
            strXmlBuilder.Append("<DATA>").Append(dataStr).AppendLine("</DATA>");
            strXmlBuilder.AppendLine("</FPXT_COM_INPUT>");
            Logger.WriteLog("加密后报文：" + strXmlBuilder.ToString(), "Log");

            // One goods-code command is sent per line, before that line is added with AddInvList.
            // An invoice with three lines therefore makes three BatchUpload calls, each waiting
            // for lockerObj in turn.
            var output = BatchUpload(businessId, strXmlBuilder.ToString());
            XmlDocument xmlInput = new XmlDocument();
            // An empty reply makes LoadXml throw. The exception leaves JoinGoods before AddInvList
            // and ends in ConvertOpenInvoiceInput's catch.
            xmlInput.LoadXml(output);
            string retCode = XmlUtil.getNodeText(xmlInput, "//FPXT_COM_OUTPUT/CODE");
            string retMsg = XmlUtil.getNodeText(xmlInput, "//FPXT_COM_OUTPUT/MESS");
            // A failed upload only sets msg. The caller stops on the non-empty msg, so the invoice
            // is never issued.
            if (retCode != "0000")
            {
                // After a non-"0000" reply, AddInvList below still runs for this line. The
                // caller's loop checks msg only after JoinGoods returns.
                msg = retMsg;
            }
            // Called last, after every List* property and InfoTaxRate for this line has been set.
            goldTax.AddInvList();
        }

        /// <summary>
        /// 普通车上传解析
        /// </summary>
        /// <param name="bussinessId"></param>
        /// <param name="inputJson"></param>
        /// <param name="fplxdm"></param>
        /// <param name="retMsg"></param>
        private void ConvertOpenInvoiceInput(UInt32 bussinessId, string inputJson, string operate, ref string fplxdm, ref string retMsg)
        {
            ElectronicReturnInfo returnInfo = new ElectronicReturnInfo();
            returnInfo.data = new ReturnData();
            try
            {
                JObject jObject = JObject.Parse(inputJson);
                // fplxdm goes back by ref and later reaches OpenAndUpload. There it is echoed as
                // data.fplxdm and decides whether skm and jym are filled.
                fplxdm = jObject.SelectToken(".fplxdm").ToString();
                // Clears the invoice header before any field is set. InfoKind is set next, before
                // the 006/005 checks.
                goldTax.InvInfoInit();
                //发票类型转换
                goldTax.InfoKind = Int16.Parse(ConvertNewInvoiceType(fplxdm).ToString());
                // "006" is refused with a message, so AisinoBusiness returns before any issue
                // call.
                if (fplxdm == "006")
                {
                    retMsg = "暂不支持二手车开具";
                    return;
                }
                // "005" fills only the motor-vehicle fields and returns. No goods list or remark
                // from below is built for it.
                if (fplxdm == "005")
                {
                    ConvertOpenInvoice005Input(bussinessId, inputJson, operate, ref retMsg);
                    return;
                }

                string tspz = jObject.SelectToken(".tspz").ToString();
                // tspz "01" and "02" set SellerAddress to "1" and "2". Any other tspz leaves it
                // unset.
                if (tspz == "01")
                {
                    goldTax.SellerAddress = "1";
                }
                else if (tspz == "02")
                {
                    goldTax.SellerAddress = "2";
                }
                // Name, bank-account and address-phone texts go through inputStringRaplce. The
                // buyer tax code on the next line is taken as it is.
                goldTax.InfoClientName = inputStringRaplce(jObject.SelectToken(".ghdwmc").ToString());
                goldTax.InfoClientTaxCode = jObject.SelectToken(".ghdwsbh").ToString();
                goldTax.InfoClientBankAccount = inputStringRaplce(jObject.SelectToken(".ghdwyhzh").ToString());
                goldTax.InfoClientAddressPhone = inputStringRaplce(jObject.SelectToken(".ghdwdzdh").ToString());
                goldTax.InfoSellerBankAccount = inputStringRaplce(jObject.SelectToken(".xhdwyhzh").ToString());
                goldTax.InfoSellerAddressPhone = inputStringRaplce(jObject.SelectToken(".xhdwdzdh").ToString());
                string taxRate = jObject.SelectToken(".zhsl").ToString();
                // Percent as Int16. "0.13" gives 13, and the cast drops any fraction. Empty gives
                // 0.
                goldTax.InfoTaxRate = string.IsNullOrEmpty(taxRate) ? (Int16)0 : (Int16)(100 * double.Parse(taxRate));
                // kpr, fhr and skr fill InfoInvoicer, InfoChecker and InfoCashier as read, with no
                // inputStringRaplce.
                goldTax.InfoInvoicer = jObject.SelectToken(".kpr").ToString();
                goldTax.InfoChecker = jObject.SelectToken(".fhr").ToString();
                goldTax.InfoCashier = jObject.SelectToken(".skr").ToString();
                 

                // queueId is sent as the bill number.
                goldTax.InfoBillNumber = jObject.SelectToken(".queueId").ToString();
                //备注需要拼接对应正票发票代码号码
                string yfpdm = jObject.SelectToken(".yfpdm").ToString();
                string yfphm = jObject.SelectToken(".yfphm").ToString();
                string chyy = jObject.SelectToken(".hcyy").ToString();//异常凭证说明内容
                // The note text is written to CHYY.txt in the install folder before the issue
                // call.
                if (!string.IsNullOrEmpty(chyy))
                {
                    // CreateFile is given the static taxNo from InitializeV3 and writes only into
                    // install subfolders whose names contain it and whose suffix matches extNo.
                    CreateFile("CHYY.txt", chyy, taxNo);
                }
                // qdbz drives two choices below. "1" sets the placeholder InfoListName and reads
                // qdxm. "0" reads fyxm and leaves InfoListName unset here. Any other value reads
                // qdxm without the placeholder.
                var qdbz = jObject.SelectToken(".qdbz").ToString();
                // Only "1" sets the list placeholder name. The goods themselves come from qdxm
                // below.
                if (qdbz == "1")
                {
                    goldTax.InfoListName = "(详见销货清单)";
                }
                JToken[] jTokenAttach = null;
                // Only qdbz "0" reads fyxm. Every other value, "1" included, reads qdxm. The
                // chosen key must exist, because ToArray on a missing token throws and ends in the
                // catch below.
                if (qdbz== "0"){
                    jTokenAttach= jObject.SelectToken(".fyxm").ToArray();
                }
                else
                {
                     jTokenAttach = jObject.SelectToken(".qdxm").ToArray();
                }
                string qcje = string.Empty;
                // The goods list is cleared and re-initialized before any line is added, so lines
                // from an earlier invoice do not carry over.
                goldTax.ClearInvList();
                goldTax.InvListInit();
                if (jTokenAttach != null && jTokenAttach.Count() > 0)
                {

                    // Only the first element of the chosen array is read. All lines must sit under
                    // its "group".
                    var jTokenGroup = jTokenAttach[0].SelectToken(".group").ToArray();

                    // ToArray never returns null, so only the count matters here. A missing group
                    // throws on the line above and ends in the catch.
                    if (jTokenGroup != null && jTokenGroup.Count() > 0)
                    {
                        // Lines are handed to JoinGoods in array order. A discounted line must
                        // therefore come before its discount line in the group array for the rate
                        // lookup to find it.
                        foreach (var item in jTokenGroup)
                        {
                            // retMsg is shared with JoinGoods. The first line whose goods-code
                            // upload does not return "0000" stops the loop, and AisinoBusiness
                            // then returns that message without issuing.
                            JoinGoods(bussinessId, item, ref qcje, ref retMsg);
                            if (!string.IsNullOrEmpty(retMsg))
                            {
                                returnInfo.msg = retMsg;
                                returnInfo.result = "false";
                                return;
                            }
                        }
                    }
                }
                // Remark precedence: a red-letter notice number (tzdbh) wins over the original
                // invoice code and number, and those win over a bare deduction amount. With tzdbh
                // "N1", bz "abc" and a non-empty qcje, the result is "差额征税。开具红字增值税专用发票信息表编号N1abc".
                // With neither tzdbh nor yfpdm/yfphm, and qcje "50.00", the result is
                // "差额征税：50.00。abc".
                string remark = inputStringRaplce(jObject.SelectToken(".bz").ToString());
                if (!string.IsNullOrEmpty(jObject.SelectToken(".tzdbh").ToString()))
                {
                    remark = "开具红字增值税专用发票信息表编号" + jObject.SelectToken(".tzdbh").ToString() + remark;
                    if (!string.IsNullOrEmpty(qcje))
                    {
                        remark = "差额征税。" + remark;
                    }
                }
                else if (!string.IsNullOrEmpty(yfpdm) && !string.IsNullOrEmpty(yfphm))
                {
                    remark = "对应正数发票代码:" + yfpdm + "号码:" + yfphm + remark;
                    if (!string.IsNullOrEmpty(qcje))
                    {
                        remark = "差额征税。" + remark;
                    }
                }
                else if (!string.IsNullOrEmpty(qcje))
                {
                    remark = "差额征税：" + qcje + "。" + remark;

                }
                // The remark is set after the goods loop because it depends on qcje, which is
                // known only once JoinGoods has run for every line.
                goldTax.InfoNotes = remark;
            }
            catch (Exception ex)
            {
                // Any exception lands here with one fixed message, including those thrown inside
                // JoinGoods or CreateFile's caller path. AisinoBusiness sees the non-empty retMsg
                // and returns it without calling OpenAndUpload.
                Logger.WriteErrLog("开具报文转换异常：", ex);
                retMsg = "开具报文转换异常";
                returnInfo.msg = retMsg;
                returnInfo.result = "false";
            }

        }

        /// <summary>
        /// 开具完成后上传
        /// </summary>
        /// <param name="bussinessId"></param>
        /// <returns></returns>
        private string OpenAndUpload(UInt32 bussinessId, string operate, string fplxdm)
        {
            Int16 retCode = 0;
            string fpdm = string.Empty;
            string fphm = string.Empty;
            ElectronicReturnInfo returnInfo = new ElectronicReturnInfo();
            returnInfo.data = new ReturnData();
            // msg starts empty. Operate also resets it before the device call, so after a non-4011
            // result it holds only the message from this issue attempt.
            String msg = string.Empty;
            try
            {
                // Set before every issue call, along with the fields filled by
                // ConvertOpenInvoiceInput.
                goldTax.CheckEWM = 0;
                // Operate takes lockerObj, so the issue call waits for any goods-code command, or
                // any background upload from an earlier issue, that still holds it.
                Operate(bussinessId, ref retCode, ref msg);
                // 4011 is the only RetCode treated as a successful issue. Any other code skips
                // this block and falls through to the failure reply at the end, carrying the
                // device message.
                if (retCode == 4011)
                {
                    fpdm = string.Empty;
                    fphm = string.Empty;
                    returnInfo.result = "true";
                    // fplxdm is the front-end code read by ConvertOpenInvoiceInput, such as "026",
                    // not the device kind stored in InfoKind.
                    returnInfo.data.fplxdm = fplxdm;
                    // Same 8-digit padding: 123 becomes "00000123". The code (fpdm) is returned as
                    // the device gives it.
                    fphm = goldTax.InfoNumber.ToString().PadLeft(8, '0');
                    fpdm = goldTax.InfoTypeCode;
                    returnInfo.data.fphm = fphm;
                    returnInfo.data.fpdm = fpdm;
                    // The format gives a 14-digit local timestamp on a 24-hour clock, with no
                    // separators.
                    returnInfo.data.kprq = goldTax.InfoDate.ToString("yyyyMMddHHmmss");
                    // hjje is the total including tax: amount plus tax.
                    returnInfo.data.hjje = goldTax.InfoAmount + goldTax.InfoTaxAmount;
                    // Motor-vehicle invoices ("005") carry no cipher text (skm) or check code
                    // (jym) in the reply.
                    if (fplxdm != "005")
                    {
                        returnInfo.data.skm = goldTax.Cipher;
                        returnInfo.data.jym = goldTax.CheckCode;
                    }
                    // The upload runs on a pool thread and is not awaited. The reply below is
                    // returned as soon as the issue succeeds. An upload failure or exception only
                    // reaches the log and never changes the result the caller sees. It keeps this
                    // request's card object, and waits for the device like Operate does.
                    GoldTax uploadTax = goldTax;
                    Task.Factory.StartNew(() =>
                    {
                        try
                        {
                            lock (lockerObj)
                            {
                                Logger.WriteLog("发票上传开始", "Log");
                                uploadTax.UploadInvoice();
                                Logger.WriteLog("发票上传结束,code:" + uploadTax.RetCode + ",msg:" + uploadTax.RetMsg, "Log");
                            }
                        }
                        catch (Exception ex)
                        {
                            Logger.WriteErrLog("上传异常：", ex);
                        }
                    });
                    // Returned while the background upload may still be running.
                    return JsonConvert.SerializeObject(returnInfo);
                }
            }
            catch (Exception ex)
            {
                // Operate catches device exceptions itself, so this catch is reached by failures
                // outside it, such as setting CheckEWM or reading the result properties after a
                // 4011.
                Logger.WriteErrLog("开具报文转换异常：", ex);
                returnInfo.msg = "开具报文转换异常";
                returnInfo.result = "false";
                return JsonConvert.SerializeObject(returnInfo);
            }
            // Reached for every RetCode other than 4011, with the device message as msg.
            returnInfo.msg = msg;
            returnInfo.result = "false";
            return JsonConvert.SerializeObject(returnInfo);
        }
        /// <summary>
        /// 查询发票代码号码
        /// </summary>
        /// <param name="inputJson"></param>
        /// <returns></returns>
        private string ConvertSearchInvoiceNumInput(UInt32 businessId, string inputJson)
        {
            SearchInvoiceModel invoiceOutput = new SearchInvoiceModel();
            invoiceOutput.data = new Data();
            Int16 retCode = 0;
            string retMsg = string.Empty;
            try
            {
                Logger.WriteErrLog("号码代码：" + inputJson);
                JObject jObject = JObject.Parse(inputJson);
                //发票类型
                string fplxdm = jObject.SelectToken(".fplxdm").ToString();
                //发票类型转换
                goldTax.InfoKind = Int16.Parse(ConvertNewInvoiceType(fplxdm).ToString());
                // Only InfoKind is set before the query. The GoldTax instance was created for this
                // request, so no property from an earlier request carries over.
                Operate(businessId, ref retCode, ref retMsg);
                // 3011 is the only success code. The same path serves SearchInvoice and
                // RemainInvoice, which differ only in the businessId passed to Operate.
                if (retCode == 3011)
                {
                    // fplxdm here is already the front-end code, so RevortInvoiceType returns it
                    // unchanged; for example, "004" stays "004".
                    invoiceOutput.data.fplxdm = RevortInvoiceType(fplxdm);
                    invoiceOutput.data.fpdm = goldTax.InfoTypeCode;
                    // Invoice numbers are padded to 8 digits. 123 becomes "00000123".
                    invoiceOutput.data.fphm = goldTax.InfoNumber.ToString().PadLeft(8, '0');
                    // InvStock is read on every 3011 reply, whichever of the two query ids was
                    // used. It is returned as text in count, next to the code and padded number.
                    invoiceOutput.data.count = goldTax.InvStock.ToString();
                    invoiceOutput.ret = "0";
                    invoiceOutput.result = "true";
                }
                else
                {
                    // returnCode is set only on the failure and exception paths. A success reply
                    // leaves it as SearchInvoiceModel constructs it.
                    invoiceOutput.ret = "-1";
                    invoiceOutput.msg = retMsg;
                    invoiceOutput.result = "false";
                    invoiceOutput.returnCode = "-1";
                }
            }
            catch (Exception ex)
            {
                Logger.WriteErrLog("获取当前号码代码报文解析异常:", ex);
                invoiceOutput.msg = "获取当前号码代码报文解析异常";
                invoiceOutput.result = "false";
                invoiceOutput.ret = "-1";
                invoiceOutput.returnCode = "-1";
            }
            return JsonConvert.SerializeObject(invoiceOutput);
        }
        /// <summary>
        /// 打印
        /// </summary>
        /// <param name="inputJson"></param>
        /// <returns></returns>
        private string ConvertPrintInvoiceInput(UInt32 businessId, string inputJson, bool isQD = false)
        {
            // No path in this method sets data, so every reply carries only ret, result and msg.
            SearchInvoiceModel invoiceOutput = new SearchInvoiceModel();
            try
            {
                // Backslashes are doubled before parsing, so a printer share path such as
                // \\host\printer parses as literal text rather than as JSON escapes.
                inputJson = inputJson.Replace("\\", "\\\\");
                JObject jObject = JObject.Parse(inputJson);
                // type is the front-end kind code. It is converted with ConvertNewInvoiceType only
                // after the printer settings have been accepted.
                string type = jObject.SelectToken(".type").ToString();
                // printName is copied into DYJMC unescaped. Thanks to the earlier backslash
                // doubling, a name with backslashes reaches the XML with single backslashes.
                string printName = jObject.SelectToken(".printName").ToString();
                // isQD (PrintInvoiceBill) sets GoodsListFlag to 1 so that the list is printed. The
                // plain invoice print uses 0.
                string goodsListFlag = isQD ? "1" : "0";
                // left and top are copied into the settings XML as text without parsing, so any
                // value accepted by the device passes through unchanged.
                string left = jObject.SelectToken(".left").ToString();
                string top = jObject.SelectToken(".top").ToString();
                var strXmlBuilder = new StringBuilder();
                strXmlBuilder.AppendLine("<?xml version=\"1.0\" encoding=\"GBK\"?>");
                strXmlBuilder.AppendLine("<FPXF>");
                strXmlBuilder.AppendLine("<DATA>");
                strXmlBuilder.Append("<DYJMC>").Append(printName).AppendLine("</DYJMC>");
                strXmlBuilder.Append("<QDDYFS>").Append("1").AppendLine("</QDDYFS>");
                strXmlBuilder.Append("<LEFT>").Append(left).AppendLine("</LEFT>");
                strXmlBuilder.Append("<TOP>").Append(top).AppendLine("</TOP>");
                strXmlBuilder.AppendLine("</DATA>");
                strXmlBuilder.AppendLine("</FPXF>");
                Logger.WriteLog("打印参数：" + strXmlBuilder.ToString(), "Log");
                var dataStr = ConvertToBase64(strXmlBuilder.ToString());
                strXmlBuilder = new StringBuilder();
                strXmlBuilder.AppendLine("<?xml version=\"1.0\" encoding=\"GBK\"?>");
                strXmlBuilder.AppendLine("<FPXT_COM_INPUT>");
                // Command 0600 goes through BatchUpload, and the print goes through Operate. Both
                // take lockerObj, but the lock is released between the two calls, so another
                // command can run in between.
                strXmlBuilder.Append("<ID>").Append("0600").AppendLine("</ID>");
                strXmlBuilder.Append("<DATA>").Append(dataStr).AppendLine("</DATA>");
                strXmlBuilder.AppendLine("</FPXT_COM_INPUT>");
                Logger.WriteLog("设置打印参数：" + strXmlBuilder.ToString(), "Log");
                var retOutput = BatchUpload(businessId, strXmlBuilder.ToString());
                XmlDocument xmlOutput = new XmlDocument();
                // An empty reply from a failed BatchUpload throws here. The caller then gets the
                // exception text from the catch instead of a device message.
                xmlOutput.LoadXml(retOutput);
                string retCode = XmlUtil.getNodeText(xmlOutput, "//FPXT_COM_OUTPUT/CODE");
                string retMsg = XmlUtil.getNodeText(xmlOutput, "//FPXT_COM_OUTPUT/MESS");
                // Printer settings (command 0600) must succeed before the print call. On any code
                // other than "0000", the print is not attempted.
                if (retCode != "0000")
                {
                    invoiceOutput.msg = retMsg;
                    invoiceOutput.result = "false";
                    invoiceOutput.ret = "-1";
                    return JsonConvert.SerializeObject(invoiceOutput);
                }

                //打印发票
                //发票类型
                //0增值税专用发票，2增值税普通发票
                Int32 fplxdm = ConvertNewInvoiceType(type);
                //发票代码
                string fpdm = jObject.SelectToken(".fpdm").ToString();
                //发票号码
                string fphm = jObject.SelectToken(".fphm").ToString();
                // Int16.Parse of the int's text yields the same number; for example kind 2 becomes
                // "2" and then 2. Any listed kind fits in Int16.
                goldTax.InfoKind = Int16.Parse(fplxdm.ToString());
                goldTax.InfoTypeCode = fpdm;
                // Int32.Parse drops leading zeros. "00001234" is sent as 1234.
                goldTax.InfoNumber = Int32.Parse(fphm);
                goldTax.GoodsListFlag = Int16.Parse(goodsListFlag);
                // 0 keeps the print from opening a printer dialog.
                goldTax.InfoShowPrtDlg = 0;
                Int16 code = 0;
                // retMsg is reused. It held the 0600 MESS text, and Operate resets it to empty
                // before filling it with the print result.
                Operate(businessId, ref code, ref retMsg);
                // 5011 is the only code treated as printed.
                if (code != 5011)
                {
                    invoiceOutput.msg = retMsg;
                    invoiceOutput.result = "false";
                    invoiceOutput.ret = "-1";
                    return JsonConvert.SerializeObject(invoiceOutput);
                }
                else
                {
                    invoiceOutput.ret = "0";
                    invoiceOutput.result = "true";
                    return JsonConvert.SerializeObject(invoiceOutput);
                }
            }
            catch (Exception ex)
            {
                Logger.WriteErrLog("打印异常：", ex);
                // The full exception text, stack trace included, goes back to the caller as msg.
                invoiceOutput.msg = ex.ToString();
                invoiceOutput.result = "false";
                invoiceOutput.ret = "-1";
                return JsonConvert.SerializeObject(invoiceOutput);
            }
        }
        /// <summary>
        /// 作废转换
        /// </summary>
        /// <param name="businessId"></param>
        /// <param name="inputJson"></param>
        /// <returns></returns>
        public string ConvertInvoiceInvalidInput(UInt32 businessId, string inputJson)
        {
            ElectronicReturnInfo returnInfo = new ElectronicReturnInfo();
            returnInfo.data = new ReturnData();
            Int16 retCode = 0;
            string retMsg = string.Empty;
            try
            {
                // Backslashes are doubled before parsing, as in the print request.
                inputJson = inputJson.Replace("\\", "\\\\");
                JObject jObject = JObject.Parse(inputJson);
                //发票类型
                string type = jObject.SelectToken(".type").ToString();
                //发票类型转换
                //0增值税专用发票，2增值税普通发票
                Int32 fplxdm = ConvertNewInvoiceType(type);
                //发票代码
                string fpdm = jObject.SelectToken(".fpdm").ToString();
                //发票号码
                string fphm = jObject.SelectToken(".fphm").ToString();
                // These are the same three properties the print request sets. fphm must parse as
                // Int32, so "00001234" is sent as 1234, and an empty fphm throws into the catch.
                goldTax.InfoKind = Int16.Parse(fplxdm.ToString());
                goldTax.InfoTypeCode = fpdm;
                goldTax.InfoNumber = Int32.Parse(fphm);
                Operate(businessId, ref retCode, ref retMsg);
                // A device message containing this text is also reported as success, even when
                // RetCode is not 6011.
                if (retCode == 6011 || retMsg.Contains("确认原发票存在并且是非作废状态"))
                {
                    // Success reports only result "true". msg stays unset, and data stays as
                    // constructed above.
                    returnInfo.result = "true";
                }
                else
                {
                    returnInfo.msg = retMsg;
                    returnInfo.result = "false";
                }
            }
            catch (Exception ex)
            {
                Logger.WriteErrLog("作废异常：", ex);
                returnInfo.msg = "作废异常";
                returnInfo.result = "false";
            }
            return JsonConvert.SerializeObject(returnInfo);
        }

        /// <summary>
        /// 查询流水号
        /// </summary>
        /// <param name="inputJson"></param>
        /// <returns></returns>
        public string ConvertSearchInvoiceInput(UInt32 businessId, string inputJson, ref string retMsg)
        {
            try
            {
                // Unlike print and void, this request names the kind with "fplxdm" rather than
                // "type".
                inputJson = inputJson.Replace("\\", "\\\\");
                JObject jObject = JObject.Parse(inputJson);
                //发票类型
                string type = jObject.SelectToken(".fplxdm").ToString();
                //发票类型转换
                //0增值税专用发票，2增值税普通发票
                Int32 fplxdm = ConvertNewInvoiceType(type);
                //发票代码
                string fpdm = jObject.SelectToken(".fpdm").ToString();
                //发票号码
                string fphm = jObject.SelectToken(".fphm").ToString();
                goldTax.InfoKind = Int16.Parse(fplxdm.ToString());
                goldTax.InfoTypeCode = fpdm;
                goldTax.InfoNumber = Int32.Parse(fphm);
                Int16 retCode = 0;
                Operate(businessId, ref retCode, ref retMsg);
                // 9011 is the only success code. Success returns goldTax.Info as is. Failure
                // returns the bare device message, not JSON. Both come back as plain strings.
                if (retCode == 9011)
                {
                    return goldTax.Info;
                }
                else
                {
                    return retMsg;
                }
            }
            catch (Exception ex)
            {
                Logger.WriteErrLog("发票查询异常 ：", ex);
                // On an exception the fixed text is stored in the ref parameter and returned, so
                // both carry the same message.
                retMsg = "发票查询异常";
                return retMsg;
            }
        }
        #region 盘信息同步    
        /// <summary>
        /// 转换发票消息
        /// </summary>
        /// <param name="businesssId"></param>
        /// <returns></returns>
        private string ConvertInvoiceMessageOutput(UInt32 businesssId)
        {
            TaxRateInfoModel taxRate = new TaxRateInfoModel();
            XmlDocument xmlOutput = new XmlDocument();
            try
            {
                StringBuilder strXmlBuilder = new StringBuilder();
                strXmlBuilder.AppendLine("<?xml version=\"1.0\" encoding=\"GBK\"?>");
                strXmlBuilder.AppendLine("<ZTCX>");
                // The status query sends an empty DATA. The same request is built by
                // ConvertTaxDiskQualificationOutput and ConvertDiskStatusOutput.
                strXmlBuilder.Append("<DATA>").Append("").AppendLine("</DATA>");
                strXmlBuilder.AppendLine("</ZTCX>");
                var dataStr = ConvertToBase64(strXmlBuilder.ToString());
                strXmlBuilder = new StringBuilder();
                strXmlBuilder.AppendLine("<?xml version=\"1.0\" encoding=\"GBK\"?>");
                strXmlBuilder.AppendLine("<FPXT_COM_INPUT>");
                // 0400 is sent with an empty DATA body, and the device status comes back
                // base64-encoded in the reply's DATA.
                strXmlBuilder.Append("<ID>").Append("0400").AppendLine("</ID>");
                strXmlBuilder.Append("<DATA>").Append(dataStr).AppendLine("</DATA>");
                strXmlBuilder.AppendLine("</FPXT_COM_INPUT>");
                Logger.WriteLog("设备状态查询：" + strXmlBuilder.ToString(), "Log");
                var output = BatchUpload(businesssId, strXmlBuilder.ToString());
                // An empty reply throws here. The catch then sets msg and result but not ret,
                // unlike the non-"0000" branch, which sets ret "-1".
                xmlOutput.LoadXml(output);
                string code = XmlUtil.getNodeText(xmlOutput, "//FPXT_COM_OUTPUT/CODE");
                string retMsg = XmlUtil.getNodeText(xmlOutput, "//FPXT_COM_OUTPUT/MESS");
                if (code == "0000")
                {
                    // The reply's DATA is base64 GBK text. The same XmlDocument is reloaded with
                    // the decoded status document.
                    string diskStatus = XmlUtil.getNodeText(xmlOutput, "//FPXT_COM_OUTPUT/DATA");
                    diskStatus = DecodeBase64(diskStatus);
                    Logger.WriteLog("金税盘设备状态查询：" + diskStatus, "Log");
                    xmlOutput.LoadXml(diskStatus);
                    taxRate.ret = "0";
                    taxRate.result = "true";
                    taxRate.data = new TaxRateInfo();
                    taxRate.data.taxRate = new List<TaxRateModel>();

                    // Each Fpzl element is one invoice kind. Its text is the device kind, and its
                    // Slv1 and Slv2 attributes hold ';'-separated values that are merged below.
                    System.Xml.XmlNodeList xmlNodes = xmlOutput.SelectNodes("//Jssbztcx/Jssbxx/Slv/Fpzl");
                    // Only whether each section is empty is used below. For example, an empty Dzfp
                    // sends kind "026" to the fixed-rate fallback even though the device listed
                    // it.
                    string zzszyptfp = XmlUtil.getNodeText(xmlOutput, "//Jssbztcx/Zzszyptfp");
                    string dzfp = XmlUtil.getNodeText(xmlOutput, "//Jssbztcx/Dzfp");
                    string jdcxstyfp = XmlUtil.getNodeText(xmlOutput, "//Jssbztcx/Jdcxstyfp");
                  //金税盘当前编号
                    string dqbh = XmlUtil.getNodeText(xmlOutput, "//Jssbztcx/Jssbxx/Dqbh");
                    // Dqbh is copied once, before the kind loop, so it is present on every success
                    // reply, even when no Fpzl element exists.
                    taxRate.Dqbh = dqbh;
                    foreach (System.Xml.XmlElement slLevelEle in xmlNodes)
                    {
                        var slv1 = slLevelEle.GetAttribute("Slv1");
                        var slv2 = slLevelEle.GetAttribute("Slv2");
                        // Merge example: Slv1 "0.03;0.06" and Slv2 "0.06;0.13" give 0.03, 0.06 and
                        // 0.13. Slv1's order is kept, and only Slv2 values not already present are
                        // appended.
                        string[] lv1Arr = slv1.Split(';');
                        slv2.Split(';').ToList().ForEach(o => {
                            if (!lv1Arr.Contains(o))
                            {
                                lv1Arr = lv1Arr.Concat(new[] { o }).ToArray();
                            }
                        });
                        // Drops the empty pieces that a trailing ';' leaves, as in "0.03;0.06;".
                        lv1Arr = lv1Arr.Where(o => o != "").ToArray();
                        // The device kind text is turned back into the front-end code, for example
                        // "51" into "026". An unlisted kind keeps its device text and then takes
                        // the fallback branch.
                        string invoiceType = RevortInvoiceType(slLevelEle.InnerText);
                        // Codes are appended with no separator. Kinds 0, 2 and 51 give
                        // "004007026".
                        taxRate.InvoiceTypeCode += invoiceType;
                        TaxRateModel rateModel = new TaxRateModel();
                        // A kind gets the device's rates and limit only when its section
                        // (Zzszyptfp, Dzfp or Jdcxstyfp) is non-empty. Otherwise it falls to the
                        // last branch with the fixed rate list.
                        if (invoiceType == "004" && !string.IsNullOrEmpty(zzszyptfp))
                        {
                            string zyfpkpxe = XmlUtil.getNodeText(xmlOutput, "//Jssbztcx/Zzszyptfp/Zyfpkpxe");
                            rateModel.type = "004";
                            rateModel.taxRate = lv1Arr;
                            // An empty limit from the device is reported as "99999999.99". The
                            // same default applies to every kind below.
                            rateModel.dzkpxe = string.IsNullOrEmpty(zyfpkpxe) ? "99999999.99" : zyfpkpxe;
                            taxRate.data.taxRate.Add(rateModel);
                        }
                        else if (invoiceType == "007" && !string.IsNullOrEmpty(zzszyptfp))
                        {
                            string ptfpkpxe = XmlUtil.getNodeText(xmlOutput, "//Jssbztcx/Zzszyptfp/Ptfpkpxe");
                            rateModel.type = "007";
                            rateModel.taxRate = lv1Arr;
                            rateModel.dzkpxe = string.IsNullOrEmpty(ptfpkpxe) ? "99999999.99" : ptfpkpxe;
                            taxRate.data.taxRate.Add(rateModel);
                        }
                        else if (invoiceType == "026" && !string.IsNullOrEmpty(dzfp))
                        {
                            string dzkpxe = XmlUtil.getNodeText(xmlOutput, "//Jssbztcx/Dzfp/Dzkpxe");
                            rateModel.type = "026";
                            rateModel.taxRate = lv1Arr;
                            rateModel.dzkpxe = string.IsNullOrEmpty(dzkpxe) ? "99999999.99" : dzkpxe;
                            taxRate.data.taxRate.Add(rateModel);
                        }
                        else if (invoiceType == "005" && !string.IsNullOrEmpty(jdcxstyfp))
                        {
                            // The motor-vehicle limit is read from Jdcxstyfp/Dzkpxe, the same
                            // element name that the Dzfp section uses for its limit.
                            string djzkpxe = XmlUtil.getNodeText(xmlOutput, "//Jssbztcx/Jdcxstyfp/Dzkpxe");
                            rateModel.type = "005";
                            rateModel.taxRate = lv1Arr;
                            rateModel.dzkpxe = string.IsNullOrEmpty(djzkpxe) ? "99999999.99" : djzkpxe;
                            taxRate.data.taxRate.Add(rateModel);
                        }
                        else
                        {
                            rateModel.type = invoiceType;
                            // Kinds without their own section get this fixed rate list and the
                            // default limit.
                            rateModel.taxRate = new string[] { "0", "0.01", "0.03", "0.05", "0.06", "0.11", "0.13", "0.16" };
                            rateModel.dzkpxe = "99999999.99";
                            taxRate.data.taxRate.Add(rateModel);
                        }
                    }
                }
                else
                {
                    // The failure branch does not assign data. Only ret, result and msg describe
                    // the error.
                    taxRate.ret = "-1";
                    taxRate.result = "false";
                    taxRate.msg = retMsg;
                    Logger.WriteErrLog("获取盘信息同步失败:" + retMsg);
                }
            }
            catch (Exception ex)
            {
                Logger.WriteErrLog("转换盘信息同步报文解析异常:", ex);
                taxRate.msg = "转换盘信息同步报文解析异常";
                taxRate.result = "false";
            }
            return JsonConvert.SerializeObject(taxRate);
        }

        #endregion

        /// <summary>
        /// 获取企业资质
        /// </summary>
        /// <param name="businesssId"></param>
        /// <returns></returns>
        private string ConvertTaxDiskQualificationOutput(UInt32 businesssId)
        {
            TaxDiskQualificationModel taxOutput = new TaxDiskQualificationModel();
            XmlDocument xmlOutput = new XmlDocument();
            try
            {
                StringBuilder strXmlBuilder = new StringBuilder();
                strXmlBuilder.AppendLine("<?xml version=\"1.0\" encoding=\"GBK\"?>");
                strXmlBuilder.AppendLine("<ZTCX>");
                // The request is the same empty-DATA 0400 status query that
                // ConvertInvoiceMessageOutput sends. The two differ only in what they read from
                // the decoded reply.
                strXmlBuilder.Append("<DATA>").Append("").AppendLine("</DATA>");
                strXmlBuilder.AppendLine("</ZTCX>");
                var dataStr = ConvertToBase64(strXmlBuilder.ToString());
                strXmlBuilder = new StringBuilder();
                strXmlBuilder.AppendLine("<?xml version=\"1.0\" encoding=\"GBK\"?>");
                strXmlBuilder.AppendLine("<FPXT_COM_INPUT>");
                strXmlBuilder.Append("<ID>").Append("0400").AppendLine("</ID>");
                strXmlBuilder.Append("<DATA>").Append(dataStr).AppendLine("</DATA>");
                strXmlBuilder.AppendLine("</FPXT_COM_INPUT>");
                Logger.WriteLog("设备状态查询：" + strXmlBuilder.ToString(), "Log");
                var output = BatchUpload(businesssId, strXmlBuilder.ToString());
                xmlOutput.LoadXml(output);
                string code = XmlUtil.getNodeText(xmlOutput, "//FPXT_COM_OUTPUT/CODE");
                string retMsg = XmlUtil.getNodeText(xmlOutput, "//FPXT_COM_OUTPUT/MESS");
                if (code == "0000")
                {
                    string diskStatus = XmlUtil.getNodeText(xmlOutput, "//FPXT_COM_OUTPUT/DATA");
                    diskStatus = DecodeBase64(diskStatus);
                    Logger.WriteLog("金税盘设备状态查询：" + diskStatus, "Log");
                    xmlOutput.LoadXml(diskStatus);
                    taxOutput.Result = true;
                    var nsrxz = XmlUtil.getNodeText(xmlOutput, "//Jssbztcx/Jssbxx/Nsrxz");
                    TaxQualificationInfo taxQualification = new TaxQualificationInfo();
                    // Nsrxz "1", "8" and "5" map to the three named qualifications. Any other
                    // non-empty value maps to DefaultTaxpayer. An empty Nsrxz leaves
                    // TaxQualification at its default value.
                    if (!string.IsNullOrEmpty(nsrxz))
                    {
                        if (nsrxz == "1")
                        {
                            taxQualification.TaxQualification = TaxQualification.GeneralTaxpayer;
                        }
                        else if (nsrxz == "8")
                        {
                            taxQualification.TaxQualification = TaxQualification.SmallscaleTaxpayer;
                        }
                        else if (nsrxz == "5")
                        {
                            taxQualification.TaxQualification = TaxQualification.TransferTaxpayer;
                        }
                        else
                        {
                            taxQualification.TaxQualification = TaxQualification.DefaultTaxpayer;
                        }
                    }
                    // data is created fresh here, and only TaxQualification is copied from the
                    // local object built above.
                    taxOutput.data = new TaxQualificationInfo();
                    taxOutput.data.TaxQualification = taxQualification.TaxQualification;
                    // This loop only collects kind codes. No rates or limits are read for the
                    // qualification reply.
                    System.Xml.XmlNodeList xmlNodes = xmlOutput.SelectNodes("//Jssbztcx/Jssbxx/Slv/Fpzl");
                    Logger.WriteLog("获取发票种类", "Log");
                    foreach (System.Xml.XmlElement slLevelEle in xmlNodes)
                    {
                        Logger.WriteLog("获取发票种类：" + slLevelEle.InnerText, "Log");

                        string invoiceType = RevortInvoiceType(slLevelEle.InnerText);
                        // Codes are concatenated with no separator, as in
                        // ConvertInvoiceMessageOutput.
                        taxOutput.InvoiceTypeCode += invoiceType;
                    }
                }
                else
                {
                    // Failure sets Result and ReturnMsg only. ReturnCode stays as
                    // TaxDiskQualificationModel constructs it.
                    taxOutput.Result = false;
                    taxOutput.ReturnMsg = retMsg;
                    Logger.WriteErrLog("获取企业资质失败:" + retMsg);
                }
            }
            catch (Exception ex)
            {
                Logger.WriteErrLog("获取企业资质异常:", ex);
                taxOutput.ReturnMsg = "获取企业资质异常";
                taxOutput.Result = false;
            }
            return JsonConvert.SerializeObject(taxOutput);
        }

        /// <summary>
        /// 转换设置盘操作标记报文
        /// </summary>
        /// <param name="businesssId"></param>
        /// <returns></returns>
        private string ConvertDiskStatusOutput(UInt32 businesssId)
        {
            XmlDocument xmlOutput = new XmlDocument();
            string result = string.Empty;
            try
            {
                // The request is identical to those of ConvertInvoiceMessageOutput and
                // ConvertTaxDiskQualificationOutput. The three ids therefore reach the same device
                // query and differ only in how the reply is handled.
                StringBuilder strXmlBuilder = new StringBuilder();
                strXmlBuilder.AppendLine("<?xml version=\"1.0\" encoding=\"GBK\"?>");
                strXmlBuilder.AppendLine("<ZTCX>");
                strXmlBuilder.Append("<DATA>").Append("").AppendLine("</DATA>");
                strXmlBuilder.AppendLine("</ZTCX>");
                var dataStr = ConvertToBase64(strXmlBuilder.ToString());
                strXmlBuilder = new StringBuilder();
                strXmlBuilder.AppendLine("<?xml version=\"1.0\" encoding=\"GBK\"?>");
                strXmlBuilder.AppendLine("<FPXT_COM_INPUT>");
                strXmlBuilder.Append("<ID>").Append("0400").AppendLine("</ID>");
                strXmlBuilder.Append("<DATA>").Append(dataStr).AppendLine("</DATA>");
                strXmlBuilder.AppendLine("</FPXT_COM_INPUT>");
                Logger.WriteLog("设备状态查询：" + strXmlBuilder.ToString(), "Log");
                var output = BatchUpload(businesssId, strXmlBuilder.ToString());
                // Returns the device's envelope unconverted. Device errors are already caught in
                // BatchUpload, which returns an empty string, so a failed call usually yields an
                // empty result rather than the fault XML below.
                result = output.ToString();
            }
            catch (Exception ex)
            {
                // Reached only when building the request throws, since BatchUpload catches device
                // errors itself.
                result = FaultCommonXml("-1", "底层接口调用超时，请重试");
                Logger.WriteErrLog("获取金税盘状态异常:", ex);
            }
            return result;
        }

        /// <summary>
        /// 转换查询发票号
        /// </summary>
        /// <param name="outputXml"></param>
        /// <returns></returns>
        private string ConvertSearchInvoiceNumOutput(string outputXml)
        {
            SearchInvoiceModel invoiceOutput = new SearchInvoiceModel();
            XmlDocument xmlOutput = new XmlDocument();
            string tspz = string.Empty;
            string retMsg = string.Empty;
            try
            {
                // Expects a reply with six-digit "000000" under OUTPUT/RETURN. The fields come
                // from OUTPUT/DATA.
                xmlOutput.LoadXml(outputXml);
                string code = XmlUtil.getNodeText(xmlOutput, "//OUTPUT/RETURN/CODE");
                retMsg = XmlUtil.getNodeText(xmlOutput, "//OUTPUT/RETURN/MESS");
                invoiceOutput.data = new Data();
                if (code == "000000")
                {
                    //票据种类代码
                    //0增值税专用发票，2增值税普通发票
                    string fplxdm = XmlUtil.getNodeText(xmlOutput, "//OUTPUT/DATA/FPZL");
                    invoiceOutput.data.fplxdm = RevortInvoiceType(fplxdm);
                    invoiceOutput.data.fpdm = XmlUtil.getNodeText(xmlOutput, "//OUTPUT/DATA/DQFPDM");
                    invoiceOutput.data.fphm = XmlUtil.getNodeText(xmlOutput, "//OUTPUT/DATA/DQFPHM");
                    invoiceOutput.data.count = XmlUtil.getNodeText(xmlOutput, "//OUTPUT/DATA/SYFS");

                    invoiceOutput.ret = "0";
                    invoiceOutput.result = "true";
                }
                else
                {
                    invoiceOutput.ret = "-1";
                    invoiceOutput.msg = retMsg;
                    invoiceOutput.result = "false";
                    invoiceOutput.returnCode = "-1";
                }
            }
            catch (Exception ex)
            {
                Logger.WriteErrLog("获取当前号码代码报文解析异常:", ex);
                Logger.WriteErrLog("获取当前号码代码报文:" + outputXml);
                invoiceOutput.msg = "获取当前号码代码报文解析异常";
                invoiceOutput.result = "false";
                invoiceOutput.ret = "-1";
            }
            return JsonConvert.SerializeObject(invoiceOutput);
        }

        /// <summary>
        /// 将其他模式或方法检测响应
        /// </summary>
        /// <param name="msg"></param>
        /// <returns></returns>
        private string ConvertTaxDiskOtherOutput(string msg= "该版本开票软件暂不支持此功能。")
        {
            // ReturnCode is "1" and Result is false, with the given message.
            return JsonConvert.SerializeObject(new TaxDiskQualificationModel { ReturnCode = "1", ReturnMsg = msg, Result = false });
        }
        /// <summary>
        /// 红字上传
        /// </summary>
        /// <param name="businessId"></param>
        /// <param name="inputXml"></param>
        /// <param name="fplxdm"></param>
        /// <param name="errMsg"></param>
        /// <returns></returns>
        private string ConvertHZTZDSCInPut(UInt32 businessId, string inputXml, ref string fplxdm, ref string errMsg)
        {
            StringBuilder strXmlBuilder = new StringBuilder();
            XmlDocument xmlInPut = new XmlDocument();
            string ret;
            try
            {
                xmlInPut.LoadXml(inputXml);
                // fplxdm goes back by ref before anything else. It is set even when a later step
                // throws, but AisinoBusiness then returns the common error XML, which does not
                // carry it.
                fplxdm = XmlUtil.getNodeText(xmlInPut, "//input/fplxdm");
                // Apart from Date and ReqMemo, which are transformed below, header values are
                // copied as read. Only BuyerName and SellerName pass through inputStringRaplce.
                strXmlBuilder.Append("<?xml version=\"1.0\" encoding=\"GBK\"?>");
                strXmlBuilder.AppendLine("<FPXT>");
                strXmlBuilder.AppendLine("<INPUT>");
                strXmlBuilder.AppendLine("<RedInvReqBill>");
                // taxNo, extNo and diskNo are the statics set by a successful InitializeV3. Before
                // that they are null and are appended as empty text.
                strXmlBuilder.Append("<ReqNsrsbh>").Append(taxNo).AppendLine("</ReqNsrsbh>");
                strXmlBuilder.Append("<Kpjh>").Append(extNo).AppendLine("</Kpjh>");
                strXmlBuilder.Append("<Sbbh>").Append(diskNo).AppendLine("</Sbbh>");
                strXmlBuilder.Append("<ReqBillNo>").Append(XmlUtil.getNodeText(xmlInPut, "//input/RedInvReqBill/ReqBillNo")).AppendLine("</ReqBillNo>");
                strXmlBuilder.Append("<BillType>").Append(XmlUtil.getNodeText(xmlInPut, "//input/RedInvReqBill/BillType")).AppendLine("</BillType>");
                strXmlBuilder.Append("<TypeCode>").Append(XmlUtil.getNodeText(xmlInPut, "//input/RedInvReqBill/TypeCode")).AppendLine("</TypeCode>");
                strXmlBuilder.Append("<InvNo>").Append(XmlUtil.getNodeText(xmlInPut, "//input/RedInvReqBill/InvNo")).AppendLine("</InvNo>");
                strXmlBuilder.Append("<Szlb>").Append(XmlUtil.getNodeText(xmlInPut, "//input/RedInvReqBill/Szlb")).AppendLine("</Szlb>");
                strXmlBuilder.Append("<IsMutiRate>").Append(XmlUtil.getNodeText(xmlInPut, "//input/RedInvReqBill/IsMutiRate")).AppendLine("</IsMutiRate>");

                var date = XmlUtil.getNodeText(xmlInPut, "//input/RedInvReqBill/Date");
                // The date must be exactly yyyyMMdd and is re-sent as yyyy-MM-dd. Any other shape
                // throws into the catch.
                var dateTime = DateTime.ParseExact(date, "yyyyMMdd", System.Globalization.CultureInfo.CurrentCulture);
                date = dateTime.ToString("yyyy-MM-dd");
                strXmlBuilder.Append("<Date>").Append(date).AppendLine("</Date>");
                strXmlBuilder.Append("<BuyerName>").Append(inputStringRaplce(XmlUtil.getNodeText(xmlInPut, "//input/RedInvReqBill/BuyerName"))).AppendLine("</BuyerName>");
                strXmlBuilder.Append("<BuyTaxCode>").Append(XmlUtil.getNodeText(xmlInPut, "//input/RedInvReqBill/BuyTaxCode")).AppendLine("</BuyTaxCode>");
                strXmlBuilder.Append("<SellerName>").Append(inputStringRaplce(XmlUtil.getNodeText(xmlInPut, "//input/RedInvReqBill/SellerName"))).AppendLine("</SellerName>");
                strXmlBuilder.Append("<SellTaxCode>").Append(XmlUtil.getNodeText(xmlInPut, "//input/RedInvReqBill/SellTaxCode")).AppendLine("</SellTaxCode>");
                strXmlBuilder.Append("<Amount>").Append(XmlUtil.getNodeText(xmlInPut, "//input/RedInvReqBill/Amount")).AppendLine("</Amount>");
                strXmlBuilder.Append("<TaxRate>").Append(XmlUtil.getNodeText(xmlInPut, "//input/RedInvReqBill/TaxRate")).AppendLine("</TaxRate>");
                strXmlBuilder.Append("<Tax>").Append(XmlUtil.getNodeText(xmlInPut, "//input/RedInvReqBill/Tax")).AppendLine("</Tax>");
                // Turns the front-end reason code "0", "1" or "2" into the device's 10-character
                // form. Other values pass through.
                string reqMemo = ChangeReqMemo(XmlUtil.getNodeText(xmlInPut, "//input/RedInvReqBill/ReqMemo"));
                strXmlBuilder.Append("<ReqMemo>").Append(reqMemo).AppendLine("</ReqMemo>");
                strXmlBuilder.Append("<SPBMBBH>").Append(XmlUtil.getNodeText(xmlInPut, "//input/RedInvReqBill/SPBMBBH")).AppendLine("</SPBMBBH>");
                strXmlBuilder.Append("<SLBZ>").Append(XmlUtil.getNodeText(xmlInPut, "//input/RedInvReqBill/SLBZ")).AppendLine("</SLBZ>");
                strXmlBuilder.AppendLine("<RedInvReqBillMx>");
                // Each GoodsMx in the request becomes one GoodsMx in the command, in document
                // order. With none, RedInvReqBillMx is sent empty.
                System.Xml.XmlNodeList xmlNodes = xmlInPut.SelectNodes("//input/RedInvReqBill/RedInvReqBillMx/GoodsMx");
                int count = xmlNodes.Count;
                if (count > 0)
                {
                    for (int i = 0; i < count; i++)
                    {
                        strXmlBuilder.AppendLine("<GoodsMx>");
                        // InnerXml keeps entities escaped. Text such as "A&amp;B" is copied into
                        // the new XML still escaped, so it stays well-formed. Each GoodsMx must
                        // contain every child named below; a missing one makes SelectSingleNode
                        // return null, which throws into the catch.
                        strXmlBuilder.Append("<GoodsName>").Append(inputStringRaplce((xmlNodes[i].SelectSingleNode("GoodsName").InnerXml))).AppendLine("</GoodsName>");
                        strXmlBuilder.Append("<GoodsUnit>").Append(inputStringRaplce(xmlNodes[i].SelectSingleNode("GoodsUnit").InnerXml)).AppendLine("</GoodsUnit>");
                        // Price, rate, quantity, amounts and code fields are copied without
                        // inputStringRaplce. Only goods name, unit and specification text are
                        // passed through it.
                        strXmlBuilder.Append("<GoodsPrice>").Append(xmlNodes[i].SelectSingleNode("GoodsPrice").InnerXml).AppendLine("</GoodsPrice>");
                        strXmlBuilder.Append("<GoodsTaxRate>").Append(xmlNodes[i].SelectSingleNode("GoodsTaxRate").InnerXml).AppendLine("</GoodsTaxRate>");
                        strXmlBuilder.Append("<GoodsGgxh>").Append(inputStringRaplce(xmlNodes[i].SelectSingleNode("GoodsGgxh").InnerXml)).AppendLine("</GoodsGgxh>");
                        strXmlBuilder.Append("<GoodsNum>").Append(xmlNodes[i].SelectSingleNode("GoodsNum").InnerXml).AppendLine("</GoodsNum>");
                        strXmlBuilder.Append("<GoodsJE>").Append(xmlNodes[i].SelectSingleNode("GoodsJE").InnerXml).AppendLine("</GoodsJE>");
                        strXmlBuilder.Append("<GoodsSE>").Append(xmlNodes[i].SelectSingleNode("GoodsSE").InnerXml).AppendLine("</GoodsSE>");
                        strXmlBuilder.Append("<HS_BZ>").Append(xmlNodes[i].SelectSingleNode("HS_BZ").InnerXml).AppendLine("</HS_BZ>");
                        strXmlBuilder.Append("<SPBM>").Append(xmlNodes[i].SelectSingleNode("SPBM").InnerXml).AppendLine("</SPBM>");
                        strXmlBuilder.Append("<QYSPBM>").Append(xmlNodes[i].SelectSingleNode("QYSPBM").InnerXml).AppendLine("</QYSPBM>");
                        strXmlBuilder.Append("<SYYHZCBZ>").Append(xmlNodes[i].SelectSingleNode("SYYHZCBZ").InnerXml).AppendLine("</SYYHZCBZ>");
                        strXmlBuilder.Append("<YHZC>").Append(xmlNodes[i].SelectSingleNode("YHZC").InnerXml).AppendLine("</YHZC>");
                        strXmlBuilder.Append("<LSLBZ>").Append(xmlNodes[i].SelectSingleNode("LSLBZ").InnerXml).AppendLine("</LSLBZ>");
                        strXmlBuilder.AppendLine("</GoodsMx>");
                    }
                }
                strXmlBuilder.AppendLine("</RedInvReqBillMx>");
                strXmlBuilder.AppendLine("</RedInvReqBill>");
                strXmlBuilder.AppendLine("</INPUT>");
                strXmlBuilder.AppendLine("</FPXT>");
                Logger.WriteLog("红字通知单上传报文：" + strXmlBuilder.ToString(), "Log");

                var dataStr = ConvertToBase64(strXmlBuilder.ToString());
                strXmlBuilder = new StringBuilder();
                strXmlBuilder.Append("<?xml version=\"1.0\" encoding=\"GBK\"?>");
                strXmlBuilder.AppendLine("<FPXT_COM_INPUT>");
                // ID 0200 carries the red-letter upload. The download in ConvertHZTZDXZInPut uses
                // 0201 with the same envelope layout.
                strXmlBuilder.Append("<ID>").Append("0200").AppendLine("</ID>");
                strXmlBuilder.Append("<DATA>").Append(dataStr).AppendLine("</DATA>");
                strXmlBuilder.AppendLine("</FPXT_COM_INPUT>");
                Logger.WriteLog("红字通知单上传加密报文：" + strXmlBuilder.ToString(), "Log");
                // An empty reply from a failed BatchUpload makes the LoadXml below throw, so a
                // device exception ends in this method's catch with the fixed conversion message.
                var output = BatchUpload(businessId, strXmlBuilder.ToString());
                Logger.WriteLog("红字通知单上传返回报文：" + output, "Log");
                // xmlInPut is reused for the reply. The parsed request is no longer needed once
                // the command has been sent.
                xmlInPut.LoadXml(output);
                string retCode = XmlUtil.getNodeText(xmlInPut, "//FPXT_COM_OUTPUT/CODE");
                string retMsg = XmlUtil.getNodeText(xmlInPut, "//FPXT_COM_OUTPUT/MESS");
                // errMsg is set together with this XML. AisinoBusiness sees the non-empty errMsg
                // and returns ConvertConmmonOutPut instead, so this XML is not what that caller
                // sends back.
                if (retCode != "0000")
                {
                    errMsg = retMsg;
                    strXmlBuilder = new StringBuilder();
                    strXmlBuilder.Append("<?xml version=\"1.0\" encoding=\"GBK\"?>");
                    strXmlBuilder.Append("<business comment=\"红字通知单上传\" id=\"HZTZDSC\">");
                    strXmlBuilder.Append("<body yylxdm = \"1\">");
                    strXmlBuilder.AppendLine("<output>");
                    strXmlBuilder.Append("<returncode>").Append(retCode).AppendLine("</returncode>");
                    strXmlBuilder.Append("<returnmsg>").Append(retMsg).AppendLine("</returnmsg>");
                    strXmlBuilder.AppendLine("</output>");
                    strXmlBuilder.AppendLine("</body>");
                    strXmlBuilder.AppendLine("</business>");
                    ret = strXmlBuilder.ToString();
                    return ret;
                }
                // DATA is base64 GBK text. DecodeBase64 throws on malformed base64, which also
                // reaches the catch below.
                string data = XmlUtil.getNodeText(xmlInPut, "//FPXT_COM_OUTPUT/DATA");
                data = DecodeBase64(data);
                // On success, the decoded FPXT document becomes the input for
                // ConvertHZTZDSCOutPut.
                ret = data;
            }
            catch (Exception ex)
            {
                Logger.WriteErrLog("红色通知单上传报文转换异常:", ex);
                // errMsg is always set here. AisinoBusiness therefore returns ConvertConmmonOutPut
                // with the same message instead of the XML built below.
                errMsg = "红色通知单上传报文转换异常";
                strXmlBuilder = new StringBuilder();
                strXmlBuilder.Append("<?xml version=\"1.0\" encoding=\"GBK\"?>");
                strXmlBuilder.Append("<business comment=\"红字通知单上传\" id=\"HZTZDSC\">");
                strXmlBuilder.Append("<body yylxdm = \"1\">");
                strXmlBuilder.AppendLine("<output>");
                strXmlBuilder.Append("<returncode>").Append("1").AppendLine("</returncode>");
                strXmlBuilder.Append("<returnmsg>").Append(errMsg).AppendLine("</returnmsg>");
                strXmlBuilder.AppendLine("</output>");
                strXmlBuilder.AppendLine("</body>");
                strXmlBuilder.AppendLine("</business>");
                Logger.WriteErrLog(errMsg, ex);
                ret = strXmlBuilder.ToString();
            }
            return ret;

        }
        /// <summary>
        /// 红字单上传报文封装
        /// </summary>
        /// <param name="outPutXml"></param>
        /// <param name="fplxdm"></param>
        /// <returns></returns>
        public string ConvertHZTZDSCOutPut(string outPutXml, string fplxdm)
        {
            StringBuilder strXmlBuilder = new StringBuilder();
            XmlDocument xmlOutput = new XmlDocument();
            try
            {
                xmlOutput.LoadXml(outPutXml);
                // This reads the CODE of the decoded inner FPXT document. It is a second success
                // check after the envelope CODE that ConvertHZTZDSCInPut already tested.
                string retCode = XmlUtil.getNodeText(xmlOutput, "//FPXT/OUTPUT/CODE");
                string retMsg = XmlUtil.getNodeText(xmlOutput, "//FPXT/OUTPUT/MESS");
                strXmlBuilder.Append("<?xml version=\"1.0\" encoding=\"GBK\"?>");
                strXmlBuilder.Append("<business comment=\"红字通知单上传\" id=\"HZTZDSC\">");
                strXmlBuilder.Append("<body yylxdm = \"1\">");
                strXmlBuilder.AppendLine("<output>");
                if (retCode == "0000")
                {
                    // xxbbh is written before the status check, so it also appears when the status
                    // reports a failure.
                    strXmlBuilder.Append("<xxbbh>").Append(XmlUtil.getNodeText(xmlOutput, "//FPXT/OUTPUT/DATA/RedInvReqBill/ResBillNo")).AppendLine("</xxbbh>");
                    // The status paths start with //OUTPUT, so they match the OUTPUT element
                    // inside FPXT as well.
                    var statusCode = XmlUtil.getNodeText(xmlOutput, "//OUTPUT/DATA/RedInvReqBill/StatusDM");
                    var statusMsg = XmlUtil.getNodeText(xmlOutput, "//OUTPUT/DATA/RedInvReqBill/StatusMC");
                    // sqsj is the local time at which this reply is built, not a time taken from
                    // the device.
                    strXmlBuilder.Append("<sqsj>").Append(DateTime.Now.ToString("yyyyMMddHHmmss")).AppendLine("</sqsj>");
                    // Success needs both the outer CODE "0000" and StatusDM "TZD0000" or
                    // "TZD1000". Any other StatusDM is passed back as returncode with StatusMC as
                    // the message.
                    if (statusCode == "TZD0000" || statusCode == "TZD1000")
                    {
                        // fplxdm is echoed only when the status code is one of the two success
                        // values. A failing status reply omits it.
                        strXmlBuilder.Append("<fplxdm>").Append(fplxdm).AppendLine("</fplxdm>");
                        strXmlBuilder.Append("<returncode>").Append("0").AppendLine("</returncode>");
                        strXmlBuilder.Append("<returnmsg>").Append("成功").AppendLine("</returnmsg>");
                    }
                    else
                    {
                        strXmlBuilder.Append("<returncode>").Append(statusCode).AppendLine("</returncode>");
                        strXmlBuilder.Append("<returnmsg>").Append(statusMsg).AppendLine("</returnmsg>");
                    }
                }
                else
                {
                    strXmlBuilder.Append("<returncode>").Append(retCode).AppendLine("</returncode>");
                    strXmlBuilder.Append("<returnmsg>").Append(retMsg).AppendLine("</returnmsg>");
                }
                strXmlBuilder.AppendLine("</output>");
                strXmlBuilder.AppendLine("</body>");
                strXmlBuilder.AppendLine("</business>");
            }
            catch (Exception)
            {
                // Any parse failure, including an empty outPutXml, discards the partly built reply
                // and returns returncode "1" with a fixed message.
                strXmlBuilder = new StringBuilder();
                strXmlBuilder.Append("<?xml version=\"1.0\" encoding=\"GBK\"?>");
                strXmlBuilder.Append("<business comment=\"红字通知单上传\" id=\"HZTZDSC\">");
                strXmlBuilder.Append("<body yylxdm = \"1\">");
                strXmlBuilder.AppendLine("<output>");
                strXmlBuilder.Append("<returncode>").Append("1").AppendLine("</returncode>");
                strXmlBuilder.Append("<returnmsg>").Append("获取红字通知单结果异常").AppendLine("</returnmsg>");
                strXmlBuilder.AppendLine("</output>");
                strXmlBuilder.AppendLine("</body>");
                strXmlBuilder.AppendLine("</business>");
            }
            return strXmlBuilder.ToString();
        }
        /// <summary>
        /// 更换参数数据
        /// </summary>
        /// <param name="reqMemo"></param>
        /// <returns></returns>
        private string ChangeReqMemo(string reqMemo)
        {
            // Null or empty always becomes "" in both directions.
            if (string.IsNullOrEmpty(reqMemo))
            {
                return "";
            }
            else if (reqMemo == "0")
            {
                // "0" maps to "1100000000", "1" to "1010000000" and "2" to "0000000100".
                // RevortReqMemo is the exact inverse.
                return "1100000000";
            }
            else if (reqMemo == "1")
            {
                return "1010000000";
            }
            else if (reqMemo == "2")
            {
                return "0000000100";
            }
            else
            {
                return reqMemo;
            }
        }
        /// <summary>
        /// 还原参数数据
        /// </summary>
        /// <param name="reqMemo"></param>
        /// <returns></returns>
        private string RevortReqMemo(string reqMemo)
        {
            if (string.IsNullOrEmpty(reqMemo))
            {
                return "";
            }
            else if (reqMemo == "1100000000")
            {
                return "0";
            }
            else if (reqMemo == "1010000000")
            {
                return "1";
            }
            else if (reqMemo == "0000000100")
            {
                return "2";
            }
            else
            {
                return reqMemo;
            }
        }
        /// <summary>
        /// 红字单下载报文转换
        /// </summary>
        /// <param name="businessId"></param>
        /// <param name="inputXml"></param>
        /// <param name="fplxdm"></param>
        /// <param name="errorMsg"></param>
        /// <returns></returns>
        private string ConvertHZTZDXZInPut(UInt32 businessId, string inputXml, ref string fplxdm, ref string errorMsg)
        {
            StringBuilder strXmlBuilder = new StringBuilder();
            XmlDocument xmlInput = new XmlDocument();
            string ret;
            try
            {
                xmlInput.LoadXml(inputXml);
                strXmlBuilder.Append("<?xml version=\"1.0\" encoding=\"GBK\"?>");
                strXmlBuilder.AppendLine("<FPXT>");
                strXmlBuilder.AppendLine("<INPUT>");
                // NSRSBH, SBBH and KPJH come from the statics filled at initialization. Before
                // that they are appended as empty text.
                strXmlBuilder.Append("<NSRSBH>").Append(taxNo).AppendLine("</NSRSBH>");
                strXmlBuilder.Append("<SBBH>").Append(diskNo).AppendLine("</SBBH>");
                strXmlBuilder.Append("<KPJH>").Append(extNo).AppendLine("</KPJH>");
                //发票类型
                fplxdm = XmlUtil.getNodeText(xmlInput, "//input/fplxdm");
                // fplxdm is passed back to the caller as the front-end code read from input.
                ConvertNewInvoiceType(fplxdm);
                strXmlBuilder.Append("<YQZT>").Append("N").AppendLine("</YQZT>");
                var zxrqq = XmlUtil.getNodeText(xmlInput, "//input/sqqsrq");
                // The start and end dates are sent as given in sqqsrq and sqzzrq, with no
                // reformatting, unlike the upload's Date, which is reparsed.
                strXmlBuilder.Append("<TKRQ_Q>").Append(XmlUtil.getNodeText(xmlInput, "//input/sqqsrq")).AppendLine("</TKRQ_Q>");
                string sqzzrq = XmlUtil.getNodeText(xmlInput, "//input/sqzzrq");
                strXmlBuilder.Append("<TKRQ_Z>").Append(sqzzrq).AppendLine("</TKRQ_Z>");
                // The buyer and seller tax codes are always sent empty. Only the notice number
                // from xxbbh narrows the query.
                strXmlBuilder.Append("<GFSH>").Append("").AppendLine("</GFSH>");
                strXmlBuilder.Append("<XFSH>").Append("").AppendLine("</XFSH>");
                strXmlBuilder.Append("<XXBBH>").Append(XmlUtil.getNodeText(xmlInput, "//input/xxbbh")).AppendLine("</XXBBH>");
                // Only page 1 with a page size of 10 is requested. No further pages are fetched.
                strXmlBuilder.Append("<XXBFW>").Append("1").AppendLine("</XXBFW>");
                strXmlBuilder.Append("<PAGENO>").Append("1").AppendLine("</PAGENO>");
                strXmlBuilder.Append("<PAGESIZE>").Append("10").AppendLine("</PAGESIZE>");
                strXmlBuilder.AppendLine("</INPUT>");
                strXmlBuilder.AppendLine("</FPXT>");
                var dataStr = ConvertToBase64(strXmlBuilder.ToString());
                strXmlBuilder = new StringBuilder();
                strXmlBuilder.Append("<?xml version=\"1.0\" encoding=\"GBK\"?>");
                strXmlBuilder.AppendLine("<FPXT_COM_INPUT>");
                // ID 0201 is the download command. Its reply is checked and decoded in the same
                // way as the upload's.
                strXmlBuilder.Append("<ID>").Append("0201").AppendLine("</ID>");
                strXmlBuilder.Append("<DATA>").Append(dataStr).AppendLine("</DATA>");
                strXmlBuilder.AppendLine("</FPXT_COM_INPUT>");
                var output = BatchUpload(businessId, strXmlBuilder.ToString());
                // An empty reply from a failed BatchUpload throws in LoadXml, and the catch sets
                // the fixed download message in errorMsg.
                xmlInput.LoadXml(output);
                string retCode = XmlUtil.getNodeText(xmlInput, "//FPXT_COM_OUTPUT/CODE");
                string retMsg = XmlUtil.getNodeText(xmlInput, "//FPXT_COM_OUTPUT/MESS");
                if (retCode != "0000")
                {
                    errorMsg = retMsg;
                    strXmlBuilder = new StringBuilder();
                    strXmlBuilder.Append("<?xml version=\"1.0\" encoding=\"GBK\"?>");
                    strXmlBuilder.Append("<business comment=\"红字通知单下载\" id=\"HZTZDXZ\">");
                    strXmlBuilder.Append("<body yylxdm = \"1\">");
                    strXmlBuilder.AppendLine("<output>");
                    strXmlBuilder.Append("<returncode>").Append(retCode).AppendLine("</returncode>");
                    strXmlBuilder.Append("<returnmsg>").Append(retMsg).AppendLine("</returnmsg>");
                    strXmlBuilder.AppendLine("</output>");
                    strXmlBuilder.AppendLine("</body>");
                    strXmlBuilder.AppendLine("</business>");
                    ret = strXmlBuilder.ToString();
                    return ret;
                }
                // On success the decoded FPXT document is returned and becomes the input of
                // ConvertHZTZDXZOutPut.
                string data = XmlUtil.getNodeText(xmlInput, "//FPXT_COM_OUTPUT/DATA");
                data = DecodeBase64(data);
                ret = data;
            }
            catch (Exception ex)
            {
                Logger.WriteErrLog("红色通知单下载报文转换异常:", ex);
                errorMsg = "红色通知单下载报文转换异常";
                strXmlBuilder = new StringBuilder();
                strXmlBuilder.Append("<?xml version=\"1.0\" encoding=\"GBK\"?>");
                strXmlBuilder.Append("<business comment=\"红字通知单下载\" id=\"HZTZDXZ\">");
                strXmlBuilder.Append("<body yylxdm = \"1\">");
                strXmlBuilder.AppendLine("<output>");
                strXmlBuilder.Append("<returncode>").Append("1").AppendLine("</returncode>");
                strXmlBuilder.Append("<returnmsg>").Append("获取红字通知单下载异常").AppendLine("</returnmsg>");
                strXmlBuilder.AppendLine("</output>");
                strXmlBuilder.AppendLine("</body>");
                strXmlBuilder.AppendLine("</business>");
                ret = strXmlBuilder.ToString();
            }
            return ret;
        }
        /// <summary>
        /// 红字单下载
        /// </summary>
        /// <param name="result"></param>
        /// <returns></returns>
        private string ConvertHZTZDXZOutPut(string result, string fplxdm)
        {
            StringBuilder strXmlBuilder = new StringBuilder();
            XmlDocument xmlInput = new XmlDocument();
            try
            {
                xmlInput.LoadXml(result);
                string retCode = XmlUtil.getNodeText(xmlInput, "//FPXT/OUTPUT/CODE");
                string retMsg = XmlUtil.getNodeText(xmlInput, "//FPXT/OUTPUT/MESS");
                strXmlBuilder.Append("<?xml version=\"1.0\" encoding=\"GBK\"?>");
                strXmlBuilder.Append("<business comment=\"红字通知单下载\" id=\"HZTZDXZ\">");
                strXmlBuilder.Append("<body yylxdm = \"1\">");
                strXmlBuilder.AppendLine("<output>");
                if (retCode == "0000")
                {
                    // fplxdm is the front-end code read from //input/fplxdm, echoed only on a
                    // "0000" reply.
                    strXmlBuilder.Append("<fplxdm>").Append(fplxdm).AppendLine("</fplxdm>");
                    strXmlBuilder.AppendLine("<FPXT>");
                    // root.InnerXml copies everything inside the document element, including the
                    // CODE and MESS just read. The caller therefore sees the device's own result
                    // next to the summarized returncode.
                    XmlElement root = xmlInput.DocumentElement;
                    // The device reply's root content is copied under a new <FPXT> element inside
                    // output, with its markup kept.
                    strXmlBuilder.AppendLine(root.InnerXml);
                    strXmlBuilder.AppendLine("</FPXT>");
                    strXmlBuilder.Append("<returncode>").Append("0").AppendLine("</returncode>");
                    strXmlBuilder.Append("<returnmsg>").Append("成功").AppendLine("</returnmsg>");
                }
                else
                {
                    strXmlBuilder.Append("<returncode>").Append(retCode).AppendLine("</returncode>");
                    strXmlBuilder.Append("<returnmsg>").Append(retMsg).AppendLine("</returnmsg>");
                }
                strXmlBuilder.AppendLine("</output>");
                strXmlBuilder.AppendLine("</body>");
                strXmlBuilder.AppendLine("</business>");
            }
            catch (Exception ex)
            {
                // Any parse failure, an empty input included, replaces the partly built reply with
                // returncode "1" and a fixed message.
                strXmlBuilder = new StringBuilder();
                strXmlBuilder.Append("<?xml version=\"1.0\" encoding=\"GBK\"?>");
                strXmlBuilder.Append("<business comment=\"红字通知单下载\" id=\"HZTZDXZ\">");
                strXmlBuilder.Append("<body yylxdm = \"1\">");
                strXmlBuilder.AppendLine("<output>");
                strXmlBuilder.Append("<returncode>").Append("1").AppendLine("</returncode>");
                strXmlBuilder.Append("<returnmsg>").Append("获取红字通知单下载结果异常").AppendLine("</returnmsg>");
                strXmlBuilder.AppendLine("</output>");
                strXmlBuilder.AppendLine("</body>");
                strXmlBuilder.AppendLine("</business>");
                Logger.WriteErrLog("获取红字通知单下载结果异常:", ex);
            }
            return strXmlBuilder.ToString();
        }

        /// <summary>
        /// 撤销红字单
        /// </summary>
        /// <param name="inputXml"></param>
        /// <param name="errMsg"></param>
        /// <returns></returns>
        private string ConvertCXHZXXBInPut(string inputXml, ref string errMsg)
        {
            StringBuilder strXmlBuilder = new StringBuilder();
            XmlDocument xmlInput = new XmlDocument();
            try
            {
                // Builds plain INPUT XML with no envelope or base64 step. On unparsable input the
                // result is an empty string, and errMsg is set.
                xmlInput.LoadXml(inputXml);
                strXmlBuilder.Append("<?xml version=\"1.0\" encoding=\"GBK\"?>");
                strXmlBuilder.AppendLine("<INPUT>");
                strXmlBuilder.Append("<NSRSBH>").Append(taxNo).AppendLine("</NSRSBH>");
                strXmlBuilder.Append("<FJH>").Append(extNo).AppendLine("</FJH>");
                strXmlBuilder.Append("<RESBILLNO>").Append(XmlUtil.getNodeText(xmlInput, "//input/xxbbh")).AppendLine("</RESBILLNO>");
                strXmlBuilder.AppendLine("</INPUT>");
            }
            catch (Exception ex)
            {
                Logger.WriteErrLog("红色通知单撤销报文转换异常:", ex);
                errMsg = "红色通知单撤销报文转换异常";
            }
            return strXmlBuilder.ToString();
        }
        /// <summary>
        /// 转换撤销响应报文
        /// </summary>
        /// <param name="outPutXml"></param>
        /// <returns></returns>
        public string ConvertCXHZXXBOutPut(string outPutXml)
        {
            StringBuilder strXmlBuilder = new StringBuilder();
            XmlDocument xmlOutput = new XmlDocument();
            string retCode = string.Empty;
            string retMsg = string.Empty;
            try
            {
                strXmlBuilder.Append("<?xml version=\"1.0\" encoding=\"GBK\"?>");
                strXmlBuilder.Append("<business comment=\"红字通知单撤销\" id=\"HZTZDCX\">");
                xmlOutput.LoadXml(outPutXml);
                retCode = XmlUtil.getNodeText(xmlOutput, "//OUTPUT/RETURN/CODE");
                retMsg = XmlUtil.getNodeText(xmlOutput, "//OUTPUT/RETURN/MESS");
                strXmlBuilder.Append("<body yylxdm = \"1\">");
                strXmlBuilder.AppendLine("<output>");
                // These replies use the six-digit success code "000000" under OUTPUT/RETURN, not
                // the "0000" of the FPXT_COM_OUTPUT envelope.
                if (retCode == "000000")
                {
                    strXmlBuilder.Append("<returncode>").Append("0").AppendLine("</returncode>");
                    strXmlBuilder.Append("<returnmsg>").Append("成功").AppendLine("</returnmsg>");
                }
                else
                {
                    strXmlBuilder.Append("<returncode>").Append(retCode).AppendLine("</returncode>");
                    strXmlBuilder.Append("<returnmsg>").Append(retMsg).AppendLine("</returnmsg>");
                }
                strXmlBuilder.AppendLine("</output>");
                strXmlBuilder.AppendLine("</body>");
                strXmlBuilder.AppendLine("</business>");
            }
            catch (Exception ex)
            {
                strXmlBuilder = new StringBuilder();
                strXmlBuilder.Append("<?xml version=\"1.0\" encoding=\"GBK\"?>");
                strXmlBuilder.Append("<business comment=\"红字通知单撤销\" id=\"HZTZDCX\">");
                strXmlBuilder.Append("<body yylxdm = \"1\">");
                strXmlBuilder.AppendLine("<output>");
                strXmlBuilder.Append("<returncode>").Append("1").AppendLine("</returncode>");
                strXmlBuilder.Append("<returnmsg>").Append("获取红字通知单撤销异常").AppendLine("</returnmsg>");
                strXmlBuilder.AppendLine("</output>");
                strXmlBuilder.AppendLine("</body>");
                strXmlBuilder.AppendLine("</business>");
                Logger.WriteErrLog("获取红字通知单撤销异常:", ex);
            }
            return strXmlBuilder.ToString();
        }

        /// <summary>
        /// 转换通用返回报文
        /// </summary>
        /// <param name="errorMsg"></param>
        /// <param name="comment"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        private string ConvertConmmonOutPut(string errorMsg, string comment = "统一错误报文", string id = "Common")
        {
            StringBuilder strXmlBuilder = new StringBuilder();
            strXmlBuilder = new StringBuilder();
            strXmlBuilder.Append("<?xml version=\"1.0\" encoding=\"GBK\"?>");
            // comment and id are placed into the attributes unescaped. returncode is always "1".
            strXmlBuilder.Append("<business comment=\"" + comment + "\" id=\"" + id + "\">");
            strXmlBuilder.Append("<body yylxdm = \"1\">");
            strXmlBuilder.AppendLine("<output>");
            strXmlBuilder.Append("<returncode>").Append("1").AppendLine("</returncode>");
            // errorMsg is appended as element text as it is, so a device message reaches the reply
            // verbatim.
            strXmlBuilder.Append("<returnmsg>").Append(errorMsg).AppendLine("</returnmsg>");
            strXmlBuilder.AppendLine("</output>");
            strXmlBuilder.AppendLine("</body>");
            strXmlBuilder.AppendLine("</business>");
            return strXmlBuilder.ToString();
        }
        #region 抄报税
        /// <summary>
        /// 转换抄报税请求数据
        /// </summary>
        /// <param name="businessId"></param>
        /// <param name="inputXml"></param>
        /// <param name="fplxdm"></param>
        /// <param name="errMsg"></param>
        /// <returns></returns>
        private string ConvertOutNewsPaperTaxInPut(UInt32 businessId, string inputXml, ref string fplxdm, ref string errMsg)
        {
            StringBuilder strXmlBuilder = new StringBuilder();
            XmlDocument xmlInput = new XmlDocument();
            string output = string.Empty;
            try
            {
                xmlInput.LoadXml(inputXml);
                // Only fplxdm is read from the request. It is echoed by
                // ConvertOutNewsPaperTaxOutPut on success.
                fplxdm = XmlUtil.getNodeText(xmlInput, "//input/fplxdm");
                strXmlBuilder.Append("<?xml version=\"1.0\" encoding=\"GBK\"?>");
                // The body is an FPFP element with an empty DATA. No other request field is sent
                // with command 0700.
                strXmlBuilder.AppendLine("<FPFP>");
                strXmlBuilder.Append("<DATA>").Append("").AppendLine("</DATA>");
                strXmlBuilder.AppendLine("</FPFP>");
                var dataStr = ConvertToBase64(strXmlBuilder.ToString());
                strXmlBuilder = new StringBuilder();
                strXmlBuilder.Append("<?xml version=\"1.0\" encoding=\"GBK\"?>");
                strXmlBuilder.AppendLine("<FPXT_COM_INPUT>");
                // ID 0700 is the tax-report command. The monitor write-back below uses 0701 with
                // the same body.
                strXmlBuilder.Append("<ID>").Append("0700").AppendLine("</ID>");
                strXmlBuilder.Append("<DATA>").Append(dataStr).AppendLine("</DATA>");
                strXmlBuilder.AppendLine("</FPXT_COM_INPUT>");
                // The device reply is returned without checking CODE. ConvertOutNewsPaperTaxOutPut
                // reads it. An empty reply from a failed BatchUpload makes that method's LoadXml
                // throw, giving the "发票抄报结果异常" reply.
                output = BatchUpload(businessId, strXmlBuilder.ToString());
                Logger.WriteLog("抄报税返回报文：" + output, "Log");
            }
            catch (Exception ex)
            {
                Logger.WriteErrLog("抄报税转换异常:", ex);
                // errMsg is set only when loading the request or building the command throws.
                // BatchUpload catches device errors and returns an empty string instead.
                errMsg = "抄报税报文转换异常";
            }
            return output;
        }
        /// <summary>
        /// 转换抄报税数据
        /// </summary>
        /// <param name="outPutXml"></param>
        /// <returns></returns>
        public string ConvertOutNewsPaperTaxOutPut(string outPutXml, string fplxdm)
        {
            StringBuilder strXmlBuilder = new StringBuilder();
            XmlDocument xmlOutput = new XmlDocument();
            string retCode = string.Empty;
            string retMsg = string.Empty;
            try
            {
                strXmlBuilder.Append("<?xml version=\"1.0\" encoding=\"GBK\"?>");
                strXmlBuilder.Append("<business comment=\"发票数据抄报\" id=\"FPSJCB\">");
                // LoadXml runs after the opening business tag is appended. A parse failure still
                // yields well-formed XML, because the catch starts a new builder.
                xmlOutput.LoadXml(outPutXml);
                retCode = XmlUtil.getNodeText(xmlOutput, "//FPXT_COM_OUTPUT/CODE");
                retMsg = XmlUtil.getNodeText(xmlOutput, "//FPXT_COM_OUTPUT/MESS");
                strXmlBuilder.Append("<body yylxdm = \"1\">");
                strXmlBuilder.AppendLine("<output>");
                // fplxdm is echoed only on success.
                if (retCode == "0000")
                {
                    // fplxdm is echoed only on a "0000" reply.
                    strXmlBuilder.Append("<fplxdm>").Append(fplxdm).AppendLine("</fplxdm>");
                    strXmlBuilder.Append("<returncode>").Append("0").AppendLine("</returncode>");
                    strXmlBuilder.Append("<returnmsg>").Append("成功").AppendLine("</returnmsg>");
                }
                else
                {
                    strXmlBuilder.Append("<returncode>").Append(retCode).AppendLine("</returncode>");
                    strXmlBuilder.Append("<returnmsg>").Append(retMsg).AppendLine("</returnmsg>");
                }
                strXmlBuilder.AppendLine("</output>");
                strXmlBuilder.AppendLine("</body>");
                strXmlBuilder.AppendLine("</business>");
            }
            catch (Exception ex)
            {
                strXmlBuilder = new StringBuilder();
                strXmlBuilder.Append("<?xml version=\"1.0\" encoding=\"GBK\"?>");
                strXmlBuilder.Append("<business comment=\"发票数据抄报\" id=\"FPSJCB\">");
                strXmlBuilder.Append("<body yylxdm = \"1\">");
                strXmlBuilder.AppendLine("<output>");
                strXmlBuilder.Append("<returncode>").Append("1").AppendLine("</returncode>");
                strXmlBuilder.Append("<returnmsg>").Append("发票抄报结果异常").AppendLine("</returnmsg>");
                strXmlBuilder.AppendLine("</output>");
                strXmlBuilder.AppendLine("</body>");
                strXmlBuilder.AppendLine("</business>");
                Logger.WriteErrLog("获取抄报结果异常:", ex);
            }
            return strXmlBuilder.ToString();
        }

        #endregion

        #region 监控返写

        /// <summary>
        /// 转换监控返写请求数据
        /// </summary>
        /// <param name="businessId">接口id</param>
        /// <param name="inputXml">入参</param>
        /// <param name="fplxdm">发票类型代码</param>
        /// <param name="errMsg">异常消息</param>
        /// <returns>处理结果</returns>
        private string ConvertMonitorBackToWriteInPut(UInt32 businessId, string inputXml, ref string fplxdm, ref string errMsg)
        {
            StringBuilder strXmlBuilder = new StringBuilder();
            XmlDocument xmlInput = new XmlDocument();
            string output = string.Empty;
            try
            {
                xmlInput.LoadXml(inputXml);
                // fplxdm is read and passed back, but AisinoBusiness does not pass it on to
                // ConvertMonitorBackToWriteOutPut.
                fplxdm = XmlUtil.getNodeText(xmlInput, "//input/fplxdm");
                strXmlBuilder.Append("<?xml version=\"1.0\" encoding=\"GBK\"?>");
                strXmlBuilder.AppendLine("<FPFP>");
                strXmlBuilder.Append("<DATA>").Append("").AppendLine("</DATA>");
                strXmlBuilder.AppendLine("</FPFP>");
                var dataStr = ConvertToBase64(strXmlBuilder.ToString());
                strXmlBuilder = new StringBuilder();
                strXmlBuilder.Append("<?xml version=\"1.0\" encoding=\"GBK\"?>");
                strXmlBuilder.AppendLine("<FPXT_COM_INPUT>");
                // ID 0701 with the same empty FPFP body as the 0700 tax report.
                strXmlBuilder.Append("<ID>").Append("0701").AppendLine("</ID>");
                strXmlBuilder.Append("<DATA>").Append(dataStr).AppendLine("</DATA>");
                strXmlBuilder.AppendLine("</FPXT_COM_INPUT>");
                // Same pattern as the tax report. The code is checked in
                // ConvertMonitorBackToWriteOutPut, which receives this reply as is.
                output = BatchUpload(businessId, strXmlBuilder.ToString());
                Logger.WriteLog("监控反写返回报文：" + output, "Log");
            }
            catch (Exception ex)
            {
                Logger.WriteErrLog("监控反写转换异常:", ex);
                // As in the tax report, only request loading and building can set errMsg here.
                // Device failures arrive as an empty or failing reply.
                errMsg = "监控反写报文转换异常";
            }
            return output;
        }
        /// <summary>
        /// 转换监控返写返回数据
        /// </summary>
        /// <param name="outPutXml"></param>
        /// <returns>返回数据</returns>
        public string ConvertMonitorBackToWriteOutPut(string outPutXml)
        {
            StringBuilder strXmlBuilder = new StringBuilder();
            XmlDocument xmlOutput = new XmlDocument();
            string retCode = string.Empty;
            string retMsg = string.Empty;
            try
            {
                strXmlBuilder.Append("<?xml version=\"1.0\" encoding=\"GBK\"?>");
                strXmlBuilder.Append("<business comment=\"发票监控返写\" id=\"FPJKFX\">");
                xmlOutput.LoadXml(outPutXml);
                retCode = XmlUtil.getNodeText(xmlOutput, "//FPXT_COM_OUTPUT/CODE");
                retMsg = XmlUtil.getNodeText(xmlOutput, "//FPXT_COM_OUTPUT/MESS");
                strXmlBuilder.Append("<body yylxdm = \"1\">");
                strXmlBuilder.AppendLine("<output>");
                // Success needs the envelope CODE "0000". Any other CODE and its MESS are passed
                // back as returncode and returnmsg.
                if (retCode == "0000")
                {
                    strXmlBuilder.Append("<returncode>").Append("0").AppendLine("</returncode>");
                    strXmlBuilder.Append("<returnmsg>").Append("成功").AppendLine("</returnmsg>");
                }
                else
                {
                    strXmlBuilder.Append("<returncode>").Append(retCode).AppendLine("</returncode>");
                    strXmlBuilder.Append("<returnmsg>").Append(retMsg).AppendLine("</returnmsg>");
                }
                strXmlBuilder.AppendLine("</output>");
                strXmlBuilder.AppendLine("</body>");
                strXmlBuilder.AppendLine("</business>");
            }
            catch (Exception ex)
            {
                strXmlBuilder = new StringBuilder();
                strXmlBuilder.Append("<?xml version=\"1.0\" encoding=\"GBK\"?>");
                strXmlBuilder.Append("<business comment=\"发票监控返写\" id=\"FPJKFX\">");
                strXmlBuilder.Append("<body yylxdm = \"1\">");
                strXmlBuilder.AppendLine("<output>");
                strXmlBuilder.Append("<returncode>").Append("1").AppendLine("</returncode>");
                strXmlBuilder.Append("<returnmsg>").Append("发票监控返写结果异常").AppendLine("</returnmsg>");
                strXmlBuilder.AppendLine("</output>");
                strXmlBuilder.AppendLine("</body>");
                strXmlBuilder.AppendLine("</business>");
                Logger.WriteErrLog("发票监控返写结果异常:", ex);
            }

            return strXmlBuilder.ToString();
        }
        #endregion

        #region 购票信息查询

        /// <summary>
        /// 转换购票信息查询请求数据
        /// </summary>
        /// <param name="businessId">接口id</param>
        /// <param name="errMsg">异常信息</param>
        /// <returns>返回数据</returns>
        private string ConvertGPXXCXInPut(UInt32 businessId, ref string errMsg)
        {
            StringBuilder strXmlBuilder = new StringBuilder();
            string output = string.Empty;
            try
            {
                strXmlBuilder.Append("<?xml version=\"1.0\" encoding=\"GBK\"?>");
                strXmlBuilder.AppendLine("<FPFP>");
                strXmlBuilder.Append("<DATA>").Append("").AppendLine("</DATA>");
                strXmlBuilder.AppendLine("</FPFP>");
                var dataStr = ConvertToBase64(strXmlBuilder.ToString());
                strXmlBuilder = new StringBuilder();
                strXmlBuilder.Append("<?xml version=\"1.0\" encoding=\"GBK\"?>");
                strXmlBuilder.AppendLine("<FPXT_COM_INPUT>");
                // ID 1001 with an empty FPFP body. The decoded DATA of a "0000" reply is what
                // ConvertGPXXCXOutPut parses.
                strXmlBuilder.Append("<ID>").Append("1001").AppendLine("</ID>");
                strXmlBuilder.Append("<DATA>").Append(dataStr).AppendLine("</DATA>");
                strXmlBuilder.AppendLine("</FPXT_COM_INPUT>");
                var retOutput = BatchUpload(businessId, strXmlBuilder.ToString());
                Logger.WriteLog("查询发票卷1：" + output, "Log");
                XmlDocument xmlOutput = new XmlDocument();
                // An empty reply from a failed BatchUpload throws here, and the catch sets the
                // fixed errMsg.
                xmlOutput.LoadXml(retOutput);
                string code = XmlUtil.getNodeText(xmlOutput, "//FPXT_COM_OUTPUT/CODE");
                string retMsg = XmlUtil.getNodeText(xmlOutput, "//FPXT_COM_OUTPUT/MESS");
                if (code != "0000")
                {
                    // On a non-"0000" code output stays empty and errMsg carries MESS.
                    // AisinoBusiness then returns ConvertConmmonOutPut without calling
                    // ConvertGPXXCXOutPut.
                    errMsg = retMsg;
                }
                else
                {
                    // On success the decoded inner document is returned. ConvertGPXXCXOutPut
                    // expects it to have OUTPUT/CODE directly under the root.
                    output = XmlUtil.getNodeText(xmlOutput, "//FPXT_COM_OUTPUT/DATA");
                    output = DecodeBase64(output);
                    Logger.WriteLog("解析后：" + output, "Log");
                }
            }
            catch (Exception ex)
            {
                Logger.WriteErrLog("查询局端可下载票源份数转换异常:", ex);
                errMsg = "查询局端可下载票源份数报文转换异常";
            }
            return output;
        }
        /// <summary>
        /// 转换购票信息查询返回数据
        /// </summary>
        /// <param name="outPutXml">出参</param>
        /// <returns>返回数据</returns>
        public string ConvertGPXXCXOutPut(string outPutXml)
        {
            StringBuilder strXmlBuilder = new StringBuilder();
            XmlDocument xmlOutput = new XmlDocument();
            string retCode = string.Empty;
            string retMsg = string.Empty;
            try
            {
                strXmlBuilder.Append("<?xml version=\"1.0\" encoding=\"GBK\"?>");
                strXmlBuilder.Append("<business comment=\"购票信息查询\" id=\"GPXXCX\">");
                xmlOutput.LoadXml(outPutXml);
                // This reads OUTPUT/CODE with the four-digit "0000", unlike the six-digit
                // OUTPUT/RETURN replies.
                retCode = XmlUtil.getNodeText(xmlOutput, "//OUTPUT/CODE");
                retMsg = XmlUtil.getNodeText(xmlOutput, "//OUTPUT/MESS");
                strXmlBuilder.Append("<body yylxdm = \"1\">");
                strXmlBuilder.AppendLine("<output>");
                // These top-level fields are always sent empty. Per-volume data goes in fpdxx
                // below.
                strXmlBuilder.Append("<fplxdm>").Append("").AppendLine("</fplxdm>");
                strXmlBuilder.Append("<fplgbw>").Append("").AppendLine("</fplgbw>");
                strXmlBuilder.Append("<dqfpdm>").Append("").AppendLine("</dqfpdm>");
                strXmlBuilder.Append("<dqfphm>").Append("").AppendLine("</dqfphm>");
                strXmlBuilder.Append("<zsyfs>").Append("").AppendLine("</zsyfs>");

                if (retCode == "0000")
                {
                    // Each InvVolume becomes one group in document order, numbered from 1 in the
                    // xh attribute.
                    System.Xml.XmlNodeList xmlNodes = xmlOutput.SelectNodes("//OUTPUT/DATA/InvVolume");
                    if (xmlNodes != null && xmlNodes.Count > 0)
                    {
                        // count is the number of InvVolume nodes, and xh numbers the groups from
                        // 1.
                        strXmlBuilder.AppendLine("<fpdxx count=\"" + xmlNodes.Count + "\">");
                        for (int j = 0; j < xmlNodes.Count; j++)
                        {
                            strXmlBuilder.AppendLine("<group xh=\"" + (j + 1) + "\">");
                            // Type is the device kind, so "0" comes back as "004". Each InvVolume
                            // must have Type, InvCode, InvNo and Remain.
                            strXmlBuilder.Append("<fplxdm>").Append(RevortInvoiceType(xmlNodes[j].SelectSingleNode("Type").InnerXml)).AppendLine("</fplxdm>");
                            strXmlBuilder.Append("<fpdm>").Append(xmlNodes[j].SelectSingleNode("InvCode").InnerXml).AppendLine("</fpdm>");
                            strXmlBuilder.Append("<qshm>").Append(xmlNodes[j].SelectSingleNode("InvNo").InnerXml).AppendLine("</qshm>");
                            // zzhm, fpfs, lgrq and lgry are always empty. Only kind, code, start
                            // number and remaining count come from the device.
                            strXmlBuilder.Append("<zzhm>").Append("").AppendLine("</zzhm>");
                            strXmlBuilder.Append("<fpfs>").Append("").AppendLine("</fpfs>");
                            // syfs carries Remain as text, unchanged.
                            strXmlBuilder.Append("<syfs>").Append(xmlNodes[j].SelectSingleNode("Remain").InnerXml).AppendLine("</syfs>");
                            strXmlBuilder.Append("<lgrq>").Append("").AppendLine("</lgrq>");
                            strXmlBuilder.Append("<lgry>").Append("").AppendLine("</lgry>");
                            strXmlBuilder.AppendLine("</group>");
                        }
                        strXmlBuilder.AppendLine("</fpdxx>");
                    }
                    else
                    {
                        // When no volume is returned, fpdxx is still written, with count "0".
                        strXmlBuilder.AppendLine("<fpdxx count=\"" + 0 + "\">");
                        strXmlBuilder.AppendLine("</fpdxx>");
                    }
                    // The success code "0" and "成功" are written after fpdxx, whether or not any
                    // volume was listed.
                    strXmlBuilder.Append("<returncode>").Append("0").AppendLine("</returncode>");
                    strXmlBuilder.Append("<returnmsg>").Append("成功").AppendLine("</returnmsg>");
                }
                else
                {
                    strXmlBuilder.Append("<returncode>").Append(retCode).AppendLine("</returncode>");
                    strXmlBuilder.Append("<returnmsg>").Append(retMsg).AppendLine("</returnmsg>");
                }
                strXmlBuilder.AppendLine("</output>");
                strXmlBuilder.AppendLine("</body>");
                strXmlBuilder.AppendLine("</business>");
            }
            catch (Exception ex)
            {
                strXmlBuilder = new StringBuilder();
                strXmlBuilder.Append("<?xml version=\"1.0\" encoding=\"GBK\"?>");
                strXmlBuilder.Append("<business comment=\"购票信息查询\" id=\"GPXXCX\">");
                strXmlBuilder.Append("<body yylxdm = \"1\">");
                strXmlBuilder.AppendLine("<output>");
                strXmlBuilder.Append("<returncode>").Append("1").AppendLine("</returncode>");
                strXmlBuilder.Append("<returnmsg>").Append("购票信息查询结果异常").AppendLine("</returnmsg>");
                strXmlBuilder.AppendLine("</output>");
                strXmlBuilder.AppendLine("</body>");
                strXmlBuilder.AppendLine("</business>");
                Logger.WriteErrLog("购票信息查询结果异常:", ex);
            }

            return strXmlBuilder.ToString();
        }
        #endregion

        #region 网络购票信息查询

        /// <summary>
        /// 转换网络购票信息查询请求数据
        /// </summary>
        /// <param name="businessId"></param>
        /// <param name="errMsg"></param>
        /// <returns></returns>
        private string ConvertWLGPCXInPut(UInt32 businessId, ref string errMsg)
        {
            StringBuilder strXmlBuilder = new StringBuilder();
            string output = string.Empty;
            try
            {
                strXmlBuilder.Append("<?xml version=\"1.0\" encoding=\"GBK\"?>");
                strXmlBuilder.AppendLine("<FPFP>");
                strXmlBuilder.Append("<DATA>").Append("").AppendLine("</DATA>");
                strXmlBuilder.AppendLine("</FPFP>");
                var dataStr = ConvertToBase64(strXmlBuilder.ToString());
                strXmlBuilder = new StringBuilder();
                strXmlBuilder.Append("<?xml version=\"1.0\" encoding=\"GBK\"?>");
                strXmlBuilder.AppendLine("<FPXT_COM_INPUT>");
                // ID 0302 with an empty FPFP body. The reply is checked and decoded as in
                // ConvertGPXXCXInPut.
                strXmlBuilder.Append("<ID>").Append("0302").AppendLine("</ID>");
                strXmlBuilder.Append("<DATA>").Append(dataStr).AppendLine("</DATA>");
                strXmlBuilder.AppendLine("</FPXT_COM_INPUT>");
                var retOutput = BatchUpload(businessId, strXmlBuilder.ToString());
                Logger.WriteLog("查询局端可下载票源份数返回报文：" + retOutput, "Log");
                XmlDocument xmlOutput = new XmlDocument();
                xmlOutput.LoadXml(retOutput);
                string code = XmlUtil.getNodeText(xmlOutput, "//FPXT_COM_OUTPUT/CODE");
                string retMsg = XmlUtil.getNodeText(xmlOutput, "//FPXT_COM_OUTPUT/MESS");
                // A non-"0000" code leaves output empty and puts MESS into errMsg, so the OutPut
                // converter is not called.
                if (code != "0000")
                {
                    errMsg = retMsg;
                }
                else
                {
                    output = XmlUtil.getNodeText(xmlOutput, "//FPXT_COM_OUTPUT/DATA");
                    output = DecodeBase64(output);
                    Logger.WriteLog("解析后：" + output, "Log");
                }
            }
            catch (Exception ex)
            {
                Logger.WriteErrLog("查询局端可下载票源份数转换异常:", ex);
                errMsg = "查询局端可下载票源份数报文转换异常";
            }
            return output;
        }
        /// <summary>
        /// 转换网络购票信息查询响应数据
        /// </summary>
        /// <param name="outPutXml"></param>
        /// <returns></returns>
        public string ConvertWLGPCXOutPut(string outPutXml)
        {
            StringBuilder strXmlBuilder = new StringBuilder();
            XmlDocument xmlOutput = new XmlDocument();
            string retCode = string.Empty;
            string retMsg = string.Empty;
            try
            {
                strXmlBuilder.Append("<?xml version=\"1.0\" encoding=\"GBK\"?>");
                strXmlBuilder.Append("<business comment=\"网络购票信息查询\" id=\"WLGPCX\">");
                xmlOutput.LoadXml(outPutXml);
                // The inner document reports OUTPUT/CODE with four digits, the same success value
                // as the envelope.
                retCode = XmlUtil.getNodeText(xmlOutput, "//OUTPUT/CODE");
                retMsg = XmlUtil.getNodeText(xmlOutput, "//OUTPUT/MESS");
                strXmlBuilder.Append("<body yylxdm = \"1\">");
                strXmlBuilder.AppendLine("<output>");
                if (retCode == "0000")
                {
                    strXmlBuilder.AppendLine("<gpxx>");
                    System.Xml.XmlNodeList xmlNodes = xmlOutput.SelectNodes("//OUTPUT/DATA/FPMX");
                    // SelectNodes on an XmlDocument returns an empty list when nothing matches.
                    // With no FPMX, gpxx is written with no groups.
                    if (xmlNodes.Count > 0)
                    {
                        for (int j = 0; j < xmlNodes.Count; j++)
                        {
                            strXmlBuilder.AppendLine("<group xh=\"" + (j + 1) + "\">");
                            // Each FPMX must have FPZL, FPDM, QSHM and FPFS. FPZL is the device
                            // kind and is reverted to the front-end code.
                            string fplxdm = xmlNodes[j].SelectSingleNode("FPZL").InnerXml;
                            strXmlBuilder.Append("<fplx_dm>").Append(RevortInvoiceType(fplxdm)).AppendLine("</fplx_dm>");
                            strXmlBuilder.Append("<fpdm>").Append(xmlNodes[j].SelectSingleNode("FPDM").InnerXml).AppendLine("</fpdm>");
                            string fphmq = xmlNodes[j].SelectSingleNode("QSHM").InnerXml;
                            string fpfs = xmlNodes[j].SelectSingleNode("FPFS").InnerXml;
                            strXmlBuilder.Append("<fphm_q>").Append(fphmq).AppendLine("</fphm_q>");

                            // End number = start + count - 1, padded back to the start number's
                            // width. QSHM "00001001" with FPFS "50" gives 1050, which becomes
                            // "00001050". Convert.ToInt32 drops the leading zeros, and PadLeft
                            // restores them.
                            string fphmz = (Convert.ToInt32(fphmq) + Convert.ToInt32(fpfs) - 1).ToString();
                            fphmz = fphmz.PadLeft(fphmq.Length, '0');
                            strXmlBuilder.Append("<fphm_z>").Append(fphmz).AppendLine("</fphm_z>");
                            strXmlBuilder.Append("<fs>").Append(fpfs).AppendLine("</fs>");
                            // gpzt is always "0" for every listed batch.
                            strXmlBuilder.Append("<gpzt>").Append("0").AppendLine("</gpzt>");
                            strXmlBuilder.AppendLine("</group>");
                        }
                    }
                    // gpxx is closed after the loop, so a success reply always contains it, empty
                    // or not.
                    strXmlBuilder.AppendLine("</gpxx>");
                    strXmlBuilder.Append("<returncode>").Append("0").AppendLine("</returncode>");
                    strXmlBuilder.Append("<returnmsg>").Append("成功").AppendLine("</returnmsg>");
                }
                else
                {
                    strXmlBuilder.Append("<returncode>").Append(retCode).AppendLine("</returncode>");
                    strXmlBuilder.Append("<returnmsg>").Append(retMsg).AppendLine("</returnmsg>");
                }
                strXmlBuilder.AppendLine("</output>");
                strXmlBuilder.AppendLine("</body>");
                strXmlBuilder.AppendLine("</business>");
            }
            catch (Exception ex)
            {
                strXmlBuilder = new StringBuilder();
                strXmlBuilder.Append("<?xml version=\"1.0\" encoding=\"GBK\"?>");
                strXmlBuilder.Append("<business comment=\"网络购票信息查询\" id=\"WLGPCX\">");
                strXmlBuilder.Append("<body yylxdm = \"1\">");
                strXmlBuilder.AppendLine("<output>");
                strXmlBuilder.Append("<returncode>").Append("1").AppendLine("</returncode>");
                strXmlBuilder.Append("<returnmsg>").Append("网络购票信息查询结果异常").AppendLine("</returnmsg>");
                strXmlBuilder.AppendLine("</output>");
                strXmlBuilder.AppendLine("</body>");
                strXmlBuilder.AppendLine("</business>");
                Logger.WriteErrLog("网络购票信息查询结果异常:", ex);
            }
            return strXmlBuilder.ToString();
        }
        /// <summary>
        /// 转换网络购票响应数据，直接返回写盘成功
        /// </summary>
        /// <param name="inPutXml"></param>
        /// <returns></returns>
        public string ConvertWLGPOutPut(string inPutXml)
        {
            StringBuilder strXmlBuilder = new StringBuilder();
            XmlDocument xmlOutput = new XmlDocument();
            try
            {
                // No device call is made. Every group in the request is reported as "写盘成功", and
                // fplx_dm is echoed from the input.
                xmlOutput.LoadXml(inPutXml);
                // fplxdm comes from //input/fplxdm and is echoed at the top of the reply.
                var fplxdm = XmlUtil.getNodeText(xmlOutput, "//input/fplxdm");
                strXmlBuilder.Append("<?xml version=\"1.0\" encoding=\"GBK\"?>");
                strXmlBuilder.Append("<business comment=\"网络购票\" id=\"WLGP\">");
                xmlOutput.LoadXml(inPutXml);
                strXmlBuilder.Append("<body yylxdm = \"1\">");
                strXmlBuilder.AppendLine("<output>");
                strXmlBuilder.Append("<fplxdm>").Append(fplxdm).AppendLine("</fplxdm>");
                strXmlBuilder.AppendLine("<gpxx>");
                System.Xml.XmlNodeList xmlNodes = xmlOutput.SelectNodes("//input/gpxx/group");
                if (xmlNodes.Count > 0)
                {
                    for (int j = 0; j < xmlNodes.Count; j++)
                    {
                        strXmlBuilder.AppendLine("<group xh=\"" + (j + 1) + "\">");
                        // Each group must contain fplx_dm. A group without it throws into the
                        // catch, and the whole reply turns into the failure form.
                        strXmlBuilder.Append("<fplx_dm>").Append((xmlNodes[j].SelectSingleNode("fplx_dm")).InnerXml).AppendLine("</fplx_dm>");

                        strXmlBuilder.Append("<show>").Append("").AppendLine("</show>");
                        strXmlBuilder.Append("<errCode>").Append("00").AppendLine("</errCode>");
                        strXmlBuilder.Append("<errMsg>").Append("写盘成功").AppendLine("</errMsg>");
                        strXmlBuilder.AppendLine("</group>");
                    }
                }
                strXmlBuilder.AppendLine("</gpxx>");
                strXmlBuilder.Append("<returncode>").Append("0").AppendLine("</returncode>");
                strXmlBuilder.Append("<returnmsg>").Append("成功").AppendLine("</returnmsg>");
                strXmlBuilder.AppendLine("</output>");
                strXmlBuilder.AppendLine("</body>");
                strXmlBuilder.AppendLine("</business>");
            }
            catch (Exception ex)
            {
                // The failure reply lists a single group with fplx_dm "007" and errCode "01",
                // whatever the request contained.
                strXmlBuilder = new StringBuilder();
                strXmlBuilder.Append("<?xml version=\"1.0\" encoding=\"GBK\"?>");
                strXmlBuilder.Append("<business comment=\"网络购票\" id=\"WLGPCX\">");
                strXmlBuilder.Append("<body yylxdm = \"1\">");
                strXmlBuilder.AppendLine("<output>");
                strXmlBuilder.AppendLine("<gpxx>");
                strXmlBuilder.AppendLine("<group xh=\"1\">");
                strXmlBuilder.Append("<fplx_dm>").Append("007").AppendLine("</fplx_dm>");
                strXmlBuilder.Append("<show>").Append("").AppendLine("</show>");
                strXmlBuilder.Append("<errCode>").Append("01").AppendLine("</errCode>");
                strXmlBuilder.Append("<errMsg>").Append("写盘失败").AppendLine("</errMsg>");
                strXmlBuilder.AppendLine("</group>");
                strXmlBuilder.AppendLine("</gpxx>");
                strXmlBuilder.Append("<returncode>").Append("1").AppendLine("</returncode>");
                strXmlBuilder.Append("<returnmsg>").Append("网络购票异常").AppendLine("</returnmsg>");
                strXmlBuilder.AppendLine("</output>");
                strXmlBuilder.AppendLine("</body>");
                strXmlBuilder.AppendLine("</business>");
                Logger.WriteErrLog("网络购票异常:", ex);
            }
            return strXmlBuilder.ToString();
        }
        /// <summary>
        /// 上送写盘情况
        /// </summary>
        /// <param name="businessId"></param>
        /// <param name="inputXml"></param>
        /// <param name="fplxdm"></param>
        /// <param name="errMsg"></param>
        /// <returns></returns>
        private string ConvertWLGPRTNInPut(UInt32 businessId, string inputXml, ref string fplxdm, ref string errMsg)
        {
            StringBuilder strXmlBuilder = new StringBuilder();
            XmlDocument xmlOutput = new XmlDocument();
            string output = string.Empty;
            try
            {
                // xmlOutput first holds the request. It is reloaded with the device reply after
                // BatchUpload.
                xmlOutput.LoadXml(inputXml);
                strXmlBuilder.Append("<?xml version=\"1.0\" encoding=\"GBK\"?>");
                strXmlBuilder.AppendLine("<FPFP>");
                // NO is the current time in whole seconds from GetTimeStamp.
                strXmlBuilder.Append("<NO>").Append(this.GetTimeStamp()).AppendLine("</NO>");
                strXmlBuilder.Append("<DATA>");
                fplxdm = XmlUtil.getNodeText(xmlOutput, "//input/gpxxrtn/group/fplx_dm");
                // The front-end code becomes device kind text; for example "026" gives "51" and
                // "004" gives "0".
                string fplxdmNew = ConvertNewInvoiceType(fplxdm).ToString();
                string fphmq = XmlUtil.getNodeText(xmlOutput, "//input/gpxxrtn/group/fphm_q");
                // Count = end - start + 1. fphm_q "00001001" and fphm_z "00001050" give "50".
                string fpfs = (Convert.ToInt32(XmlUtil.getNodeText(xmlOutput, "//input/gpxxrtn/group/fphm_z")) - Convert.ToInt32(fphmq) + 1).ToString();
                string cmd = "0300";
                // Device kind 51 (front-end "026") is sent with command 0300 and only FPZL and
                // FPSL. Every other kind uses command 0902 and adds FJH, LBDM and QSHM. fplxdm is
                // passed back unconverted, and ConvertWLGPRTNOutPut compares it against "026".
                if (fplxdmNew != "51")
                {
                    strXmlBuilder.Append("<FJH>").Append(extNo).AppendLine("</FJH>");
                    strXmlBuilder.Append("<LBDM>").Append(XmlUtil.getNodeText(xmlOutput, "//input/gpxxrtn/group/fpdm")).AppendLine("</LBDM>");
                    strXmlBuilder.Append("<QSHM>").Append(fphmq).AppendLine("</QSHM>");
                    cmd = "0902";
                }
                // FPZL carries the device kind and FPSL the count computed above. Both are sent
                // for every kind.
                strXmlBuilder.Append("<FPZL>").Append(fplxdmNew).AppendLine("</FPZL>");
                strXmlBuilder.Append("<FPSL>").Append(fpfs).AppendLine("</FPSL>");
                strXmlBuilder.Append("</DATA>");
                strXmlBuilder.AppendLine("</FPFP>");
                var dataStr = ConvertToBase64(strXmlBuilder.ToString());
                strXmlBuilder = new StringBuilder();
                strXmlBuilder.Append("<?xml version=\"1.0\" encoding=\"GBK\"?>");
                strXmlBuilder.AppendLine("<FPXT_COM_INPUT>");
                strXmlBuilder.Append("<ID>").Append(cmd).AppendLine("</ID>");
                strXmlBuilder.Append("<DATA>").Append(dataStr).AppendLine("</DATA>");
                strXmlBuilder.AppendLine("</FPXT_COM_INPUT>");
                // A failed call returns an empty string. LoadXml below then throws, and the catch
                // sets the fixed errMsg.
                var retOutput = BatchUpload(businessId, strXmlBuilder.ToString());
                Logger.WriteLog("局端可下载票源份数返回报文：" + retOutput, "Log");

                xmlOutput.LoadXml(retOutput);
                string code = XmlUtil.getNodeText(xmlOutput, "//FPXT_COM_OUTPUT/CODE");
                string retMsg = XmlUtil.getNodeText(xmlOutput, "//FPXT_COM_OUTPUT/MESS");
                // A non-"0000" code puts MESS into errMsg and leaves output empty, so
                // AisinoBusiness returns the common error XML.
                if (code != "0000")
                {
                    errMsg = retMsg;
                }
                else
                {
                    output = XmlUtil.getNodeText(xmlOutput, "//FPXT_COM_OUTPUT/DATA");
                    output = DecodeBase64(output);
                    Logger.WriteLog("解析后：" + output, "Log");
                }
            }
            catch (Exception ex)
            {
                Logger.WriteErrLog("局端可下载票源份数转换异常:", ex);
                errMsg = "局端可下载票源份数报文转换异常";
            }
            return output;
        }

        /// <summary>
        /// 局端购票发票信息反馈响应数据
        /// </summary>
        /// <param name="fplxdm"></param>
        /// <param name="outPutXml"></param>
        /// <returns></returns>
        public string ConvertWLGPRTNOutPut(string fplxdm, string outPutXml)
        {
            StringBuilder strXmlBuilder = new StringBuilder();
            XmlDocument xmlOutput = new XmlDocument();
            string retCode = string.Empty; string retMsg = string.Empty;
            try
            {
                strXmlBuilder.Append("<?xml version=\"1.0\" encoding=\"GBK\"?>");
                strXmlBuilder.Append("<business comment=\"购票信息反馈\" id=\"WLGPRTN\">");
                xmlOutput.LoadXml(outPutXml);
                // The decoded reply reports OUTPUT/CODE with four digits, as in the other
                // ticket-purchase replies.
                retCode = XmlUtil.getNodeText(xmlOutput, "//OUTPUT/CODE");
                retMsg = XmlUtil.getNodeText(xmlOutput, "//OUTPUT/MESS");
                strXmlBuilder.Append("<body yylxdm = \"1\">");
                strXmlBuilder.AppendLine("<output>");
                if (retCode == "0000")
                {
                    strXmlBuilder.AppendLine("<gprtnxx>");
                    //发票类型为电专时，一个响应节点只对应一份电专文件
                    if (fplxdm!="026") {
                        strXmlBuilder.AppendLine("<group xh=\"1\">");
                        // Non-"026" replies carry one FPJFP block. For example, QSHM "00002001"
                        // with FPFS "10" gives fphm_z "00002010".
                        string fpdm = XmlUtil.getNodeText(xmlOutput, "//OUTPUT/FPJFP/FPDM");
                        string qshm = XmlUtil.getNodeText(xmlOutput, "//OUTPUT/FPJFP/QSHM");
                        string fpfs = XmlUtil.getNodeText(xmlOutput, "//OUTPUT/FPJFP/FPFS");
                        // fplxdm is the front-end code from the request, so RevortInvoiceType
                        // returns it unchanged; for example "004" stays "004".
                        strXmlBuilder.Append("<fplx_dm>").Append(RevortInvoiceType(fplxdm)).AppendLine("</fplx_dm>");
                        strXmlBuilder.Append("<fpdm>").Append(fpdm).AppendLine("</fpdm>");
                        strXmlBuilder.Append("<fphm_q>").Append(qshm).AppendLine("</fphm_q>");
                        string fphmz = (Convert.ToInt32(qshm) + Convert.ToInt32(fpfs) - 1).ToString();
                        fphmz = fphmz.PadLeft(qshm.Length, '0');
                        strXmlBuilder.Append("<fphm_z>").Append(fphmz).AppendLine("</fphm_z>");
                        strXmlBuilder.Append("<gpzt>").Append("0").AppendLine("</gpzt>");
                        strXmlBuilder.AppendLine("</group>");
                    }
                    else
                    {
                        // For "026" the reply lists one FPJ node per batch, each becoming its own
                        // group. xh counts from 1, and nodes are read at j - 1.
                        System.Xml.XmlNodeList xmlNodes = xmlOutput.SelectNodes("//OUTPUT/DATA/FPJ");
                        if (xmlNodes.Count > 0)
                        {
                            for (int j = 1; j <= xmlNodes.Count; j++)
                            {
                                strXmlBuilder.AppendLine("<group xh=\"" + j+ "\">");
                                string fpdm = xmlNodes[j - 1].SelectSingleNode("FPDM").InnerXml;
                                // In the "026" layout the start number is FPHM and the count is
                                // FPSL. They feed the same end-number calculation as the
                                // single-block layout.
                                string qshm = xmlNodes[j - 1].SelectSingleNode("FPHM").InnerXml;
                                string fpfs = xmlNodes[j - 1].SelectSingleNode("FPSL").InnerXml;
                                strXmlBuilder.Append("<fplx_dm>").Append(RevortInvoiceType(fplxdm)).AppendLine("</fplx_dm>");
                                strXmlBuilder.Append("<fpdm>").Append(fpdm).AppendLine("</fpdm>");
                                strXmlBuilder.Append("<fphm_q>").Append(qshm).AppendLine("</fphm_q>");
                                string fphmz = (Convert.ToInt32(qshm) + Convert.ToInt32(fpfs) - 1).ToString();
                                fphmz = fphmz.PadLeft(qshm.Length, '0');
                                strXmlBuilder.Append("<fphm_z>").Append(fphmz).AppendLine("</fphm_z>");
                                strXmlBuilder.Append("<gpzt>").Append("0").AppendLine("</gpzt>");
                                strXmlBuilder.AppendLine("</group>");
                            }
                        }
                    }
                    strXmlBuilder.AppendLine("</gprtnxx>");
                    strXmlBuilder.Append("<returncode>").Append("0").AppendLine("</returncode>");
                    strXmlBuilder.Append("<returnmsg>").Append("成功").AppendLine("</returnmsg>");
                }
                else
                {
                    strXmlBuilder.Append("<returncode>").Append(retCode).AppendLine("</returncode>");
                    strXmlBuilder.Append("<returnmsg>").Append(retMsg).AppendLine("</returnmsg>");
                }
                strXmlBuilder.AppendLine("</output>");
                strXmlBuilder.AppendLine("</body>");
                strXmlBuilder.AppendLine("</business>");
            }
            catch (Exception ex)
            {
                strXmlBuilder = new StringBuilder();
                strXmlBuilder.Append("<?xml version=\"1.0\" encoding=\"GBK\"?>");
                strXmlBuilder.Append("<business comment=\"购票信息反馈\" id=\"WLGPRTN\">");
                strXmlBuilder.Append("<body yylxdm = \"1\">");
                strXmlBuilder.AppendLine("<output>");
                strXmlBuilder.Append("<returncode>").Append("1").AppendLine("</returncode>");
                strXmlBuilder.Append("<returnmsg>").Append("购票信息反馈异常").AppendLine("</returnmsg>");
                strXmlBuilder.AppendLine("</output>");
                strXmlBuilder.AppendLine("</body>");
                strXmlBuilder.AppendLine("</business>");
                Logger.WriteErrLog("购票信息反馈异常:", ex);
            }

            return strXmlBuilder.ToString();
        }
        #endregion

        #region 库存查询
        #region 网上库存查询
        /// <summary>
        /// 转换成品油库存网络查询请求
        /// </summary>
        /// <param name="inputXml"></param>
        /// <param name="errMsg"></param>
        /// <returns></returns>
        private string ConvertRefinedOilOnlineSearchInput(string inputXml, ref string errMsg)
        {
            StringBuilder strXmlBuilder = new StringBuilder();
            XmlDocument xmlInput = new XmlDocument();
            try
            {
                xmlInput.LoadXml(inputXml);
                var cpbm = XmlUtil.getNodeText(xmlInput, "//input/sjfw");
                strXmlBuilder.Append("<?xml version=\"1.0\" encoding=\"GBK\"?>");
                strXmlBuilder.AppendLine("<INPUT>");
                strXmlBuilder.Append("<NSRSBH>").Append(taxNo).AppendLine("</NSRSBH>");
                strXmlBuilder.Append("<FJH>").Append(extNo).AppendLine("</FJH>");
                strXmlBuilder.Append("<SJFW>").Append(cpbm).AppendLine("</SJFW>");
                strXmlBuilder.AppendLine("</INPUT>");
            }
            catch (Exception ex)
            {
                Logger.WriteErrLog("成品油库存网络查询报文转换异常:", ex);
                errMsg = "成品油库存网络查询报文转换异常";
            }
            return strXmlBuilder.ToString();
        }
        /// <summary>
        /// 转换成品油库存网络查询响应
        /// </summary>
        /// <param name="outPutXml"></param>
        /// <returns></returns>
        private string ConvertRefinedOilOnlineSearchOutput(string outPutXml)
        {
            StringBuilder strXmlBuilder = new StringBuilder();
            XmlDocument xmlOutput = new XmlDocument();
            string retCode = string.Empty;
            string retMsg = string.Empty;
            try
            {
                strXmlBuilder.Append("<?xml version=\"1.0\" encoding=\"GBK\"?>");
                strXmlBuilder.Append("<business comment=\"成品油库存网络查询\" id=\"CPYWLCX\">");
                xmlOutput.LoadXml(outPutXml);
                retCode = XmlUtil.getNodeText(xmlOutput, "//OUTPUT/RETURN/CODE");
                retMsg = XmlUtil.getNodeText(xmlOutput, "//OUTPUT/RETURN/MESS");
                strXmlBuilder.Append("<body yylxdm = \"1\">");
                strXmlBuilder.AppendLine("<output>");
                if (retCode == "000000")
                {
                    strXmlBuilder.Append("<kcxx>");
                    strXmlBuilder.Append("<OUTPUT>");
                    strXmlBuilder.Append("<CODE>").Append(retCode).AppendLine("</CODE>");
                    strXmlBuilder.Append("<MESS>").Append(retMsg).AppendLine("</MESS>");
                    strXmlBuilder.Append("<DATA>");
                    strXmlBuilder.Append("<NSRSBH>").Append(taxNo).AppendLine("</NSRSBH>");
                    strXmlBuilder.Append("<SBBH>").Append(diskNo).AppendLine("</SBBH>");
                    // KPJH is always "0" in this reply, not extNo.
                    strXmlBuilder.Append("<KPJH>").Append("0").AppendLine("</KPJH>");
                    strXmlBuilder.Append("<KXZMXS>");
                    System.Xml.XmlNodeList xmlNodes = xmlOutput.SelectNodes("//OUTPUT/DATA/KXZMXS/KXZMX");
                    if (xmlNodes.Count > 0)
                    {
                        foreach (System.Xml.XmlElement xmlEle in xmlNodes)
                        {
                            strXmlBuilder.Append("<KXZMX>");
                            // Each KXZMX must have SPBM and SL. SPBM is re-labelled as KXZFLBM.
                            strXmlBuilder.Append("<KXZFLBM>").Append(xmlEle.SelectSingleNode("SPBM").InnerXml).AppendLine("</KXZFLBM>");
                            strXmlBuilder.Append("<KXZSL>").Append(xmlEle.SelectSingleNode("SL").InnerXml).AppendLine("</KXZSL>");
                            strXmlBuilder.Append("</KXZMX>");
                        }
                    }
                    strXmlBuilder.Append("</KXZMXS>");
                    strXmlBuilder.Append("</DATA>");
                    strXmlBuilder.Append("</OUTPUT>");
                    strXmlBuilder.Append("</kcxx>");
                    strXmlBuilder.Append("<returncode>").Append("0").AppendLine("</returncode>");
                    strXmlBuilder.Append("<returnmsg>").Append("成功").AppendLine("</returnmsg>");
                }
                else
                {
                    strXmlBuilder.Append("<returncode>").Append(retCode).AppendLine("</returncode>");
                    strXmlBuilder.Append("<returnmsg>").Append(retMsg).AppendLine("</returnmsg>");
                }
                strXmlBuilder.AppendLine("</output>");
                strXmlBuilder.AppendLine("</body>");
                strXmlBuilder.AppendLine("</business>");
            }
            catch (Exception ex)
            {
                strXmlBuilder = new StringBuilder();
                strXmlBuilder.Append("<?xml version=\"1.0\" encoding=\"GBK\"?>");
                strXmlBuilder.Append("<business comment=\"成品油库存网络查询\" id=\"CPYWLCX\">");
                strXmlBuilder.Append("<body yylxdm = \"1\">");
                strXmlBuilder.AppendLine("<output>");
                strXmlBuilder.Append("<returncode>").Append("1").AppendLine("</returncode>");
                strXmlBuilder.Append("<returnmsg>").Append("成品油库存网络查询结果异常").AppendLine("</returnmsg>");
                strXmlBuilder.AppendLine("</output>");
                strXmlBuilder.AppendLine("</body>");
                strXmlBuilder.AppendLine("</business>");
                Logger.WriteErrLog("成品油库存网络查询结果异常:", ex);
            }
            return strXmlBuilder.ToString();
        }
        #endregion
        #region 已下载库存查询

        /// <summary>
        /// 转换成品油库存查询请求报文
        /// </summary>
        /// <param name="inputXml"></param>
        /// <param name="errMsg"></param>
        /// <returns></returns>
        private string ConvertRefinedOilSearchInput(string inputXml, ref string errMsg)
        {
            StringBuilder strXmlBuilder = new StringBuilder();
            XmlDocument xmlInput = new XmlDocument();
            try
            {
                xmlInput.LoadXml(inputXml);
                strXmlBuilder.Append("<?xml version=\"1.0\" encoding=\"GBK\"?>");
                strXmlBuilder.AppendLine("<INPUT>");
                strXmlBuilder.Append("<NSRSBH>").Append(taxNo).AppendLine("</NSRSBH>");
                strXmlBuilder.Append("<FJH>").Append(extNo).AppendLine("</FJH>");
                strXmlBuilder.Append("<SPBM>").Append("").AppendLine("</SPBM>");
                strXmlBuilder.AppendLine("</INPUT>");
            }
            catch (Exception ex)
            {
                Logger.WriteErrLog("成品油已下载库存查询报文转换异常:", ex);
                errMsg = "成品油已下载库存查询报文转换异常";
            }
            return strXmlBuilder.ToString();
        }
        /// <summary>
        /// 转换成品油库存查询响应
        /// </summary>
        /// <param name="outPutXml"></param>
        /// <returns></returns>
        private string ConvertRefinedOilSearchOutput(string outPutXml)
        {
            StringBuilder strXmlBuilder = new StringBuilder();
            XmlDocument xmlOutput = new XmlDocument();
            string retCode = string.Empty;
            string retMsg = string.Empty;
            try
            {
                strXmlBuilder.Append("<?xml version=\"1.0\" encoding=\"GBK\"?>");
                strXmlBuilder.Append("<business comment=\"税控盘成品油库存查询\" id=\"SKPCPYCX\">");
                xmlOutput.LoadXml(outPutXml);
                retCode = XmlUtil.getNodeText(xmlOutput, "//OUTPUT/RETURN/CODE");
                retMsg = XmlUtil.getNodeText(xmlOutput, "//OUTPUT/RETURN/MESS");
                strXmlBuilder.Append("<body yylxdm = \"1\">");
                strXmlBuilder.AppendLine("<output>");

                // slxh is always empty and czlx always "0", whatever the device returns.
                strXmlBuilder.Append("<slxh>").Append("").AppendLine("</slxh>");
                //读取明细
                strXmlBuilder.Append("<czlx>").Append("0").AppendLine("</czlx>");
                if (retCode == "000000")
                {
                    strXmlBuilder.Append("<kcb>");
                    System.Xml.XmlNodeList xmlNodes = xmlOutput.SelectNodes("//OUTPUT/DATA/MXS/MX");
                    if (xmlNodes.Count > 0)
                    {
                        foreach (System.Xml.XmlElement xmlEle in xmlNodes)
                        {
                            strXmlBuilder.Append("<row>");
                            strXmlBuilder.Append("<spbm>").Append(xmlEle.SelectSingleNode("SPBM").InnerXml).AppendLine("</spbm>");
                            strXmlBuilder.Append("<sl>").Append(xmlEle.SelectSingleNode("SL").InnerXml).AppendLine("</sl>");
                            strXmlBuilder.Append("</row>");
                        }
                    }
                    strXmlBuilder.Append("</kcb>");
                    strXmlBuilder.Append("<returncode>").Append("0").AppendLine("</returncode>");
                    strXmlBuilder.Append("<returnmsg>").Append("成功").AppendLine("</returnmsg>");
                }
                else
                {
                    strXmlBuilder.Append("<returncode>").Append(retCode).AppendLine("</returncode>");
                    strXmlBuilder.Append("<returnmsg>").Append(retMsg).AppendLine("</returnmsg>");
                }
                strXmlBuilder.AppendLine("</output>");
                strXmlBuilder.AppendLine("</body>");
                strXmlBuilder.AppendLine("</business>");
            }
            catch (Exception ex)
            {
                strXmlBuilder = new StringBuilder();
                strXmlBuilder.Append("<?xml version=\"1.0\" encoding=\"GBK\"?>");
                strXmlBuilder.Append("<business comment=\"税控盘成品油库存查询\" id=\"CPYWLCX\">");
                strXmlBuilder.Append("<body yylxdm = \"1\">");
                strXmlBuilder.AppendLine("<output>");
                strXmlBuilder.Append("<returncode>").Append("1").AppendLine("</returncode>");
                strXmlBuilder.Append("<returnmsg>").Append("成品油库存查询结果异常").AppendLine("</returnmsg>");
                strXmlBuilder.AppendLine("</output>");
                strXmlBuilder.AppendLine("</body>");
                strXmlBuilder.AppendLine("</business>");
                Logger.WriteErrLog("成品油库存查询结果异常:", ex);
            }
            return strXmlBuilder.ToString();
        }
        #endregion
        #endregion
        /// <summary>
        /// 打印过程中发票云当alert保存转义
        /// </summary>
        /// <param name="msg"></param>
        /// <returns></returns>
        private string CodeReplace(string msg)
        {
            if (!string.IsNullOrEmpty(msg))
            {
                // Only < and > are escaped. & is left as is. Null or empty input returns "".
                msg = msg.Replace("<", "&lt;").Replace(">", "&gt;");
                return msg;
            }
            return "";
        }

        private string ConvertDJ(string code)
        {
            // Only the exact text "0.00000000" becomes empty, so zero quantities and prices print
            // blank. "0.0" or "0" pass through.
            if (code == "0.00000000")
            {
                return string.Empty;
            }
            return code;
        }
        /// <summary>
        /// 根据域名查询公共打印模块返回的地址进行转换报文数据（发票信息包含清单名称）
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="invoiceType"></param>
        /// <returns></returns>
        private string GetServerCommonInvoiceXml(XmlDocument doc, string invoiceType, string dyfs, ref string msg)
        {
            StringBuilder strXmlBuilder = new StringBuilder();
            try
            {
                strXmlBuilder.AppendLine("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
                strXmlBuilder.AppendLine("<business id=\"93010\" comment=\"发票打印\">");
                strXmlBuilder.AppendLine("<body yylxdm=\"1\">");
                strXmlBuilder.Append("<fplxdm>").Append(invoiceType).AppendLine("</fplxdm>");
                strXmlBuilder.Append("<dyfs>").Append(dyfs).AppendLine("</dyfs>");
                strXmlBuilder.AppendLine("<kpxx>");
                strXmlBuilder.Append("<fpdm>").Append(XmlUtil.getNodeText(doc, "//OUTPUT/DATA/FPCX/FPDM")).AppendLine("</fpdm>");
                strXmlBuilder.Append("<fphm>").Append(XmlUtil.getNodeText(doc, "//OUTPUT/DATA/FPCX/FPHM")).AppendLine("</fphm>");
                strXmlBuilder.Append("<fpzt>").Append(XmlUtil.getNodeText(doc, "//OUTPUT/DATA/FPCX/KPLX")).AppendLine("</fpzt>");
                strXmlBuilder.Append("<kpfs>").Append("00").AppendLine("</kpfs>");
                var kpsj = XmlUtil.getNodeText(doc, "//OUTPUT/DATA/FPCX/KPSJ");
                // Only the first 8 characters of KPSJ are kept as the date. A KPSJ shorter than 8
                // characters throws into the catch.
                strXmlBuilder.Append("<kprq>").Append(kpsj.Substring(0, 8)).AppendLine("</kprq>");
                strXmlBuilder.Append("<jqbh>").Append(diskNo).AppendLine("</jqbh>");
                // FPMW is base64 text decoded to GBK, then < and > are escaped, because it is
                // placed as element text.
                strXmlBuilder.Append("<skm>").Append(CodeReplace(DecodeBase64(XmlUtil.getNodeText(doc, "//OUTPUT/DATA/FPCX/FPMW")))).AppendLine("</skm>");
                strXmlBuilder.Append("<jym>").Append(XmlUtil.getNodeText(doc, "//OUTPUT/DATA/FPCX/FWM")).AppendLine("</jym>");
                string tspz = XmlUtil.getNodeText(doc, "//OUTPUT/DATA/FPCX/YYSBZ");
                string tspzNew = "00";
                //00普通发票08减按计征02差额征税12转代开发票16转代开退税0000000016其他04农产品
                if (tspz == "0000000090")
                {
                    tspzNew = "08";
                }
                else if (tspz == "0000000060")
                {
                    tspzNew = "02";
                }

                strXmlBuilder.Append("<tspz>").Append(tspzNew).AppendLine("</tspz>");
               
                string yhzcbs = "0";
                // "0000000020", the value SpecialInvoice uses for hsslbs "2", is reported as zsfs
                // "2". Everything else is "0".
                if (tspz == "0000000020")
                {
                    yhzcbs = "2";
                }
                strXmlBuilder.Append("<zsfs>").Append(yhzcbs).AppendLine("</zsfs>");
                strXmlBuilder.Append("<zhsl>").Append("").AppendLine("</zhsl>");
                strXmlBuilder.Append("<xhdwsbh>").Append(XmlUtil.getNodeText(doc, "//OUTPUT/DATA/FPCX/XFSH")).AppendLine("</xhdwsbh>");
                strXmlBuilder.Append("<xhdwmc>").Append(XmlUtil.getNodeText(doc, "//OUTPUT/DATA/FPCX/XFMC")).AppendLine("</xhdwmc>");
                strXmlBuilder.Append("<xhdwdzdh>").Append(XmlUtil.getNodeText(doc, "//OUTPUT/DATA/FPCX/XFDZDH")).AppendLine("</xhdwdzdh>");
                strXmlBuilder.Append("<xhdwyhzh>").Append(XmlUtil.getNodeText(doc, "//OUTPUT/DATA/FPCX/XFYHZH")).AppendLine("</xhdwyhzh>");
                strXmlBuilder.Append("<ghdwsbh>").Append(XmlUtil.getNodeText(doc, "//OUTPUT/DATA/FPCX/GFSH")).AppendLine("</ghdwsbh>");
                strXmlBuilder.Append("<ghdwmc>").Append(XmlUtil.getNodeText(doc, "//OUTPUT/DATA/FPCX/GFMC")).AppendLine("</ghdwmc>");
                strXmlBuilder.Append("<ghdwdzdh>").Append(XmlUtil.getNodeText(doc, "//OUTPUT/DATA/FPCX/GFDZDH")).AppendLine("</ghdwdzdh>");
                strXmlBuilder.Append("<ghdwyhzh>").Append(XmlUtil.getNodeText(doc, "//OUTPUT/DATA/FPCX/GFYHZH")).AppendLine("</ghdwyhzh>");
                strXmlBuilder.AppendLine("<fyxm>");
                //是否开具清单0N1Y
                string qdbz = XmlUtil.getNodeText(doc, "//OUTPUT/DATA/FPCX/QDBZ");
                System.Xml.XmlNodeList xmlNodes = doc.SelectNodes("//OUTPUT/DATA/FPCX/SFXMXX/SFXM");
                // "N" prints every SFXM line. Any other QDBZ prints one summary line that points
                // to the list.
                if (qdbz == "N")
                {
                    if (xmlNodes.Count > 0)
                    {
                        for (int j = 0; j < xmlNodes.Count; j++)
                        {
                            XmlNode xmlNode = xmlNodes[j];
                            strXmlBuilder.AppendLine("<group xh=\"" + (j + 1) + "\">");
                            strXmlBuilder.Append("<spmc>").Append(xmlNode.SelectSingleNode("XMMC").InnerXml).AppendLine("</spmc>");
                            strXmlBuilder.Append("<ggxh>").Append(xmlNode.SelectSingleNode("GGXH").InnerXml).AppendLine("</ggxh>");
                            strXmlBuilder.Append("<dw>").Append(xmlNode.SelectSingleNode("JLDW").InnerXml).AppendLine("</dw>");
                            strXmlBuilder.Append("<spsl>").Append(ConvertDJ(xmlNode.SelectSingleNode("XMSL").InnerXml)).AppendLine("</spsl>");
                            strXmlBuilder.Append("<dj>").Append(ConvertDJ(xmlNode.SelectSingleNode("XMDJ").InnerXml)).AppendLine("</dj>");
                            strXmlBuilder.Append("<je>").Append(xmlNode.SelectSingleNode("XMJE").InnerXml).AppendLine("</je>");
                            strXmlBuilder.Append("<sl>").Append(xmlNode.SelectSingleNode("SL").InnerXml).AppendLine("</sl>");
                            strXmlBuilder.Append("<se>").Append(xmlNode.SelectSingleNode("SE").InnerXml).AppendLine("</se>");
                            strXmlBuilder.Append("<lslbs>").Append(Changelslbs(xmlNode.SelectSingleNode("LSLBS").InnerXml)).AppendLine("</lslbs>");
                            strXmlBuilder.AppendLine("</group>");
                        }
                    }
                }
                else
                {
                    // The summary line's rate is the common rate of all lines. 0.13 and 0.13 give
                    // "0.13"; 0.13 and 0.06 give "". With no SFXM node, xmlNodes[0] throws into
                    // the catch.
                    string sl = xmlNodes[0].SelectSingleNode("SL").InnerXml;
                    for (int j = 0; j < xmlNodes.Count; j++)
                    {
                        if (xmlNodes[j].SelectSingleNode("SL").InnerXml != sl)
                        {
                            sl = string.Empty;
                            break;
                        }
                    }
                    strXmlBuilder.AppendLine("<group xh=\"" + 1 + "\">");
                    strXmlBuilder.Append("<spmc>").Append("（详见销货清单）").AppendLine("</spmc>");
                    strXmlBuilder.Append("<ggxh>").Append(string.Empty).AppendLine("</ggxh>");
                    strXmlBuilder.Append("<dw>").Append(string.Empty).AppendLine("</dw>");
                    //不设置数量，不然影响转换后的明细的数量
                    strXmlBuilder.Append("<spsl>").Append("").AppendLine("</spsl>");
                    strXmlBuilder.Append("<dj>").Append("").AppendLine("</dj>");
                    // The summary line's amount and tax are the invoice totals HJJE and HJSE.
                    strXmlBuilder.Append("<je>").Append(XmlUtil.getNodeText(doc, "//OUTPUT/DATA/FPCX/HJJE")).AppendLine("</je>");
                    strXmlBuilder.Append("<sl>").Append(sl).AppendLine("</sl>");
                    strXmlBuilder.Append("<se>").Append(XmlUtil.getNodeText(doc, "//OUTPUT/DATA/FPCX/HJSE")).AppendLine("</se>");
                    strXmlBuilder.Append("<lslbs>").Append(string.Empty).AppendLine("</lslbs>");
                    strXmlBuilder.AppendLine("</group>");

                }
                strXmlBuilder.AppendLine("</fyxm>");

                strXmlBuilder.Append("<hjje>").Append(XmlUtil.getNodeText(doc, "//OUTPUT/DATA/FPCX/HJJE")).AppendLine("</hjje>");
                strXmlBuilder.Append("<hjse>").Append(XmlUtil.getNodeText(doc, "//OUTPUT/DATA/FPCX/HJSE")).AppendLine("</hjse>");
                strXmlBuilder.Append("<jshj>").Append(XmlUtil.getNodeText(doc, "//OUTPUT/DATA/FPCX/JSHJ")).AppendLine("</jshj>");
                string bz = XmlUtil.getNodeText(doc, "//OUTPUT/DATA/FPCX/BZ");
                strXmlBuilder.Append("<bz>").Append(bz).AppendLine("</bz>");
                strXmlBuilder.Append("<skr>").Append(XmlUtil.getNodeText(doc, "//OUTPUT/DATA/FPCX/SKR")).AppendLine("</skr>");
                strXmlBuilder.Append("<fhr>").Append(XmlUtil.getNodeText(doc, "//OUTPUT/DATA/FPCX/FHR")).AppendLine("</fhr>");
                strXmlBuilder.Append("<kpr>").Append(XmlUtil.getNodeText(doc, "//OUTPUT/DATA/FPCX/KPR")).AppendLine("</kpr>");
                strXmlBuilder.AppendLine("</kpxx>");
                strXmlBuilder.AppendLine("</body>");
                strXmlBuilder.AppendLine("</business>");
            }
            catch (Exception ex)
            {

                Logger.WriteErrLog("转换打印报文错误:" + strXmlBuilder.ToString() + "------" + ex.ToString());
                strXmlBuilder = new StringBuilder();
                strXmlBuilder.AppendLine("<?xml version=\"1.0\" encoding=\"gbk\"?>");
                strXmlBuilder.AppendLine("<business id=\"93010\" comment=\"发票打印\">");
                strXmlBuilder.AppendLine("<body>");
                strXmlBuilder.Append("<returncode>").Append("1").AppendLine("</returncode>");
                strXmlBuilder.Append("<returnmsg>").Append("打印报文转换异常").AppendLine("</returnmsg>");
                strXmlBuilder.AppendLine("</body>");
                strXmlBuilder.AppendLine("</business>");
                msg = "打印报文转换异常";
            }
            return strXmlBuilder.ToString();
        }

        private string Changelslbs(string slbs)
        {
            // "3" becomes "0". Any other value is returned as is.
            if (slbs == "3")
            {
                return "0";
            }
            return slbs;
        }
        /// <summary>
        /// 根据域名查询公共打印模块返回的地址进行转换报文数据（发票信息包含清单名称）
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="invoiceType"></param>
        /// <returns></returns>
        private string GetServerCommonListXml(XmlDocument doc, string invoiceType, string dyfs, ref string msg)
        {
            StringBuilder strXmlBuilder = new StringBuilder();
            try
            {
                strXmlBuilder.AppendLine("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
                strXmlBuilder.AppendLine("<business id=\"93010\" comment=\"发票打印\">");
                strXmlBuilder.AppendLine("<body yylxdm=\"1\">");
                strXmlBuilder.Append("<fplxdm>").Append(invoiceType).AppendLine("</fplxdm>");
                strXmlBuilder.Append("<dyfs>").Append(dyfs).AppendLine("</dyfs>");
                // The list variant always sends tdbz "0" and prints every SFXM line, whatever QDBZ
                // is.
                strXmlBuilder.Append("<tdbz>").Append("0").AppendLine("</tdbz>");
                strXmlBuilder.AppendLine("<kpxx>");
                strXmlBuilder.Append("<fpdm>").Append(XmlUtil.getNodeText(doc, "//OUTPUT/DATA/FPCX/FPDM")).AppendLine("</fpdm>");
                strXmlBuilder.Append("<fphm>").Append(XmlUtil.getNodeText(doc, "//OUTPUT/DATA/FPCX/FPHM")).AppendLine("</fphm>");
                var kpsj = XmlUtil.getNodeText(doc, "//OUTPUT/DATA/FPCX/KPSJ");
                strXmlBuilder.Append("<kprq>").Append(kpsj.Substring(0, 8)).AppendLine("</kprq>");

                string tspz = XmlUtil.getNodeText(doc, "//OUTPUT/DATA/FPCX/YYSBZ");
                string tspzNew = "00";
                //00普通发票08减按计征02差额征税12转代开发票16转代开退税0000000016其他04农产品
                if (tspz == "0000000090")
                {
                    tspzNew = "08";
                }
                else if (tspz == "0000000060")
                {
                    tspzNew = "02";
                }
                strXmlBuilder.Append("<tspz>").Append(tspzNew).AppendLine("</tspz>");
                string yhzcbs = "0";
                if (tspz == "0000000020")
                {
                    yhzcbs = "2";
                }
                strXmlBuilder.Append("<zsfs>").Append(yhzcbs).AppendLine("</zsfs>");
                strXmlBuilder.Append("<zhsl>").Append("").AppendLine("</zhsl>");
                strXmlBuilder.Append("<xhdwmc>").Append(XmlUtil.getNodeText(doc, "//OUTPUT/DATA/FPCX/XFMC")).AppendLine("</xhdwmc>");
                strXmlBuilder.Append("<ghdwmc>").Append(XmlUtil.getNodeText(doc, "//OUTPUT/DATA/FPCX/GFMC")).AppendLine("</ghdwmc>");
                strXmlBuilder.Append("<bz>").Append(XmlUtil.getNodeText(doc, "//OUTPUT/DATA/FPCX/BZ")).AppendLine("</bz>");
                strXmlBuilder.AppendLine("<qdxm>");
                System.Xml.XmlNodeList xmlNodes = doc.SelectNodes("//OUTPUT/DATA/FPCX/SFXMXX/SFXM");
                if (xmlNodes.Count > 0)
                {
                    for (int j = 0; j < xmlNodes.Count; j++)
                    {
                        XmlNode xmlNode = xmlNodes[j];
                        strXmlBuilder.AppendLine("<group xh=\"" + (j + 1) + "\">");
                        // Each SFXM must have FPHXZ besides the fields the invoice variant reads.
                        strXmlBuilder.Append("<fphxz>").Append(xmlNode.SelectSingleNode("FPHXZ").InnerXml).AppendLine("</fphxz>");
                        strXmlBuilder.Append("<spmc>").Append(xmlNode.SelectSingleNode("XMMC").InnerXml).AppendLine("</spmc>");
                        strXmlBuilder.Append("<ggxh>").Append(xmlNode.SelectSingleNode("GGXH").InnerXml).AppendLine("</ggxh>");
                        strXmlBuilder.Append("<dw>").Append(xmlNode.SelectSingleNode("JLDW").InnerXml).AppendLine("</dw>");
                        strXmlBuilder.Append("<spsl>").Append(ConvertDJ(xmlNode.SelectSingleNode("XMSL").InnerXml)).AppendLine("</spsl>");
                        strXmlBuilder.Append("<dj>").Append(ConvertDJ(xmlNode.SelectSingleNode("XMDJ").InnerXml)).AppendLine("</dj>");
                        strXmlBuilder.Append("<je>").Append(xmlNode.SelectSingleNode("XMJE").InnerXml).AppendLine("</je>");
                        strXmlBuilder.Append("<sl>").Append(xmlNode.SelectSingleNode("SL").InnerXml).AppendLine("</sl>");
                        strXmlBuilder.Append("<se>").Append(xmlNode.SelectSingleNode("SE").InnerXml).AppendLine("</se>");
                        strXmlBuilder.Append("<lslbs>").Append(Changelslbs(xmlNode.SelectSingleNode("LSLBS").InnerXml)).AppendLine("</lslbs>");
                        strXmlBuilder.AppendLine("</group>");
                    }
                }
                strXmlBuilder.AppendLine("</qdxm>");
                strXmlBuilder.AppendLine("</kpxx>");
                strXmlBuilder.AppendLine("</body>");
                strXmlBuilder.AppendLine("</business>");
            }
            catch (Exception ex)
            {
                Logger.WriteErrLog("转换打印报文错误:" + strXmlBuilder.ToString() + "------" + ex.ToString());
                strXmlBuilder = new StringBuilder();
                strXmlBuilder.AppendLine("<?xml version=\"1.0\" encoding=\"gbk\"?>");
                strXmlBuilder.AppendLine("<business id=\"93010\" comment=\"发票打印\">");
                strXmlBuilder.AppendLine("<body>");
                strXmlBuilder.Append("<returncode>").Append("1").AppendLine("</returncode>");
                strXmlBuilder.Append("<returnmsg>").Append("打印报文转换异常").AppendLine("</returnmsg>");
                strXmlBuilder.AppendLine("</body>");
                strXmlBuilder.AppendLine("</business>");
                msg = "打印报文转换异常";
            }
            return strXmlBuilder.ToString();
        }
        #region 外部引用

         
        /// <summary>
        /// 爱信诺业务总流程
        /// </summary>
        /// <param name="businessId"></param>
        /// <param name="inputJson"></param>
        /// <returns></returns>
        public string AisinoBusiness(UInt32 businessId, string inputJson)
        {
            // Checked before buzLockerObj is taken. While an invoice is being issued, every other
            // call gets this busy reply at once instead of queuing behind the lock. The flag is
            // set and cleared only in the OpenInvoice branch below.
            if (isOpening)
            {
                return JsonConvert.SerializeObject(new ElectronicReturnInfo
                {
                    data = new ReturnData(),
                    msg = "当前有发票开具中，请稍后重试。",
                    result = "false"
                });
            }
            String outputStr = string.Empty;
            // input carries the intermediate result of a two-step branch, the InPut converter's
            // return value, which the matching OutPut converter then reads.
            String input = string.Empty;
            lock (buzLockerObj)
            {
                // Every request replaces the static goldTax with a fresh GoldTax, so no property
                // set by an earlier request carries into this one. All the private helpers read
                // and write this shared field. The whole dispatch runs under buzLockerObj so that
                // two requests never interleave their property settings on the same instance.
                goldTax = new GoldTax();
                if (businessId == WelneFen.Model.OperateConstants.OpenInvoice)
                {
                    // isOpening is set only after buzLockerObj is held. A request that passed the
                    // check just before this line still waits on the lock instead of getting the
                    // busy reply.
                    isOpening = true;
                    String msg = string.Empty;
                    string fplxdm = string.Empty;
                    // operate "2" is passed through to both the convert step and OpenAndUpload.
                    ConvertOpenInvoiceInput(businessId, inputJson, "2", ref fplxdm, ref msg);
                    if (!string.IsNullOrEmpty(msg))
                    {
                        var error = new ElectronicReturnInfo();
                        error.data = new ReturnData();
                        error.msg = msg;
                        error.result = "false";
                        // isOpening is cleared on both the early return and after OpenAndUpload.
                        // Both helpers catch their own exceptions, so neither path leaves it set.
                        isOpening = false;
                        return JsonConvert.SerializeObject(error);
                    }
                    // The issue runs only when conversion left msg empty. OpenAndUpload returns
                    // JSON for both success and failure.
                    outputStr = OpenAndUpload(businessId, "2", fplxdm);
                    isOpening = false;
                }
                else if (businessId == WelneFen.Model.OperateConstants.SearchInvoice)
                {
                    // SearchInvoice and RemainInvoice share this converter. The businessId decides
                    // which GoldTax path Operate takes.
                    outputStr = ConvertSearchInvoiceNumInput(businessId, inputJson);
                }
                else if (businessId == WelneFen.Model.OperateConstants.RemainInvoice)
                {
                    outputStr = ConvertSearchInvoiceNumInput(businessId, inputJson);
                }
                else if (businessId == WelneFen.Model.OperateConstants.PrintInvoice || businessId == WelneFen.Model.OperateConstants.PrintInvoiceBill)
                {
                    // PrintInvoiceBill prints the list (isQD true), and PrintInvoice prints the
                    // invoice.
                    outputStr = ConvertPrintInvoiceInput(businessId, inputJson, businessId == WelneFen.Model.OperateConstants.PrintInvoiceBill);
                }
                else if (businessId == WelneFen.Model.OperateConstants.InvoiceMessage)
                {
                    // The reply is JSON built from the decoded status document, with one taxRate
                    // entry per Fpzl kind plus InvoiceTypeCode and Dqbh.
                    outputStr = ConvertInvoiceMessageOutput(businessId);
                }
                else if (businessId == WelneFen.Model.OperateConstants.TaxDiskQualification)
                {
                    outputStr = ConvertTaxDiskQualificationOutput(businessId);
                }
                else if (businessId == WelneFen.Model.OperateConstants.InvoiceInvalid)
                {
                    outputStr = ConvertInvoiceInvalidInput(businessId, inputJson);
                }
                else if (businessId == WelneFen.Model.OperateConstants.GetTaxAuthorityCode)
                {
                    // GetTaxAuthorityCode always gets the not-supported reply with the default
                    // message. No device call is made.
                    outputStr = ConvertTaxDiskOtherOutput();
                }
                else if (businessId == WelneFen.Model.OperateConstants.SearchInvoiceInfo)
                {
                    string retMsg = string.Empty;
                    outputStr = ConvertSearchInvoiceInput(businessId, inputJson, ref retMsg);
                }
                else if (businessId == WelneFen.Model.OperateConstants.InvoiceUpload)
                {
                    // InvoiceUpload makes no device call and returns an empty string.
                    outputStr = string.Empty;
                }
                else if (businessId == WelneFen.Model.OperateConstants.RedLetterUpload)
                {
                    string errMsg = string.Empty;
                    string fplxdm = string.Empty;
                    // inputJson is parsed here as XML. The red-letter, tax-report, monitor and
                    // ticket branches likewise use LoadXml, while the issue, query, print and void
                    // branches parse JSON.
                    input = ConvertHZTZDSCInPut(businessId, inputJson, ref fplxdm, ref errMsg);
                    if (!string.IsNullOrEmpty(errMsg))
                    {
                        // Early error returns skip the result log at the end of the lock block.
                        return ConvertConmmonOutPut(errMsg, "红字通知单上传", "HZTZDSC");
                    }
                    // ConvertHZTZDSCOutPut receives the decoded FPXT document and the front-end
                    // fplxdm read from //input/fplxdm.
                    outputStr = ConvertHZTZDSCOutPut(input, fplxdm);
                }
                else if (businessId == WelneFen.Model.OperateConstants.RedLetterDownLoad)
                {
                    string errMsg = string.Empty;
                    string fplxdm = string.Empty;
                    input = ConvertHZTZDXZInPut(businessId, inputJson, ref fplxdm, ref errMsg);
                    if (!string.IsNullOrEmpty(errMsg))
                    {
                        return ConvertConmmonOutPut(errMsg, "红字通知单下载", "HZTZDXZ");
                    }
                    outputStr = ConvertHZTZDXZOutPut(input, fplxdm);
                }
                else if (businessId == WelneFen.Model.OperateConstants.OnlineTax)
                {
                    string errMsg = string.Empty;
                    string fplxdm = string.Empty;
                    // input is the raw envelope reply here, not decoded DATA, because
                    // ConvertOutNewsPaperTaxOutPut reads FPXT_COM_OUTPUT/CODE itself.
                    input = ConvertOutNewsPaperTaxInPut(businessId, inputJson, ref fplxdm, ref errMsg);
                    if (!string.IsNullOrEmpty(errMsg))
                    {
                        return ConvertConmmonOutPut(errMsg, "发票数据抄报", "FPSJCB");
                    }
                    outputStr = ConvertOutNewsPaperTaxOutPut(input, fplxdm);
                }
                else if (businessId == WelneFen.Model.OperateConstants.MonitorBackToWrite)
                {
                    string errMsg = string.Empty;
                    string fplxdm = string.Empty;
                    input = ConvertMonitorBackToWriteInPut(businessId, inputJson, ref fplxdm, ref errMsg);
                    if (!string.IsNullOrEmpty(errMsg))
                    {
                        return ConvertConmmonOutPut(errMsg, "发票监控返写", "FPJKFX");
                    }
                    // As with the tax report, the undecoded envelope reply is handed over, and its
                    // CODE is checked in the OutPut converter.
                    outputStr = ConvertMonitorBackToWriteOutPut(input);
                }
                else if (businessId == WelneFen.Model.OperateConstants.WLGPCX)
                {
                    string errMsg = string.Empty;
                    // On success input is the decoded inner document, whose OUTPUT/CODE and FPMX
                    // list ConvertWLGPCXOutPut reads.
                    input = ConvertWLGPCXInPut(businessId, ref errMsg);
                    if (!string.IsNullOrEmpty(errMsg))
                    {
                        return ConvertConmmonOutPut(errMsg, "网络购票信息查询", "WLGPCX");
                    }
                    outputStr = ConvertWLGPCXOutPut(input);
                }
                else if (businessId == WelneFen.Model.OperateConstants.WLGP)
                {
                    // The reply is built only from the request's groups, with no device command,
                    // so it needs no lock beyond buzLockerObj.
                    outputStr = ConvertWLGPOutPut(inputJson);
                }
                else if (businessId == WelneFen.Model.OperateConstants.WLGPRTN)
                {
                    string errMsg = string.Empty;
                    string fplxdm = string.Empty;
                    input = ConvertWLGPRTNInPut(businessId, inputJson, ref fplxdm, ref errMsg);
                    if (!string.IsNullOrEmpty(errMsg))
                    {
                        return ConvertConmmonOutPut(errMsg, "购票信息反馈", "WLGPRTN");
                    }
                    // fplxdm is the front-end code from the request's group. ConvertWLGPRTNOutPut
                    // uses it to choose between the FPJFP and FPJ reply layouts.
                    outputStr = ConvertWLGPRTNOutPut(fplxdm, input);
                }
                else if (businessId == WelneFen.Model.OperateConstants.GPXXCX)
                {
                    string errMsg = string.Empty;
                    input = ConvertGPXXCXInPut(businessId, ref errMsg);
                    if (!string.IsNullOrEmpty(errMsg))
                    {
                        return ConvertConmmonOutPut(errMsg, "购票信息查询", "GPXXCX");
                    }
                    outputStr = ConvertGPXXCXOutPut(input);
                }
                else if (businessId == WelneFen.Model.OperateConstants.DISKSTATUS)
                {
                    // This id returns the device's envelope XML as a string, not JSON, unlike the
                    // other two ids that send the same status query.
                    outputStr = ConvertDiskStatusOutput(businessId);
                }
                else
                {
                    // Every id not handled above gets the "not supported" reply with ReturnCode
                    // "1".
                    outputStr = ConvertTaxDiskOtherOutput("该版本开票软件暂不支持此功能。");
                }
                Logger.WriteLog("操作结果:" + outputStr, "Log");
            }
            return outputStr;
        }
        /// <summary>
        /// 初始化接口
        /// </summary>
        public GoldInfo InitializeV3(string keyPwd)
        {
            // RetCode -1 marks a failure found here: an empty password, a pretx failure or an
            // exception. Any other RetCode comes from OpenCard.
            GoldInfo initializeResult = new GoldInfo();
            try
            {
                // Only emptiness of keyPwd is checked here.
                if (string.IsNullOrEmpty(keyPwd))
                {
                    initializeResult.RetCode = -1;
                    initializeResult.RetMsg = "证书口令为空";
                    Logger.WriteErrLog("证书口令为空");
                    return initializeResult;
                }
                // pretx must return 0 before the card is opened. Any other value stops
                // initialization without touching goldTax.
                if (pretx() != 0)
                {
                    initializeResult.RetCode = -1;
                    initializeResult.RetMsg = "初始化组件进程失败，请重试。";
                    Logger.WriteErrLog("初始化组件进程失败，请重试。");
                    return initializeResult;
                }
                Logger.WriteLog("开始axn初始化", "Log");
                // The instance opened here stays in goldTax after the method returns. This method
                // does not take buzLockerObj, and AisinoBusiness stores its own new GoldTax at the
                // start of every request.
                goldTax = new GoldTax();
                goldTax.OpenCard();
                // RetCode and RetMsg are copied whatever the outcome, so a failed open reports the
                // device's own code and message.
                initializeResult.RetCode = goldTax.RetCode;
                initializeResult.RetMsg = goldTax.RetMsg;
                Logger.WriteLog("axn初始化结果：" + initializeResult.RetCode + ",retMsg:" + initializeResult.RetMsg, "Log");
                // 1011 is the only code treated as opened. Only then are extNo, taxNo and diskNo
                // set, and the red-letter, list and file helpers rely on these statics.
                if (initializeResult.RetCode == 1011)
                {
                    // Set only after a successful OpenCard.
                    goldTax.UploadInvoiceAuto = 1;
                    initializeResult.CompanyName = goldTax.CorpName;
                    initializeResult.ExtNo = goldTax.MachineNo.ToString();
                    extNo = goldTax.MachineNo.ToString();
                    taxNo = goldTax.TaxCode;
                    // diskNo takes goldTax.CheckCode.
                    diskNo = goldTax.CheckCode;
                    initializeResult.TaxNo = taxNo;
                    initializeResult.DiskNo = diskNo;
                }
            }
            catch (Exception ex)
            {
                // An exception overrides any result copied earlier in the try, including a
                // successful 1011 whose later property reads threw.
                initializeResult.RetCode = -1;
                initializeResult.RetMsg = "初始化异常";
                Logger.WriteErrLog("初始化异常：" + ex.ToString());
            }
            return initializeResult;
        }
        /// <summary>
        /// Finds the install folder once per process and caches it in filePath. It uses the App
        /// Paths Path value plus "bin", or, when that value is empty, the folder of the uninstall
        /// command.
        /// </summary>
        private string GetPath()
        {
            try
            {
                // The first non-empty result is cached in the static filePath, and later calls
                // skip the registry.
                if (!string.IsNullOrEmpty(filePath))
                {
                    return filePath;
                }
                // Both subkeys are opened with writable set to true, which requires write access
                // to that part of HKEY_LOCAL_MACHINE. A denied open throws, and the catch below
                // logs it.
                RegistryKey regKey = Registry.LocalMachine;
                string aisinoPath = regKey.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\App Paths\\aisino.skfp.exe", true).GetValue("Path").ToString();
                // The uninstall entry is consulted only when the Path value exists but is empty. A
                // missing key or value throws before this test.
                if (string.IsNullOrEmpty(aisinoPath))
                {
                    string registStr = @"SOFTWARE\Microsoft\Windows\CurrentVersion\";
                    aisinoPath = regKey.OpenSubKey(registStr, true).OpenSubKey(@"Uninstall\开票软件", true).GetValue("UninstallString").ToString();
                    string[] paths = aisinoPath.Split('\\');
                    for (int i = 0; i < (paths.Length - 1); i++)
                    {
                        filePath += paths[i] + "\\";
                    }
                }
                else
                {
                    // The App Paths Path value gets "bin" appended; for example, a Path of C:\App
                    // gives C:\App\bin.
                    filePath = Path.Combine(aisinoPath, "bin");
                }

            }
            catch (Exception ex)
            {
                // A missing key or a failed OpenSubKey throws. The error is logged, and filePath
                // is returned as it was, null on first use.
                Logger.WriteErrLog("获取开票软件安装目录时异常" + ex.ToString());
            }
            return filePath;
        }
        #endregion
    }
}
