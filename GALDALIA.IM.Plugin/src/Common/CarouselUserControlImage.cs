/*
 * Loads an activity picture for a carousel card and caches it on disk under the activity ID. The
 * host's Http plugin downloads it only when the cache has no copy.
 */
using System;
using System.Drawing;
using System.IO;
using GALDALIA.Plugin.Core;

namespace GALDALIA.IM.Plugin.Common
{
    /// <summary>
    /// 轮播卡片图片：经"Http"插件下载到缓存目录
    /// </summary>
    public class CarouselUserControlImage
    {
        /// <summary>
        /// 活动图片，缓存中没有时先下载；取不到时为null
        /// </summary>
        public Image GetImage(string activityId, string picAddress)
        {
            try
            {
                var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ELROLIA", "Resources", "tempResources", "activities");
                Directory.CreateDirectory(folder);
                // The extension comes from the URL's AbsolutePath, so a query string never enters
                // it; a path ending in /a.png gives activityId + ".png".
                var file = Path.Combine(folder, activityId + Path.GetExtension(new Uri(picAddress).AbsolutePath));
                if (!File.Exists(file) && !((IHttpChannelPlugin)((dynamic)PluginGlobalVar.Host).Http).DownloadFile(file, picAddress, 30000, null).Success)
                {
                    return null;
                }
                // Reading all bytes into a MemoryStream leaves the cache file unlocked while the
                // image is in use.
                return Image.FromStream(new MemoryStream(File.ReadAllBytes(file)));
            }
            catch (Exception ex)
            {
                PluginGlobalVar.Host?.Logger?.Error("活动图片获取失败：" + picAddress, ex);
                return null;
            }
        }
    }
}
