// Stand-in for the tax card's command channel (TaxCardX.GoldTax BatchUpload): the FPXT_COM_INPUT envelopes that
// AXNOperate sends, answered as FPXT_COM_OUTPUT from the card's settings and store.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace TaxCardX.Stub
{
    public partial class TaxCard
    {
        private const string Declaration = "<?xml version=\"1.0\" encoding=\"GBK\"?>";
        private static readonly Encoding Gbk = Encoding.GetEncoding("GB2312");

        /// <summary>
        /// Answers &lt;FPXT_COM_INPUT&gt;&lt;ID/&gt;&lt;DATA&gt;base64(GBK xml)&lt;/DATA&gt; with CODE "0000" and the reply
        /// document in DATA, or CODE "0001" and the reason.
        /// </summary>
        public string BatchUpload(string param)
        {
            var envelope = XDocument.Parse(param).Root;
            var text = (string)envelope.Element("DATA");
            var input = string.IsNullOrWhiteSpace(text) ? null : XDocument.Parse(Gbk.GetString(Convert.FromBase64String(text))).Root;
            string code = "0000", mess = "成功", data = "";
            lock (Gate)
            {
                try
                {
                    var reply = Use(true, store => Command((string)envelope.Element("ID"), input, store));
                    data = reply == null ? "" : Convert.ToBase64String(Gbk.GetBytes(reply.ToString(SaveOptions.DisableFormatting)));
                }
                catch (Refusal refusal)
                {
                    code = "0001";
                    mess = refusal.Message;
                }
            }
            return Declaration + new XElement("FPXT_COM_OUTPUT", new XElement("CODE", code), new XElement("MESS", mess), new XElement("DATA", data)).ToString(SaveOptions.DisableFormatting);
        }

        /// <summary>&lt;FPXT&gt;&lt;OUTPUT&gt; with CODE "0000" and the content.</summary>
        private static XElement Output(params object[] content)
        {
            return new XElement("FPXT", new XElement("OUTPUT", new XElement("CODE", "0000"), new XElement("MESS", "成功"), content));
        }

        private static string Text(XElement parent, string name)
        {
            return (string)parent.Element(name) ?? "";
        }

        private static double Number(XElement parent, string name)
        {
            return double.Parse(Text(parent, name), Store.Invariant);
        }

        private XElement Command(string id, XElement input, Store store)
        {
            switch (id)
            {
                case "1100":
                    return GoodsNo(input.Element("INPUT").Element("GoodsNo"));
                case "0600":
                    store.Printer = Text(input.Element("DATA"), "DYJMC");
                    return string.IsNullOrEmpty(store.Printer) ? throw new Refusal("打印机名称为空") : (XElement)null;
                case "0400":
                    return Status();
                case "0200":
                    return RedForm(input.Element("INPUT").Element("RedInvReqBill"), store);
                case "0201":
                    return RedForms(input.Element("INPUT"), store);
                case "0700":
                    store.Reported = true;
                    return null;
                case "0701":
                    store.Reported = store.Reported ? false : throw new Refusal("尚未抄报，不能反写监控");
                    return null;
                case "1001":
                    return Output(new XElement("DATA", store.Volumes.Where(v => v.Remain() > 0).Select(v => new XElement("InvVolume",
                        new XElement("Type", v.Kind), new XElement("InvCode", v.Code), new XElement("InvNo", v.Start.ToString("D8")), new XElement("Remain", v.Remain())))));
                case "0302":
                    return Output(new XElement("DATA", Offers(store).Select(v => new XElement("FPMX",
                        new XElement("FPZL", v.Kind), new XElement("FPDM", v.Code), new XElement("QSHM", v.Start.ToString("D8")), new XElement("FPFS", v.Count)))));
                case "0902":
                    return TakeVolume(input.Element("DATA"), store);
                case "0300":
                    return TakeVolumes(input.Element("DATA"), store);
                default:
                    throw new Refusal("不支持的命令：" + id);
            }
        }

        /// <summary>1100: the goods tax code (19 digits) of the line AddInvList adds next.</summary>
        private XElement GoodsNo(XElement goods)
        {
            var no = Text(goods, "GoodsTaxNo");
            if (no.Length != 19 || !no.All(char.IsDigit))
            {
                throw new Refusal("商品和服务税收分类编码不正确：" + no);
            }
            goodsNo = no;
            return null;
        }

        /// <summary>0400: device number, taxpayer kind, the kinds with their rates, and the limits.</summary>
        private XElement Status()
        {
            Func<string, short, XElement> limit = (name, kind) => settings.Kinds.Where(k => k.Kind == kind).Select(k => new XElement(name, Money(k.Limit))).FirstOrDefault();
            return new XElement("Jssbztcx",
                new XElement("Jssbxx", new XElement("Dqbh", settings.DeviceNo), new XElement("Nsrxz", settings.Nsrxz),
                    new XElement("Slv", settings.Kinds.Select(k => new XElement("Fpzl", new XAttribute("Slv1", k.Slv1), new XAttribute("Slv2", k.Slv2), k.Kind)))),
                new XElement("Zzszyptfp", limit("Zyfpkpxe", 0), limit("Ptfpkpxe", 2)),
                new XElement("Dzfp", limit("Dzkpxe", 51)),
                new XElement("Jdcxstyfp", limit("Dzkpxe", 12)));
        }

        /// <summary>
        /// 0200: checks and keeps a red-letter form; the answer's StatusDM is TZD0000 with its number, or the reason.
        /// </summary>
        private XElement RedForm(XElement bill, Store store)
        {
            if (Text(bill, "ReqNsrsbh") != settings.TaxCode)
            {
                throw new Refusal("申请方税号与金税盘不符");
            }
            var goods = bill.Element("RedInvReqBillMx").Elements("GoodsMx").ToList();
            string no = "", status = "TZD0000", name = "审核通过";
            int invNo;
            if (store.Forms.Any(f => f.ReqBillNo == Text(bill, "ReqBillNo")))
            {
                status = "TZD0061";
                name = "申请单已上传";
            }
            else if (Number(bill, "Amount") >= 0 || Math.Abs(Number(bill, "Amount") - goods.Sum(g => Number(g, "GoodsJE"))) > 0.005 || Math.Abs(Number(bill, "Tax") - goods.Sum(g => Number(g, "GoodsSE"))) > 0.005)
            {
                status = "TZD0071";
                name = "金额、税额须为负数并等于明细合计";
            }
            else if (Text(bill, "ReqMemo") == "0000000100" && !store.Invoices.Any(i => i.Code == Text(bill, "TypeCode") && int.TryParse(Text(bill, "InvNo"), out invNo) && i.Number == invNo && !i.Cancelled))
            {
                status = "TZD0082";
                name = "销方申请的蓝字发票不在本盘或已作废";
            }
            else
            {
                var date = Text(bill, "Date").Replace("-", "");
                no = date + (store.Forms.Count + 1).ToString("D8");
                bill.Add(new XElement("ResBillNo", no), new XElement("StatusDM", status), new XElement("StatusMC", name));
                store.Forms.Add(new Form { ReqBillNo = Text(bill, "ReqBillNo"), ResBillNo = no, Date = date, Xml = bill.ToString(SaveOptions.DisableFormatting) });
            }
            return Output(new XElement("DATA", new XElement("RedInvReqBill", new XElement("ResBillNo", no), new XElement("StatusDM", status), new XElement("StatusMC", name))));
        }

        /// <summary>0201: the kept forms by number and date range, one page.</summary>
        private XElement RedForms(XElement query, Store store)
        {
            if (Text(query, "NSRSBH") != settings.TaxCode)
            {
                throw new Refusal("纳税人识别号与金税盘不符");
            }
            string no = Text(query, "XXBBH"), from = Text(query, "TKRQ_Q").Replace("-", ""), to = Text(query, "TKRQ_Z").Replace("-", "");
            int page = int.Parse(Text(query, "PAGENO")), size = int.Parse(Text(query, "PAGESIZE"));
            var found = store.Forms.Where(f => (no == "" || f.ResBillNo == no) && string.CompareOrdinal(f.Date, from) >= 0 && (to == "" || string.CompareOrdinal(f.Date, to) <= 0)).ToList();
            return Output(new XElement("DATA", new XElement("TOTAL", found.Count), found.Skip((page - 1) * size).Take(size).Select(f => XElement.Parse(f.Xml))));
        }

        /// <summary>Bureau volumes not yet taken into stock.</summary>
        private List<Volume> Offers(Store store)
        {
            return settings.Bureau.Where(v => !store.Taken.Contains(v.Code + "/" + v.Start)).ToList();
        }

        private static void Take(Store store, Volume offer)
        {
            store.Taken.Add(offer.Code + "/" + offer.Start);
            store.Volumes.Add(new Volume { Kind = offer.Kind, Code = offer.Code, Start = offer.Start, Count = offer.Count, Next = offer.Start });
        }

        /// <summary>0902: takes the bureau volume named by kind, code (LBDM) and start number into stock.</summary>
        private XElement TakeVolume(XElement data, Store store)
        {
            var offer = Offers(store).FirstOrDefault(v => v.Kind.ToString() == Text(data, "FPZL") && v.Code == Text(data, "LBDM") && v.Start.ToString("D8") == Text(data, "QSHM"))
                ?? throw new Refusal("局端没有该发票卷：" + Text(data, "LBDM") + "/" + Text(data, "QSHM"));
            if (offer.Count.ToString() != Text(data, "FPSL"))
            {
                throw new Refusal("发票份数与局端不符");
            }
            Take(store, offer);
            return Output(new XElement("FPJFP", new XElement("FPDM", offer.Code), new XElement("QSHM", offer.Start.ToString("D8")), new XElement("FPFS", offer.Count)));
        }

        /// <summary>0300: takes the kind's bureau volumes, in order, as far as FPSL invoices reach.</summary>
        private XElement TakeVolumes(XElement data, Store store)
        {
            var left = int.Parse(Text(data, "FPSL"));
            var taken = new List<Volume>();
            foreach (var offer in Offers(store).Where(v => v.Kind.ToString() == Text(data, "FPZL")))
            {
                if (offer.Count <= left)
                {
                    left -= offer.Count;
                    Take(store, offer);
                    taken.Add(offer);
                }
            }
            if (taken.Count == 0)
            {
                throw new Refusal("局端没有可下载的发票");
            }
            return Output(new XElement("DATA", taken.Select(v => new XElement("FPJ", new XElement("FPDM", v.Code), new XElement("FPHM", v.Start.ToString("D8")), new XElement("FPSL", v.Count)))));
        }
    }
}
