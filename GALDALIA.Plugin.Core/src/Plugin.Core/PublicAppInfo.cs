/*
 * Reads the product name once, on first use of the class, from key name in section Version of
 * config.ini in the application base directory.
 */
using System;
using System.IO;
using GALDALIA.Basic.Util;

namespace GALDALIA.Plugin.Core
{
    /// <summary>
    /// 应用公共信息（本地资源域名用）：产品名称，取自程序目录config.ini
    /// </summary>
    public static class PublicAppInfo
    {
        public static string AppName { get; } = IniFileHelper.IniReadvalue(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "config.ini"), "Version", "name", 100);
    }
}
