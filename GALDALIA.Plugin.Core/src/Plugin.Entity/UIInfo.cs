/*
 * Template page information: release date and mapped UI version.
 */
namespace GALDALIA.Plugin.Entity
{
    /// <summary>
    /// 模版页面信息
    /// </summary>
    public class UIInfo
    {
        public string UIReleaseDate { get; set; }

        public string MappingUIVersion { get; set; }
    }
}
