/*
 * Current tenant, identified by a string TenantId.
 */
namespace GALDALIA.Plugin.Entity
{
    /// <summary>
    /// 当前租户
    /// </summary>
    public class TenantInfo
    {
        public string TenantId { get; set; }
    }
}
