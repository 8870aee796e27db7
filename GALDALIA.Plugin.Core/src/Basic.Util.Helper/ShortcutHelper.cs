/*
 * Writes a Desktop Entry text file with LF line endings, overwriting lnkPath. Name is the file
 * name without its extension, so a path ending in App.desktop gives Name=App; the other values are
 * written as given, without quoting.
 */
using System.IO;
using System.Text;

namespace GALDALIA.Basic.Util.Helper
{
    /// <summary>
    /// 快捷方式（桌面启动项：目标、工作目录、图标）
    /// </summary>
    public static class ShortcutHelper
    {
        public static void CreateShortcut(string lnkPath, string targetPath, string workDir, string iconPath)
        {
            var content = new StringBuilder("[Desktop Entry]\n")
                .Append("Type=Application\n")
                .Append("Name=").Append(Path.GetFileNameWithoutExtension(lnkPath)).Append('\n')
                .Append("Exec=").Append(targetPath).Append('\n')
                .Append("Path=").Append(workDir).Append('\n')
                .Append("Icon=").Append(iconPath).Append('\n');
            File.WriteAllText(lnkPath, content.ToString());
        }
    }
}
