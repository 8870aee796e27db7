// Stand-in for the vendor's HTTP gateway (the server behind the "HttpServices" and "BuriedPoint" plug-ins).
// Listens on 127.0.0.1 (prefix as the first argument, default http://127.0.0.1:18080/), takes the client's
// POST envelope {"encryptKey","isCompressed","postData"} and answers {Code, Success, ErrorMessage, Model}
// from GatewayData.json beside it; buried points are appended to buriedpoints.log beside it. A GET answers a file of
// download/ beside it (the robot installer, activity pictures, the digital-invoice client's package and library), or 404.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web.Script.Serialization;

namespace Gateway
{
    public static class Program
    {
        private static readonly JavaScriptSerializer Json = new JavaScriptSerializer();
        private static readonly string Folder = AppDomain.CurrentDomain.BaseDirectory;

        public static void Main(string[] args)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add(args.Length > 0 ? args[0] : "http://127.0.0.1:18080/");
            listener.Start();
            Console.WriteLine("gateway listening on " + listener.Prefixes.First());
            while (true)
            {
                var context = listener.GetContext();
                if (context.Request.HttpMethod == "GET")
                {
                    var file = Path.Combine(Folder, "download", Path.GetFileName(context.Request.Url.AbsolutePath));
                    var data = File.Exists(file) ? File.ReadAllBytes(file) : new byte[0];
                    context.Response.StatusCode = File.Exists(file) ? 200 : 404;
                    context.Response.ContentLength64 = data.Length;
                    context.Response.OutputStream.Write(data, 0, data.Length);
                    context.Response.Close();
                    continue;
                }
                string reply;
                try
                {
                    string body;
                    using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                    {
                        body = reader.ReadToEnd();
                    }
                    var envelope = Json.Deserialize<Dictionary<string, object>>(body);
                    var request = Json.Deserialize<Dictionary<string, object>>((string)envelope["postData"]);
                    reply = Json.Serialize(Answer(context.Request.Url.AbsolutePath, request));
                }
                catch (Exception ex)
                {
                    reply = Json.Serialize(Result(false, null, ex.Message));
                }
                var bytes = Encoding.UTF8.GetBytes(reply);
                context.Response.ContentType = "application/json; charset=utf-8";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        private static Dictionary<string, object> Result(bool success, object model, string error = null)
        {
            return new Dictionary<string, object> { { "Code", success ? "0" : "1" }, { "Success", success }, { "ErrorMessage", error }, { "Model", model } };
        }

        private static string Text(Dictionary<string, object> item, string key)
        {
            object value;
            return item != null && item.TryGetValue(key, out value) && value != null ? value.ToString() : string.Empty;
        }

        private static IEnumerable<Dictionary<string, object>> List(string name)
        {
            var data = Json.Deserialize<Dictionary<string, object>>(File.ReadAllText(Path.Combine(Folder, "GatewayData.json")));
            return ((ArrayList)data[name]).Cast<Dictionary<string, object>>();
        }

        private static Dictionary<string, object> Answer(string path, Dictionary<string, object> request)
        {
            switch (path)
            {
                case "/api/protocol/ad":
                    return Result(true, List("ProtocolAds")
                        .Where(a => Text(a, "ProductName") == Text(request, "ProductName") && (Text(a, "Version") == "*" || Text(a, "Version") == Text(request, "Version")))
                        .Select(a => new Dictionary<string, object> { { "Title", a["Title"] }, { "Content", a["Content"] }, { "Url", a["Url"] } }).ToList());
                case "/api/taxweb/site":
                    return Result(true, List("TaxWebSites").Where(s => Text(s, "TaxAuthorityCode") == Text(request, "TaxAuthorityCode")).ToList());
                case "/api/suspension/setting":
                    var setting = List("SuspensionSettings").FirstOrDefault(s => Text(s, "ProductName") == Text(request, "ProductName"));
                    return setting == null ? Result(false, null, "产品未配置浮框") : Result(true, setting["Setting"]);
                case "/api/sdclient/whitelist":
                    var listed = List("SDClientWhiteList").Any(t => Text(t, "TaxNo") == Text(request, "TaxNo"));
                    return Result(true, new Dictionary<string, object> { { "code", listed ? "TRUE" : "FALSE" } });
                case "/api/buriedpoint":
                    File.AppendAllText(Path.Combine(Folder, "buriedpoints.log"), Json.Serialize(request) + Environment.NewLine);
                    return Result(true, null);
                default:
                    return Result(false, null, "未知接口：" + path);
            }
        }
    }
}
