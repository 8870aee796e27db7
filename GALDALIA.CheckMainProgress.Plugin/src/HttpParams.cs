using System.Net;

namespace GALDALIA.CheckMainProgress.Plugin
{
    /// <summary>
    /// Http请求参数
    /// </summary>
    [System.Serializable]
    public class HttpPostParams : HttpParams
    {
        /// <summary>
        /// POST数据
        /// </summary>
        public string PostData { get; set; }

        /// <summary>
        /// 是否压缩数据
        /// </summary>
        public bool IsCompress { get; set; }

        /// <summary>
        /// 是否对数据进行加密加密必须有加密KEY.否则走SSL加密
        /// </summary>
        public bool IsEncryption { get; set; }

        /// <summary>
        /// 密钥请求路径
        /// </summary>
        public string SecretKeyUrl { get; set; }
    }

    /// <summary>
    /// Http请求参数
    /// </summary>
    [System.Serializable]
    public class HttpParams
    {
        /// <summary>
        /// URL must be set before sending. A null URL throws in SetRequestItem, and PostData
        /// returns that as a failed result.
        /// </summary>
        public HttpParams()
        {
        }
        /// <summary>
        /// URL路径
        /// </summary>
        public string URL { get; set; }

        /// <summary>
        /// 浏览器UserAgent
        /// </summary>
        public string UserAgent
        {
            // A null or empty value leaves the request's default user agent in place.
            get;
            set;
        }

        /// <summary>
        /// 连接超时
        /// </summary>
        public int Timeout
        {
            // Value is in milliseconds. 0 means the request falls back to 60000 ms.
            get;
            set;
        }

        /// <summary>
        /// 数据传输超时
        /// </summary>
        public int ReadWriteTimeout
        {
            get;
            set;
        }

        /// <summary>
        /// Cookie
        /// </summary>
        public string cookie
        {
            // Expected form is "name=value" pairs separated by ';' or ','. Each cookie is scoped
            // to path "/" on the request host.
            get;
            set;
        }

        public string ContentType
        {
            get;
            set;
        }
    }


}
