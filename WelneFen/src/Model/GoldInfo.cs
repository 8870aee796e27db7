/*
 * Carries a tax number, disk and extension numbers, a company name, and a return code with its
 * message.
 */
namespace WelneFen.Model
{
    public class GoldInfo
    {
        public string TaxNo { get; set; }

        public string DiskNo { get; set; }

        public string ExtNo { get; set; }

        public string CompanyName { get; set; }

        public short RetCode { get; set; }

        public string RetMsg { get; set; }
    }
}
