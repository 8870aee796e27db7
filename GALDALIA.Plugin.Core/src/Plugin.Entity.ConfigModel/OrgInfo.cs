/*
 * Organisation the current user belongs to, identified by OrgId.
 */
namespace GALDALIA.Plugin.Entity.ConfigModel
{
    /// <summary>
    /// 用户所属组织
    /// </summary>
    public class OrgInfo
    {
        public string OrgId { get; set; }
    }
}
