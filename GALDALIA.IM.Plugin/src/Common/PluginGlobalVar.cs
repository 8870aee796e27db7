/*
 * Keeps one ShareMemoryUtil per shared-memory name in a static dictionary, so plugin code can
 * create a region once and then read or write it by name. InitSharedMemory must run first for a
 * name, because the read and write calls look the name up directly.
 */
using System;
using System.Collections.Generic;
using System.Text;
using GALDALIA.Basic.Util.Utils;
using GALDALIA.Plugin.Core;

namespace GALDALIA.IM.Plugin.Common
{
    /// <summary>
    /// IM插件全局变量：与智能机器人交换数据的命名共享内存（ShareMemoryUtil）
    /// </summary>
    public static class PluginGlobalVar
    {
        /// <summary>
        /// 共享内存名称
        /// </summary>
        public static string shareMemoryName = "PrisaVikShareMemory";

        /// <summary>
        /// 插件宿主（活动图片经它的Http插件下载）
        /// </summary>
        public static IPluginHost Host { get; set; }

        private static readonly Dictionary<string, ShareMemoryUtil> memories = new Dictionary<string, ShareMemoryUtil>();

        /// <summary>
        /// 创建或打开共享内存（同名只打开一次）
        /// </summary>
        public static bool InitSharedMemory(string name, int size, ref string msg)
        {
            try
            {
                lock (memories)
                {
                    // A name that is already present stays as first opened, even if a different
                    // size is passed.
                    if (!memories.ContainsKey(name))
                    {
                        var memory = new ShareMemoryUtil();
                        memory.Init(name, size);
                        memories[name] = memory;
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                msg = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// 读取共享内存中的UTF-8文本（去掉末尾的\0）
        /// </summary>
        public static string ReadSharedMemory(string name, int offset, int length, ref string msg)
        {
            try
            {
                var data = new byte[length];
                // An unknown name throws here; the error is reported through msg and the result is
                // an empty string.
                memories[name].Read(ref data, offset, length);
                // Unused bytes are zero, so trailing NULs are cut: an 8-byte read holding "hi"
                // returns "hi".
                return Encoding.UTF8.GetString(data).TrimEnd('\0');
            }
            catch (Exception ex)
            {
                msg = ex.Message;
                return string.Empty;
            }
        }

        public static int WriteInSharedMemory(string name, byte[] data, int offset, int length)
        {
            // Not wrapped in try, so an unknown name or an out-of-range offset throws to the
            // caller.
            return memories[name].Write(data, offset, length);
        }
    }
}
