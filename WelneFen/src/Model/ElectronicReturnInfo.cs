/*
 * Holds a response with a status string, a message and a ReturnData payload.
 */
namespace WelneFen.Model
{
    public class ElectronicReturnInfo
    {
        public ReturnData data { get; set; }

        public string result { get; set; }

        public string msg { get; set; }
    }
}
