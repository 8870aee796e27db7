/*
 * Hashes a file by streaming it through MD5, so large files are never loaded into memory, and
 * returns 32 lowercase hex characters.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace GALDALIA.Basic.Util.Utils
{
    /// <summary>
    /// 文件MD5（小写十六进制）
    /// </summary>
    public static class MD5Sign
    {
        public static string GetHashFromBigFile(string path)
        {
            using (var md5 = MD5.Create())
            using (var stream = File.OpenRead(path))
            {
                var sb = new StringBuilder();
                foreach (var b in md5.ComputeHash(stream))
                {
                    sb.Append(b.ToString("x2"));
                }
                return sb.ToString();
            }
        }

        /// <summary>
        /// Returns the same result as GetHashFromBigFile; a missing file throws from File.OpenRead.
        /// </summary>
        public static string GetMD5HashFromFile(string path)
        {
            return GetHashFromBigFile(path);
        }
    }
}
