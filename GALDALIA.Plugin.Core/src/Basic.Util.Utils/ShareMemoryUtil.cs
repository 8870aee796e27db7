/*
 * Shares memory between processes by mapping a file named after the region in the temp folder.
 * Init must run before Write or Read, and Close releases the view and then the map.
 */
using System;
using System.IO;
using System.IO.MemoryMappedFiles;

namespace GALDALIA.Basic.Util.Utils
{
    /// <summary>
    /// 命名共享内存：以临时目录下同名文件映射，各进程打开同一名称即共享同一块内存
    /// </summary>
    public class ShareMemoryUtil
    {
        private MemoryMappedFile map;
        private MemoryMappedViewAccessor view;

        public void Init(string name, long size)
        {
            var path = Path.Combine(Path.GetTempPath(), name + ".shm");
            using (var file = new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite))
            {
                // Grows the file to size but never shrinks it, so a later opener that passes a
                // smaller size keeps the existing data.
                if (file.Length < size)
                {
                    file.SetLength(size);
                }
            }
            // The new FileStream is handed to the map with leaveOpen false, so disposing the map
            // closes the stream.
            map = MemoryMappedFile.CreateFromFile(new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite), null, size, MemoryMappedFileAccess.ReadWrite, HandleInheritability.None, false);
            view = map.CreateViewAccessor(0, size);
        }

        /// <summary>
        /// 写入，成功返回0
        /// </summary>
        public int Write(byte[] data, int offset, int length)
        {
            // Offsets outside the view throw; the return value is always 0.
            view.WriteArray(offset, data, 0, length);
            view.Flush();
            return 0;
        }

        /// <summary>
        /// 从offset读取length个字节到data
        /// </summary>
        public int Read(ref byte[] data, int offset, int length)
        {
            view.ReadArray(offset, data, 0, length);
            return 0;
        }

        public void Close()
        {
            view?.Dispose();
            map?.Dispose();
        }
    }
}
