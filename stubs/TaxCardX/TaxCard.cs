// Stand-in for the tax card (金税盘) that the COM server TaxCardX.GoldTax drives: the members AXNOperate calls,
// answered from the card's settings and its store (Store.cs). Written from those calls only.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;

namespace TaxCardX.Stub
{
    /// <summary>
    /// The card refuses: the operation's code less 10 (e.g. 4001 for Invoice) with this message.
    /// </summary>
    internal class Refusal : Exception
    {
        public Refusal(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// Stand-in for the tax card: a new instance per request, every one working on the same store file. Success
    /// codes are those AXNOperate tests: OpenCard 1011, GetInfo 3011, Invoice 4011, PrintInv 5011, CancelInv 6011,
    /// QryInv 9011.
    /// </summary>
    public partial class TaxCard
    {
        private static readonly object Gate = new object();
        private static readonly int Pid = Process.GetCurrentProcess().Id;
        private readonly Settings settings = Settings.Load();
        private readonly List<Line> lines = new List<Line>();
        private Invoice issued;
        /// <summary>Goods tax code of the line being added, from command 1100.</summary>
        private string goodsNo;

        public short RetCode { get; private set; }
        public string RetMsg { get; private set; }
        public string CorpName => settings?.CorpName;
        public string TaxCode => settings?.TaxCode;
        public short MachineNo => settings?.MachineNo ?? 0;
        /// <summary>The check code of the invoice just issued; before one, the device number (AXNOperate reads both).</summary>
        public string CheckCode => issued != null ? issued.CheckCode : settings?.DeviceNo;
        public short UploadInvoiceAuto { get; set; }
        public short CheckEWM { get; set; }
        public int InvStock { get; private set; }
        public short InfoKind { get; set; }
        public string InfoTypeCode { get; set; }
        public int InfoNumber { get; set; }
        public DateTime InfoDate { get; private set; }
        public double InfoAmount { get; private set; }
        public double InfoTaxAmount { get; private set; }
        public string Cipher { get; private set; }
        public string Info { get; private set; }
        public string InfoClientName { get; set; }
        public string InfoClientTaxCode { get; set; }
        public string InfoClientBankAccount { get; set; }
        public string InfoClientAddressPhone { get; set; }
        public string InfoSellerBankAccount { get; set; }
        public string InfoSellerAddressPhone { get; set; }
        /// <summary>Rate in percent; 150 is 1.5%.</summary>
        public short InfoTaxRate { get; set; }
        public string InfoNotes { get; set; }
        public string InfoInvoicer { get; set; }
        public string InfoChecker { get; set; }
        public string InfoCashier { get; set; }
        public string InfoListName { get; set; }
        public string InfoBillNumber { get; set; }
        public short InfoShowPrtDlg { get; set; }
        /// <summary>1 prints the goods list, 0 the invoice.</summary>
        public short GoodsListFlag { get; set; }
        public string ListGoodsName { get; set; }
        public string ListTaxItem { get; set; }
        public string ListStandard { get; set; }
        public string ListUnit { get; set; }
        public double ListNumber { get; set; }
        public double ListPrice { get; set; }
        public double ListAmount { get; set; }
        public double ListTaxAmount { get; set; }
        /// <summary>1: ListAmount includes the tax.</summary>
        public short ListPriceKind { get; set; }
        public string SellerAddress { get; set; }
        public string SellerPhone { get; set; }
        public string SellerAccount { get; set; }
        public string SellerBank { get; set; }
        public string IDCard { get; set; }
        public string VehicleKind { get; set; }
        public string BrandModel { get; set; }
        public string OriginPlace { get; set; }
        public string QualityCertificate { get; set; }
        public string ImpCertificateNo { get; set; }
        public string CommInspectionNo { get; set; }
        public string EngineNo { get; set; }
        public string VehicleNo { get; set; }
        public string ManufacturerName { get; set; }
        public string Tonnage { get; set; }
        public string PeopleNo { get; set; }
        public double AmountTaxTotal { get; set; }

        /// <summary>
        /// Runs work on the store (the caller holds Gate, one lock for all instances); the store is saved only when work succeeds.
        /// </summary>
        private T Use<T>(bool mustBeOpen, Func<Store, T> work)
        {
            if (settings == null)
            {
                throw new Refusal("未检测到金税盘");
            }
            var store = Store.Load(settings);
            if (mustBeOpen && store.OpenedBy != Pid)
            {
                throw new Refusal("金税盘未开启");
            }
            var result = work(store);
            store.Save();
            return result;
        }

        private void Run(short ok, Func<Store, string> work)
        {
            lock (Gate)
            {
                try
                {
                    RetMsg = Use(ok != 1011, work);
                    RetCode = ok;
                }
                catch (Refusal refusal)
                {
                    RetCode = (short)(ok - 10);
                    RetMsg = refusal.Message;
                }
            }
        }

        public void OpenCard()
        {
            Run(1011, store =>
            {
                store.OpenedBy = Pid;
                return "金税盘开启成功";
            });
        }

        private InvoiceKind KindOf(short kind)
        {
            return settings.Kinds.FirstOrDefault(k => k.Kind == kind) ?? throw new Refusal("金税盘无此发票种类授权：" + kind);
        }

        private static Volume Current(Store store, short kind)
        {
            return store.Volumes.FirstOrDefault(v => v.Kind == kind && v.Remain() > 0);
        }

        /// <summary>Current code, next number and stock of InfoKind.</summary>
        public void GetInfo()
        {
            Run(3011, store =>
            {
                KindOf(InfoKind);
                var volume = Current(store, InfoKind);
                InfoTypeCode = volume?.Code ?? "";
                InfoNumber = volume?.Next ?? 0;
                InvStock = store.Volumes.Where(v => v.Kind == InfoKind).Sum(v => v.Remain());
                return "查询成功";
            });
        }

        /// <summary>Clears the invoice header.</summary>
        public void InvInfoInit()
        {
            InfoClientName = InfoClientTaxCode = InfoClientBankAccount = InfoClientAddressPhone = null;
            InfoSellerBankAccount = InfoSellerAddressPhone = InfoNotes = InfoListName = InfoBillNumber = null;
            InfoInvoicer = InfoChecker = InfoCashier = null;
            InfoTaxRate = 0;
            issued = null;
        }

        public void ClearInvList()
        {
            lines.Clear();
        }

        public void InvListInit()
        {
            lines.Clear();
        }

        /// <summary>Adds the List* fields, InfoTaxRate and the goods code of command 1100 as one line.</summary>
        public void AddInvList()
        {
            lines.Add(new Line
            {
                Name = ListGoodsName,
                Standard = ListStandard,
                Unit = ListUnit,
                Number = ListNumber,
                Price = ListPrice,
                Amount = ListPriceKind == 1 ? ListAmount - ListTaxAmount : ListAmount,
                Tax = ListTaxAmount,
                Rate = Rate(),
                GoodsNo = goodsNo
            });
            goodsNo = null;
        }

        /// <summary>InfoTaxRate as a fraction.</summary>
        private double Rate()
        {
            return InfoTaxRate >= 100 ? InfoTaxRate / 10000.0 : InfoTaxRate / 100.0;
        }

        /// <summary>
        /// Issues the lines added as the next number of InfoKind's current volume, within the kind's rates and limit.
        /// </summary>
        public void Invoice()
        {
            Run(4011, store =>
            {
                var kind = KindOf(InfoKind);
                if (lines.Count == 0 && InfoKind == 12)
                {
                    // A motor-vehicle invoice has no goods list: AmountTaxTotal at InfoTaxRate, less its tax.
                    var net = Math.Round(AmountTaxTotal / (1 + Rate()), 2);
                    lines.Add(new Line { Name = BrandModel, Amount = net, Tax = Math.Round(AmountTaxTotal - net, 2), Rate = Rate(), GoodsNo = goodsNo });
                }
                if (lines.Count == 0)
                {
                    throw new Refusal("发票没有商品明细");
                }
                var rate = lines.FirstOrDefault(l => !kind.Allows(l.Rate));
                if (rate != null)
                {
                    throw new Refusal("税率" + rate.Rate + "不在授权范围内");
                }
                var amount = Math.Round(lines.Sum(l => l.Amount), 2);
                if (amount > kind.Limit)
                {
                    throw new Refusal("金额超过开票限额" + kind.Limit);
                }
                var volume = Current(store, InfoKind) ?? throw new Refusal("无可用发票");
                var invoice = new Invoice
                {
                    Kind = InfoKind,
                    Code = volume.Code,
                    Number = volume.Next++,
                    Date = DateTime.Now,
                    Amount = amount,
                    Tax = Math.Round(lines.Sum(l => l.Tax), 2),
                    Lines = lines.ToList(),
                    Head = new Dictionary<string, string>
                    {
                        ["GFMC"] = InfoClientName, ["GFSH"] = InfoClientTaxCode, ["GFYHZH"] = InfoClientBankAccount, ["GFDZDH"] = InfoClientAddressPhone,
                        ["XFMC"] = CorpName, ["XFSH"] = TaxCode, ["XFYHZH"] = InfoSellerBankAccount, ["XFDZDH"] = InfoSellerAddressPhone,
                        ["BZ"] = InfoNotes, ["KPR"] = InfoInvoicer, ["FHR"] = InfoChecker, ["SKR"] = InfoCashier,
                        ["QDBZ"] = string.IsNullOrEmpty(InfoListName) ? "N" : "Y"
                    }
                };
                var hash = SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes(string.Join("|", TaxCode, invoice.Code, invoice.Number, invoice.Date.Ticks, invoice.Amount, invoice.Tax, InfoClientTaxCode)));
                invoice.CheckCode = string.Concat(hash.Take(20).Select(b => b % 10));
                invoice.Cipher = Convert.ToBase64String(hash);
                store.Invoices.Add(invoice);
                issued = invoice;
                InfoTypeCode = invoice.Code;
                InfoNumber = invoice.Number;
                InfoDate = invoice.Date;
                InfoAmount = invoice.Amount;
                InfoTaxAmount = invoice.Tax;
                Cipher = invoice.Cipher;
                return "发票开具成功";
            });
        }

        /// <summary>The invoice named by InfoKind, InfoTypeCode and InfoNumber.</summary>
        private Invoice Find(Store store)
        {
            return store.Invoices.FirstOrDefault(i => i.Kind == InfoKind && i.Code == InfoTypeCode && i.Number == InfoNumber) ?? throw new Refusal("发票不存在：" + InfoTypeCode + "-" + InfoNumber);
        }

        /// <summary>Prints the invoice, or with GoodsListFlag 1 its goods list, on the printer set by command 0600.</summary>
        public void PrintInv()
        {
            Run(5011, store =>
            {
                var invoice = Find(store);
                if (string.IsNullOrEmpty(store.Printer))
                {
                    throw new Refusal("未设置打印机");
                }
                if (GoodsListFlag == 1 && invoice.Head["QDBZ"] != "Y")
                {
                    throw new Refusal("该发票没有销货清单");
                }
                return (GoodsListFlag == 1 ? "清单" : "发票") + "已送打印机" + store.Printer;
            });
        }

        public void CancelInv()
        {
            Run(6011, store =>
            {
                var invoice = Find(store);
                if (invoice.Cancelled)
                {
                    throw new Refusal("发票已作废，请确认原发票存在并且是非作废状态");
                }
                invoice.Cancelled = true;
                return "发票作废成功";
            });
        }

        /// <summary>Puts the invoice into Info as FPXT/OUTPUT/DATA/FPCX.</summary>
        public void QryInv()
        {
            Run(9011, store =>
            {
                var i = Find(store);
                var fpcx = new XElement("FPCX",
                    new XElement("FPZL", i.Kind), new XElement("FPDM", i.Code), new XElement("FPHM", i.Number.ToString("D8")),
                    new XElement("KPSJ", i.Date.ToString("yyyyMMddHHmmss")), new XElement("ZFBZ", i.Cancelled ? "Y" : "N"),
                    i.Head.Select(h => new XElement(h.Key, h.Value)),
                    new XElement("HJJE", Money(i.Amount)), new XElement("HJSE", Money(i.Tax)), new XElement("JSHJ", Money(i.Amount + i.Tax)),
                    new XElement("FWM", i.CheckCode), new XElement("FPMW", i.Cipher),
                    new XElement("SFXMXX", i.Lines.Select(l => new XElement("SFXM",
                        new XElement("XMMC", l.Name), new XElement("GGXH", l.Standard), new XElement("JLDW", l.Unit),
                        new XElement("XMSL", l.Number), new XElement("XMDJ", l.Price), new XElement("XMJE", Money(l.Amount)),
                        new XElement("SL", l.Rate), new XElement("SE", Money(l.Tax)), new XElement("SPBM", l.GoodsNo)))));
                Info = Declaration + Output(new XElement("DATA", fpcx)).ToString(SaveOptions.DisableFormatting);
                return "查询成功";
            });
        }

        /// <summary>Uploads the issued invoices not yet uploaded (AXNOperate only logs the answer).</summary>
        public void UploadInvoice()
        {
            Run(0, store =>
            {
                var pending = store.Invoices.Where(i => !i.Uploaded).ToList();
                pending.ForEach(i => i.Uploaded = true);
                return "已上传发票" + pending.Count + "份";
            });
        }

        private static string Money(double value)
        {
            return Math.Round(value, 2).ToString("0.00", Store.Invariant);
        }

        /// <summary>Not called by the project.</summary>
        public void CloseCard()
        {
            throw new NotSupportedException();
        }

        /// <summary>Not called by the project.</summary>
        public void MakeInv()
        {
            throw new NotSupportedException();
        }

        /// <summary>Not called by the project.</summary>
        public void EnHand()
        {
            throw new NotSupportedException();
        }

        /// <summary>Not reached: AXNOperate answers 1797 as not supported before its call.</summary>
        public void UpdateInvoiceStatus()
        {
            throw new NotSupportedException();
        }

        /// <summary>Not called by the project.</summary>
        public string BatchUpdate(string param)
        {
            throw new NotSupportedException();
        }
    }
}
