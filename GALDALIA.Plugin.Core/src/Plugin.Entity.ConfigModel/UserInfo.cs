/*
 * Current user, carrying only a reference to the user's organisation.
 */
namespace GALDALIA.Plugin.Entity.ConfigModel
{
    /// <summary>
    /// 当前用户
    /// </summary>
    public class UserInfo
    {
        public OrgInfo OrgInfo { get; set; }
    }
}
