/*
 * Extracts an archive into a directory. It uses the external 7z executable when that path exists,
 * and otherwise reads the file as a zip archive.
 */
using System.Diagnostics;
using System.IO;
using System.IO.Compression;

namespace GALDALIA.SDChannel.Plugin.Modules
{
    /// <summary>
    /// 解压：有7z时用7z，没有时（zip包）用ZipFile
    /// </summary>
    public class ZipHelper
    {
        private readonly string sevenZipExePath;

        public ZipHelper(string sevenZipExePath)
        {
            this.sevenZipExePath = sevenZipExePath;
        }

        /// <summary>
        /// 解压到目标目录，覆盖已有文件
        /// </summary>
        public void DecompressFileToDestDirectory2(string archivePath, string destDirectory)
        {
            if (File.Exists(sevenZipExePath))
            {
                // x keeps folder paths, -o sets the output directory, and -y answers yes to every
                // prompt, so existing files are overwritten without stalling the hidden process.
                var startInfo = new ProcessStartInfo(sevenZipExePath, $"x \"{archivePath}\" -o\"{destDirectory}\" -y")
                {
                    UseShellExecute = false,
                    CreateNoWindow = true
                };
                using (var process = Process.Start(startInfo))
                {
                    // Blocks until the tool exits, so the files are in place when the method
                    // returns.
                    process.WaitForExit();
                }
                return;
            }
            using (var archive = ZipFile.OpenRead(archivePath))
            {
                foreach (var entry in archive.Entries)
                {
                    var path = Path.Combine(destDirectory, entry.FullName);
                    // Each entry's folder is created first; directory entries have an empty Name,
                    // so they only create folders.
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    if (entry.Name.Length > 0)
                    {
                        entry.ExtractToFile(path, true);
                    }
                }
            }
        }
    }
}
