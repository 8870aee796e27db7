/*
 * Sends one JSON POST per PostData call and returns its outcome as a PostResultModel. PostData
 * runs the steps in a fixed order: SetRequestItem builds the shared request field from URL,
 * cookie, user agent and timeouts; the method and optional token header are set; SetPostData wraps
 * the payload in a JSON envelope and writes the body; PostDataResult reads and decodes the reply.
 * The request and encoding fields are instance state, so each call on one instance replaces the
 * request left by the previous call. Exceptions from every step are caught in PostData and
 * returned as Success = false with the exception text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web.Script.Serialization;
using GALDALIA.CheckMainProgress.Plugin.Model;
using GALDALIA.CheckMainProgress.Plugin.Utils;
namespace GALDALIA.CheckMainProgress.Plugin
{
    public class HttpRequest
    {
        /// <summary>
        /// 发送POST请求，数据以JSON提交（encryptKey、isCompressed、postData），可选GZIP压缩后BASE64编码
        /// </summary>
        /// <param name="postParams">POST参数</param>
        /// <param name="token"></param>
        /// <returns></returns>
        public PostResultModel PostData(HttpPostParams postParams, string token = "")
        {
            // Raising MaxJsonLength keeps long response bodies from failing deserialization at the
            // serializer's default limit.
            JavaScriptSerializer javaScriptSerializer = new JavaScriptSerializer();
            javaScriptSerializer.MaxJsonLength = int.MaxValue;

            // Success starts true, so an empty response body returns Success = true with an empty
            // Code.
            PostResultModel result = new PostResultModel { Success = true };

            try
            {
                //创建POST请求，用于设置Request头部
                SetRequestItem(postParams);
                request.Method = "POST";
                // The catch block only sets Success and ErrorMessage, so "-10003" stays in Code if
                // anything from here up to reading the response throws. A failure inside
                // SetRequestItem leaves Code null.
                result.Code = "-10003";
                if (!string.IsNullOrEmpty(token))
                {
                    request.Headers.Add("token", token);
                }
                //设置请求数据，如果有数据的时候添加
                SetPostData(postParams);

                //读取返回信息
                string respontStr = PostDataResult();
                result.Code = string.Empty;
                if (!string.IsNullOrEmpty(respontStr))
                {
                    // Deserialization replaces the whole result with the server's JSON. Fields the
                    // server omits take their defaults, so a reply without "Success" gives Success
                    // = false.
                    result = javaScriptSerializer.Deserialize<PostResultModel>(respontStr);
                }
            }
            catch (Exception ex)
            {
                result.Success = false;
                // For an HTTP error status that carries a body, this text holds that body, because
                // PostDataResult rethrows it as the exception message.
                result.ErrorMessage = ex.ToString();

            }
            return result;
        }

        private string PostDataResult()
        {
            HttpWebResponse response = null;
            try
            {
                // HttpWebRequest.GetResponse throws WebException for error status codes, which the
                // handler below turns into a readable message.
                using (response = (HttpWebResponse)request.GetResponse())
                {
                    byte[] buffer = null;
                    using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
                    {
                        // The whole body is buffered in memory first, so it can be checked for
                        // emptiness and decoded in one call.
                        response.GetResponseStream().CopyTo(ms);
                        buffer = ms.ToArray();
                    }
                    // An empty body yields string.Empty, which makes PostData keep its own result
                    // object.
                    if (buffer == null || buffer.Length == 0)
                    {
                        return string.Empty;
                    }

                    if (encoding == null)
                    {
                        var m = Regex.Match(System.Text.Encoding.Default.GetString(buffer), "<meta([^<]*)charset=([^<]*)[\"']", RegexOptions.IgnoreCase);
                        var charSet = (m.Groups.Count > 1 ? m.Groups[2].Value.ToLower().Trim() : string.Empty);
                        if (charSet.Length > 2)
                        {
                            try
                            {
                                if (charSet.IndexOf(" ") > 0)
                                {
                                    charSet = charSet.Substring(0, charSet.IndexOf(" "));
                                }
                                encoding = System.Text.Encoding.GetEncoding(charSet.Replace("\"", string.Empty).Replace("'", string.Empty).Replace(";", string.Empty).Replace("iso-8859-1", "gbk").Trim());
                            }
                            catch
                            {
                                if (string.IsNullOrEmpty(response.CharacterSet))
                                {
                                    encoding = System.Text.Encoding.UTF8;
                                }
                                else
                                {
                                    encoding = System.Text.Encoding.GetEncoding(response.CharacterSet);
                                }
                            }
                        }
                        else
                        {
                            if (string.IsNullOrEmpty(response.CharacterSet))
                            {
                                encoding = System.Text.Encoding.UTF8;
                            }
                            else
                            {
                                encoding = System.Text.Encoding.GetEncoding(response.CharacterSet);
                            }
                        }
                    }

                    // Decoding uses the encoding field, which starts as UTF-8.
                    return encoding.GetString(buffer);
                }
            }
            catch (WebException wex)
            {
                // When the server answered with an error status, its body becomes the message of a
                // new Exception. With no response at all, such as a timeout or a failed name
                // lookup, the original exception is thrown again.
                using (WebResponse response2 = wex.Response)
                {
                    if (response2 == null)
                    {
                        throw wex;
                    }
                    using (System.IO.Stream data = response2.GetResponseStream())
                    using (var reader = new System.IO.StreamReader(data))
                    {
                        throw new Exception(reader.ReadToEnd());
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }




        /// <summary>
        /// 设置POST数据
        /// </summary>
        private void SetPostData(HttpPostParams httpParams)
        {
            Dictionary<string, string> postParamsDic = new Dictionary<string, string>();
            var postData = httpParams.PostData;
            // The body is written only for POST. PostData sets Method to "POST" before calling, so
            // from there this check always passes.
            if (request.Method.Trim().ToLower().Contains("post") == false)
            {
                return;
            }

            string encryptKey = string.Empty;


            byte[] buffer = null;
            bool isCompress = false;
            // Compression turns the UTF-8 bytes into GZip data and then Base64, so binary output
            // can travel inside a JSON string.
            if (httpParams.IsCompress)
            {
                buffer = postEncoding.GetBytes(postData);
                buffer = SerializeData.CompressBytes(buffer);
                isCompress = true;
                postData = Convert.ToBase64String(buffer);
            }

            postParamsDic.Add("encryptKey", encryptKey);
            // bool.ToString gives "True" or "False", and upper-casing makes these "TRUE" or
            // "FALSE".
            postParamsDic.Add("isCompressed", isCompress.ToString().ToUpper());
            postParamsDic.Add("postData", postData);
            JavaScriptSerializer javaScriptSerializer = new JavaScriptSerializer();
            javaScriptSerializer.MaxJsonLength = int.MaxValue;
            // postData is embedded as a JSON string value, so a JSON payload arrives escaped
            // inside it, e.g. {"postData":"{\"deviceType\":...}"}.
            var paramsStr = javaScriptSerializer.Serialize(postParamsDic);
            buffer = postEncoding.GetBytes(paramsStr);
            request.ContentType = "application/json";
            // ContentLength is the encoded byte count, not the string length, and it must be set
            // before GetRequestStream opens the body. A multi-byte character such as "é" adds two
            // bytes.
            request.ContentLength = buffer.Length;
            using (var stream = request.GetRequestStream())
            {
                stream.Write(buffer, 0, buffer.Length);
            }

        }

        /// <summary>
        /// 设置请求项
        /// </summary>
        /// <param name="httpParams"></param>
        private void SetRequestItem(HttpParams httpParams)
        {
            // The ServicePointManager settings in this branch are process-wide, so they apply to
            // every later request in the process, not just this one.
            if (httpParams.URL.StartsWith("https", StringComparison.OrdinalIgnoreCase))
            {
                // CheckValidationResult accepts a server certificate only when the SSL policy
                // check reports no errors.
                ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(CheckValidationResult);
                //2015-7-10 防止 请求被中断错误 https://connect.microsoft.com/VisualStudio/feedback/details/1043118/net-webexception-when-doing-multiple-https-requests-to-a-server-over-a-persistent-connection
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                request = WebRequest.Create(httpParams.URL) as HttpWebRequest;

                #region 规避.net 3.5 无法启用SSL3.0错误
                // With HTTP/1.0 and Expect100Continue off, the body is sent at once instead of
                // waiting for a 100-continue reply.
                request.ProtocolVersion = System.Net.HttpVersion.Version10;
                ServicePointManager.Expect100Continue = false;
                #endregion
            }
            else
            {
                request = (HttpWebRequest)WebRequest.Create(httpParams.URL);
            }

            // Cookies are bound to the request's host. The container is created only when a cookie
            // string is present.
            if (string.IsNullOrEmpty(httpParams.cookie) == false)
            {
                if (request.CookieContainer == null)
                {
                    request.CookieContainer = new CookieContainer();
                }
                request.CookieContainer.Add(ConvertCookieString(httpParams.cookie, request.Address.Host));
            }

            if (string.IsNullOrEmpty(httpParams.UserAgent) == false)
            {
                request.UserAgent = httpParams.UserAgent;
            }

            // A Timeout of 0 means 60000 ms (60 s). Program passes 30000.
            if (httpParams.Timeout == 0)
            {
                request.Timeout = 60000;
            }
            else
            {
                request.Timeout = httpParams.Timeout;
            }
            // Stream reads and writes get ReadWriteTimeout; 0 means 100000 ms (100 s).
            if (httpParams.ReadWriteTimeout == 0)
            {
                request.ReadWriteTimeout = 100000;
            }
            else
            {
                request.ReadWriteTimeout = httpParams.ReadWriteTimeout;
            }

        }
        /// <summary>
        /// Splits on ';' and ',', then each piece on '='. Only pieces with exactly one '=' are
        /// kept, and domain, path and expires attributes are dropped. Example: "a=1; path=/, b=2"
        /// gives cookies a=1 and b=2, each with path "/" on the given domain. A value such as
        /// "x=ab==" splits into more than two parts and is skipped.
        /// </summary>
        private static CookieCollection ConvertCookieString(string ck, string domain)
        {
            CookieCollection cookies = new CookieCollection();
            string[] values = ck.Split(";".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
            foreach (string item in values)
            {
                var c = item.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

                foreach (var c1 in c)
                {
                    var cv = c1.Trim().Split("=".ToCharArray());
                    if (cv.Length == 2)
                    {
                        string k = cv[0].Trim();
                        string v = cv[1].Trim();
                        if (k.ToLower() != "domain" && k.ToLower() != "path" && k.ToLower() != "expires")
                        {
                            Cookie myCookie = new Cookie(k, v, "/", domain);
                            cookies.Add(myCookie);
                        }
                    }
                }
            }
            return cookies;
        }

        private bool CheckValidationResult(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
        {
            return errors == SslPolicyErrors.None;
        }


        /// <summary>
        /// postEncoding converts both the compression input and the final JSON envelope to bytes.
        /// </summary>
        private System.Text.Encoding postEncoding = System.Text.Encoding.UTF8;
        private System.Text.Encoding encoding = System.Text.Encoding.UTF8;
        private HttpWebRequest request;
    }
}
