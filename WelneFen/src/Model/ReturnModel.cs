/*
 * Holds a search response: status, ret, message and return code as strings, plus a Data record of
 * four string fields.
 */
namespace WelneFen.Model
{
    public class SearchInvoiceModel
    {
        public Model.Data data
        {
            get;
            set;
        }
        /// <summary>
        /// true 成功
        /// false 失败
        /// </summary>
        public string result
        {
            get;
            set;
        }
        /// <summary>
        /// ret, msg and returnCode are plain strings with no JSON name mapping, so a serializer
        /// matches them by property name.
        /// </summary>
        public string ret
        {
            get;
            set;
        }
        public string msg
        {
            get;
            set;
        }
        public string returnCode
        {
            get;
            set;
        }
    }

    public class Data
    {
        public string fplxdm
        {
            get;
            set;
        }
        public string fpdm
        {
            get;
            set;
        }
        public string fphm
        {
            get;
            set;
        }
        /// <summary>
        /// count is text like the other fields, so callers must parse it themselves.
        /// </summary>
        public string count
        {
            get;
            set;
        }
    }
}
