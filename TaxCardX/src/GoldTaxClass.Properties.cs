/*
 * Declares every IGoldTax property on the class with the same type and accessors. Each accessor is
 * an extern with no body that the runtime supplies, so the class stores nothing: every get reads
 * from the object and every set writes to it at once. Get-only members return results, set-only
 * members take inputs, and only InfoTypeCode and InfoNumber allow both. Any change to a type or
 * accessor here needs the same change in IGoldTax.
 */
using System;
using System.Runtime.CompilerServices;

namespace TaxCardX
{
    /// <summary>
    /// The property accessors of IGoldTax, forwarded by the runtime to the COM object like the methods.
    /// </summary>
    public partial class GoldTaxClass
    {
        /// <summary>
        /// Result members are get-only, so .NET code can read them but never reset them. Each read
        /// asks the object again and reflects what it holds at that moment.
        /// </summary>
        public virtual extern short RetCode { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] get; }
        public virtual extern string RetMsg { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] get; }
        /// <summary>
        /// CorpName, TaxCode and CheckCode come back as strings and MachineNo as a short, all
        /// read-only.
        /// </summary>
        public virtual extern string CorpName { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] get; }
        public virtual extern string TaxCode { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] get; }
        public virtual extern short MachineNo { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] get; }
        public virtual extern string CheckCode { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] get; }
        /// <summary>
        /// Write-only: with no getter, reading UploadInvoiceAuto or CheckEWM does not compile.
        /// Nothing is kept on the .NET side, so a caller that needs the last value it set must keep
        /// its own copy.
        /// </summary>
        public virtual extern short UploadInvoiceAuto { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] set; }
        public virtual extern short CheckEWM { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] set; }
        /// <summary>
        /// InvStock is the one int here; the other integer members are 16-bit shorts, limited to
        /// -32768 through 32767.
        /// </summary>
        public virtual extern int InvStock { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] get; }
        public virtual extern short InfoKind { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] set; }
        /// <summary>
        /// These are the only members with both accessors. Each accessor carries its own MethodImpl
        /// attribute, so removing either one breaks every caller that uses it.
        /// </summary>
        public virtual extern string InfoTypeCode { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] set; }
        public virtual extern int InfoNumber { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] set; }
        /// <summary>
        /// InfoDate comes back as a DateTime, which the runtime converts from the object's date
        /// value.
        /// </summary>
        public virtual extern DateTime InfoDate { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] get; }
        /// <summary>
        /// Amounts are doubles, so decimal fractions are approximate: 0.1 plus 0.2 reads as
        /// 0.30000000000000004. Round them, for example with Math.Round(x, 2), before comparing or
        /// showing them.
        /// </summary>
        public virtual extern double InfoAmount { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] get; }
        public virtual extern double InfoTaxAmount { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] get; }
        public virtual extern string Cipher { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] get; }
        public virtual extern string Info { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] get; }
        /// <summary>
        /// The Info group's client and seller details are set-only strings; a written value cannot
        /// be read back through this class.
        /// </summary>
        public virtual extern string InfoClientName { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] set; }
        public virtual extern string InfoClientTaxCode { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] set; }
        public virtual extern string InfoClientBankAccount { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] set; }
        public virtual extern string InfoClientAddressPhone { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] set; }
        public virtual extern string InfoSellerBankAccount { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] set; }
        public virtual extern string InfoSellerAddressPhone { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] set; }
        /// <summary>
        /// InfoTaxRate is a short, so only whole numbers go through: 13 is accepted, while a double
        /// such as 13.5 needs an explicit cast, which truncates it to 13.
        /// </summary>
        public virtual extern short InfoTaxRate { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] set; }
        public virtual extern string InfoNotes { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] set; }
        public virtual extern string InfoInvoicer { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] set; }
        public virtual extern string InfoChecker { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] set; }
        public virtual extern string InfoCashier { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] set; }
        public virtual extern string InfoListName { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] set; }
        public virtual extern string InfoBillNumber { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] set; }
        public virtual extern short InfoShowPrtDlg { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] set; }
        public virtual extern short GoodsListFlag { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] set; }
        /// <summary>
        /// There is one ListGoodsName, ListTaxItem, ListStandard and ListUnit each, not arrays;
        /// each set sends a single value and keeps none.
        /// </summary>
        public virtual extern string ListGoodsName { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] set; }
        public virtual extern string ListTaxItem { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] set; }
        public virtual extern string ListStandard { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] set; }
        public virtual extern string ListUnit { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] set; }
        /// <summary>
        /// Quantities and money are doubles set one value at a time; ListPriceKind beside them is a
        /// short.
        /// </summary>
        public virtual extern double ListNumber { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] set; }
        public virtual extern double ListPrice { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] set; }
        public virtual extern double ListAmount { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] set; }
        public virtual extern double ListTaxAmount { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] set; }
        public virtual extern short ListPriceKind { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] set; }
        /// <summary>
        /// These seller members are separate from InfoSellerBankAccount and InfoSellerAddressPhone
        /// above, and each is set on its own.
        /// </summary>
        public virtual extern string SellerAddress { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] set; }
        public virtual extern string SellerPhone { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] set; }
        public virtual extern string SellerAccount { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] set; }
        public virtual extern string SellerBank { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] set; }
        /// <summary>
        /// IDCard through PeopleNo are all set-only strings, so numeric-looking values such as
        /// Tonnage or PeopleNo go as text, for example 5 as "5".
        /// </summary>
        public virtual extern string IDCard { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] set; }
        public virtual extern string VehicleKind { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] set; }
        public virtual extern string BrandModel { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] set; }
        public virtual extern string OriginPlace { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] set; }
        public virtual extern string QualityCertificate { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] set; }
        public virtual extern string ImpCertificateNo { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] set; }
        public virtual extern string CommInspectionNo { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] set; }
        public virtual extern string EngineNo { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] set; }
        public virtual extern string VehicleNo { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] set; }
        public virtual extern string ManufacturerName { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] set; }
        public virtual extern string Tonnage { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] set; }
        public virtual extern string PeopleNo { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] set; }
        /// <summary>
        /// The only double outside the Info and List groups, and set-only like them.
        /// </summary>
        public virtual extern double AmountTaxTotal { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] set; }
    }
}
