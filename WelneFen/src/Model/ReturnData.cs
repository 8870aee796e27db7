/*
 * Holds one response record of short-named fields (mostly strings, plus a byte and a double) with
 * its own return code and message.
 */
namespace WelneFen.Model
{
    public class ReturnData
    {
        public byte yylxdm { get; set; }

        public string fplxdm { get; set; }

        public string fpdm { get; set; }

        public string fphm { get; set; }

        public string kprq { get; set; }

        public double hjje { get; set; }

        public string skm { get; set; }

        public string jym { get; set; }

        public string zfzt { get; set; }

        public string returncode { get; set; }

        public string returnmsg { get; set; }
    }
}
