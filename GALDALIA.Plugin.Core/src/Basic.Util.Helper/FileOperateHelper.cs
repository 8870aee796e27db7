/*
 * Small UTF-8 file and Base64 helpers: a missing file reads as an empty string, and a write
 * creates the folder and overwrites the file.
 */
using System;
using System.IO;
using System.Text;

namespace GALDALIA.Basic.Util.Helper
{
    /// <summary>
    /// 文本文件读写与Base64（UTF-8）
    /// </summary>
    public static class FileOperateHelper
    {
        public static string ReadTxTContent(string path)
        {
            return File.Exists(path) ? File.ReadAllText(path, Encoding.UTF8) : string.Empty;
        }

        public static void WriteConfigToTxt(string dir, string fileName, string content)
        {
            Directory.CreateDirectory(dir);
            // UTF8Encoding(false) writes the file without a byte-order mark.
            File.WriteAllText(Path.Combine(dir, fileName), content, new UTF8Encoding(false));
        }

        public static string ToBase64Str(string text)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
        }

        public static string ConvertFromBase64(string base64)
        {
            // Invalid Base64 throws; "YWJj" decodes back to "abc".
            return Encoding.UTF8.GetString(Convert.FromBase64String(base64));
        }
    }
}
