/*
 * Byte-array compression helpers. CompressBytes writes the input through a GZipStream into memory,
 * and DecompressBytes reads a Deflate stream from the given bytes in 1 KB chunks and collects the
 * output.
 */
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace GALDALIA.CheckMainProgress.Plugin.Utils
{
    public class SerializeData
    {
        public static byte[] CompressBytes(byte[] buffer)
        {
            byte[] outBytes = null;
            using (System.IO.MemoryStream outMemory = new System.IO.MemoryStream())
            {
                // Disposing the GZipStream before ToArray writes the final compressed block and
                // trailer. ToArray still works after the stream has closed the MemoryStream.
                using (System.IO.Compression.GZipStream gzipStream = new System.IO.Compression.GZipStream(outMemory, System.IO.Compression.CompressionMode.Compress))
                {
                    gzipStream.Write(buffer, 0, buffer.Length);
                    gzipStream.Flush();
                }
                outBytes = outMemory.ToArray();
            }
            return outBytes;
        }

        public static byte[] DecompressBytes(byte[] buffer)
        {
            MemoryStream ms = new MemoryStream();
            using (MemoryStream input = new MemoryStream(buffer))
            {
                // leaveOpen is true, so the input stream is closed by its own using block, not by
                // the DeflateStream.
                using (var zip = new DeflateStream(input, CompressionMode.Decompress, true))
                {
                    byte[] bytes = new byte[1024];
                    var i = 0;
                    // Read returns 0 at the end of the compressed data, which ends the loop. Each
                    // pass copies only the i bytes actually read.
                    while ((i = zip.Read(bytes, 0, bytes.Length)) > 0)
                    {
                        ms.Write(bytes, 0, i);
                    }
                }
            }
            return ms.ToArray();
        }
    }
}
