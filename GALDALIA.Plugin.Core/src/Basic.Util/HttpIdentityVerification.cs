/*
 * One static token shared across the process; it is null until a caller assigns it.
 */
namespace GALDALIA.Basic.Util
{
    /// <summary>
    /// 接口身份凭证（登录后取得）
    /// </summary>
    public static class HttpIdentityVerification
    {
        public static string AccessToken { get; set; }
    }
}
