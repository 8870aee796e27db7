/*
 * Lists the card's properties with the access each one has, so the compiler lets callers only read
 * results, only write inputs, and both read and write InfoTypeCode and InfoNumber. GoldTaxClass
 * declares the same list, accessor for accessor.
 */
using System;

namespace TaxCardX
{
    /// <summary>
    /// The properties of the card that AXNOperate reads or sets, each with the access its callers use. Their DispIds are
    /// not known, so none is given; they follow the methods in the vtable.
    /// </summary>
    public partial interface IGoldTax
    {
        /// <summary>
        /// With no DispId, each accessor is reached by its position. Inserting, removing or
        /// reordering a member, or adding or dropping a get or set, moves every later accessor to
        /// another slot. InfoTypeCode and InfoNumber take one slot per accessor.
        /// </summary>
        short RetCode { get; }
        string RetMsg { get; }
        string CorpName { get; }
        string TaxCode { get; }
        short MachineNo { get; }
        string CheckCode { get; }
        short UploadInvoiceAuto { set; }
        short CheckEWM { set; }
        int InvStock { get; }
        short InfoKind { set; }
        string InfoTypeCode { get; set; }
        int InfoNumber { get; set; }
        DateTime InfoDate { get; }
        double InfoAmount { get; }
        double InfoTaxAmount { get; }
        string Cipher { get; }
        string Info { get; }
        string InfoClientName { set; }
        string InfoClientTaxCode { set; }
        string InfoClientBankAccount { set; }
        string InfoClientAddressPhone { set; }
        string InfoSellerBankAccount { set; }
        string InfoSellerAddressPhone { set; }
        short InfoTaxRate { set; }
        string InfoNotes { set; }
        string InfoInvoicer { set; }
        string InfoChecker { set; }
        string InfoCashier { set; }
        string InfoListName { set; }
        string InfoBillNumber { set; }
        short InfoShowPrtDlg { set; }
        short GoodsListFlag { set; }
        string ListGoodsName { set; }
        string ListTaxItem { set; }
        string ListStandard { set; }
        string ListUnit { set; }
        double ListNumber { set; }
        double ListPrice { set; }
        double ListAmount { set; }
        double ListTaxAmount { set; }
        short ListPriceKind { set; }
        string SellerAddress { set; }
        string SellerPhone { set; }
        string SellerAccount { set; }
        string SellerBank { set; }
        string IDCard { set; }
        string VehicleKind { set; }
        string BrandModel { set; }
        string OriginPlace { set; }
        string QualityCertificate { set; }
        string ImpCertificateNo { set; }
        string CommInspectionNo { set; }
        string EngineNo { set; }
        string VehicleNo { set; }
        string ManufacturerName { set; }
        string Tonnage { set; }
        string PeopleNo { set; }
        double AmountTaxTotal { set; }
    }
}
