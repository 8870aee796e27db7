/*
 * Reads and writes ini-style key=value entries by loading all lines into memory and locating the
 * key inside its section with FindKey. Any change rewrites the whole file. Section and key names
 * match case-insensitively.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace GALDALIA.Basic.Util
{
    /// <summary>
    /// ini文件读写（[节]、键=值）
    /// </summary>
    public static class IniFileHelper
    {
        /// <summary>
        /// 读取键值，不存在时返回空；值最多size-1个字符
        /// </summary>
        public static string IniReadvalue(string iniFile, string section, string key, int size)
        {
            if (!File.Exists(iniFile))
            {
                return string.Empty;
            }
            var lines = File.ReadAllLines(iniFile, Encoding.UTF8);
            int index = FindKey(lines, section, key);
            if (index < 0)
            {
                return string.Empty;
            }
            // Everything after the first = is the value, trimmed, so a value that contains = keeps
            // the rest intact.
            var value = lines[index].Substring(lines[index].IndexOf('=') + 1).Trim();
            // Truncates to size - 1 characters: value "abcdef" with size 4 gives "abc". Size must
            // be at least 1.
            return value.Length < size ? value : value.Substring(0, size - 1);
        }

        /// <summary>
        /// 写入键值，节或键不存在时添加
        /// </summary>
        public static bool WritePrivateProfileString(string section, string key, string value, string filePath)
        {
            // Exceptions from reading or writing the file propagate, so true is returned only
            // after a completed write.
            var lines = new List<string>(File.Exists(filePath) ? File.ReadAllLines(filePath, Encoding.UTF8) : new string[0]);
            int index = FindKey(lines.ToArray(), section, key);
            if (index >= 0)
            {
                // Replaces the whole line, so spacing and key casing become the ones passed in.
                lines[index] = key + "=" + value;
            }
            else
            {
                int sectionIndex = lines.FindIndex(l => l.Trim().Equals("[" + section + "]", StringComparison.OrdinalIgnoreCase));
                if (sectionIndex < 0)
                {
                    lines.Add("[" + section + "]");
                    sectionIndex = lines.Count - 1;
                }
                // A new key goes right after its section header; if the section is missing, the
                // header is first appended at the end of the file.
                lines.Insert(sectionIndex + 1, key + "=" + value);
            }
            File.WriteAllLines(filePath, lines, new UTF8Encoding(false));
            return true;
        }

        private static int FindKey(string[] lines, string section, string key)
        {
            // Lines before the first header belong to no section and never match.
            bool inSection = false;
            for (int i = 0; i < lines.Length; i++)
            {
                var line = lines[i].Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    inSection = line.Substring(1, line.Length - 2).Trim().Equals(section, StringComparison.OrdinalIgnoreCase);
                }
                else if (inSection && line.Contains("=") && line.Substring(0, line.IndexOf('=')).Trim().Equals(key, StringComparison.OrdinalIgnoreCase))
                {
                    // Returns the first match; any duplicate later in the section is ignored.
                    return i;
                }
            }
            return -1;
        }
    }
}
