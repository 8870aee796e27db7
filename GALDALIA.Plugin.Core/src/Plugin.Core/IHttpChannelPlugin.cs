using System;
using GALDALIA.Plugin.Entity.NetworkChannel;

namespace GALDALIA.Plugin.Core
{
    /// <summary>
    /// 网络插件（Http）
    /// </summary>
    public interface IHttpChannelPlugin
    {
        /// <summary>
        /// 下载文件，progress为（总字节数，已下载字节数）
        /// </summary>
        PostResultModel DownloadFile(string savePath, string url, int timeout, Action<long, long> progress);
    }
}
