using System.Runtime.InteropServices;

namespace TaxCardX
{
    /// <summary>
    /// The coclass interface: C# compiles <c>new GoldTax()</c> into <c>new</c> of the class named by CoClass.
    /// There is no COM server here, so CoClass names GoldTaxStandIn, the tax-card stand-in of stubs/TaxCardX,
    /// in place of GoldTaxClass.
    /// </summary>
    [ComImport]
    [Guid("7126812B-8D2A-11D6-9C69-00E04C103A76")]
    [CoClass(typeof(GoldTaxStandIn))]
    public interface GoldTax : IGoldTax, IGoldTaxEvents_Event
    {
    }

    /// <summary>
    /// The stand-in card of stubs/TaxCardX seen as a GoldTax; every member comes from the base class.
    /// </summary>
    public class GoldTaxStandIn : TaxCardX.Stub.TaxCard, GoldTax
    {
    }
}
