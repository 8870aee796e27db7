/*
 * Streams a URL into a file in 80 KB chunks, reporting progress after each chunk. Any exception is
 * logged and returned as an unsuccessful result instead of being thrown.
 */
using System;
using System.IO;
using System.Net;
using GALDALIA.Plugin.Core;
using GALDALIA.Plugin.Entity.NetworkChannel;

namespace GALDALIA.System.Plugin
{
    /// <summary>
    /// 网络：文件下载
    /// </summary>
    [PluginExport(Name = "Http", Sort = 0)]
    public class Http : IPlugin, IHttpChannelPlugin
    {
        public IPluginHost Host { get; set; }

        public PostResultModel DownloadFile(string savePath, string url, int timeout, Action<long, long> progress)
        {
            var result = new PostResultModel();
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(url);
                // Timeout is in milliseconds and covers obtaining the response, not reading the
                // body.
                request.Timeout = timeout;
                // FileMode.Create truncates any existing file at savePath.
                using (var response = (HttpWebResponse)request.GetResponse())
                using (var stream = response.GetResponseStream())
                using (var file = new FileStream(savePath, FileMode.Create))
                {
                    var buffer = new byte[81920];
                    long downloaded = 0;
                    int size;
                    while ((size = stream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        file.Write(buffer, 0, size);
                        downloaded += size;
                        // ContentLength is -1 when the server sends no length, so receivers must
                        // handle an unknown total.
                        progress?.Invoke(response.ContentLength, downloaded);
                    }
                }
                // Success is set only after the whole body is written; after a failure a partial
                // file may remain at savePath.
                result.Success = true;
            }
            catch (Exception ex)
            {
                result.ErrorMessage = ex.Message;
                Host.Logger?.Error("下载失败：" + url, ex);
            }
            return result;
        }
    }
}
