// Stand-in data of the tax card (金税盘) behind TaxCardX.GoldTax: its identity read from TaxCardX.json, and the
// store of what the card holds, shared by every instance and process through one file.
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace TaxCardX.Stub
{
    /// <summary>
    /// The card's identity: TaxCardX.json beside the program.
    /// </summary>
    internal class Settings
    {
        public string TaxCode;
        public string CorpName;
        public short MachineNo;
        public string DeviceNo;
        /// <summary>Taxpayer kind: 1 general, 8 small-scale, 5 transfer.</summary>
        public string Nsrxz;
        public List<InvoiceKind> Kinds;
        /// <summary>Volumes on the card when its store is first made.</summary>
        public List<Volume> Volumes;
        /// <summary>Volumes the tax bureau offers for purchase.</summary>
        public List<Volume> Bureau;

        public static Settings Load()
        {
            var path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TaxCardX.json");
            return File.Exists(path) ? JsonConvert.DeserializeObject<Settings>(File.ReadAllText(path)) : null;
        }
    }

    /// <summary>
    /// An invoice kind the card may issue: device kind code, rates (";"-separated, with a trailing ";") and limit.
    /// </summary>
    internal class InvoiceKind
    {
        public short Kind;
        public string Slv1;
        public string Slv2;
        public double Limit;

        public bool Allows(double rate)
        {
            return (Slv1 + Slv2).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Any(r => Math.Abs(double.Parse(r, Store.Invariant) - rate) < 1e-9);
        }
    }

    /// <summary>
    /// A volume of invoice numbers: Next is the number the next invoice takes.
    /// </summary>
    internal class Volume
    {
        public short Kind;
        public string Code;
        public int Start;
        public int Count;
        public int Next;

        public int Remain()
        {
            return Start + Count - Next;
        }
    }

    internal class Line
    {
        public string Name;
        public string Standard;
        public string Unit;
        public double Number;
        public double Price;
        public double Amount;
        public double Tax;
        public double Rate;
        public string GoodsNo;
    }

    internal class Invoice
    {
        public short Kind;
        public string Code;
        public int Number;
        public DateTime Date;
        public double Amount;
        public double Tax;
        public bool Cancelled;
        public bool Uploaded;
        public string CheckCode;
        public string Cipher;
        /// <summary>Header fields by their query-reply element names (GFMC, XFSH, BZ, QDBZ, ...).</summary>
        public Dictionary<string, string> Head;
        public List<Line> Lines;
    }

    /// <summary>
    /// An uploaded red-letter form: its request XML with ResBillNo, StatusDM and StatusMC added.
    /// </summary>
    internal class Form
    {
        public string ReqBillNo;
        public string ResBillNo;
        /// <summary>yyyyMMdd</summary>
        public string Date;
        public string Xml;
    }

    /// <summary>
    /// What the card holds, kept in TaxCardX.store.json beside the program, or in the file named by the
    /// environment variable TAXCARDX_STORE.
    /// </summary>
    internal class Store
    {
        public static readonly IFormatProvider Invariant = System.Globalization.CultureInfo.InvariantCulture;

        /// <summary>Process id of the program that opened the card.</summary>
        public int OpenedBy;
        public string Printer;
        /// <summary>Tax data filed (抄报) and not yet written back (反写).</summary>
        public bool Reported;
        public List<Volume> Volumes;
        /// <summary>Bureau volumes taken into stock, as "code/start".</summary>
        public List<string> Taken = new List<string>();
        public List<Invoice> Invoices = new List<Invoice>();
        public List<Form> Forms = new List<Form>();

        private static string Path()
        {
            return Environment.GetEnvironmentVariable("TAXCARDX_STORE") ?? System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TaxCardX.store.json");
        }

        public static Store Load(Settings settings)
        {
            if (File.Exists(Path()))
            {
                return JsonConvert.DeserializeObject<Store>(File.ReadAllText(Path()));
            }
            return new Store { Volumes = settings.Volumes.Select(v => new Volume { Kind = v.Kind, Code = v.Code, Start = v.Start, Count = v.Count, Next = v.Start }).ToList() };
        }

        public void Save()
        {
            File.WriteAllText(Path(), JsonConvert.SerializeObject(this, Formatting.Indented));
        }
    }
}
