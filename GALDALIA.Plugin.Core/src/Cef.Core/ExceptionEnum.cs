/*
 * Numeric error codes, in the 800 range, reported for failed front-end calls.
 */
namespace GALDALIA.Cef.Core
{
    /// <summary>
    /// 前端调用异常编码
    /// </summary>
    public enum ExceptionEnum
    {
        MethodInvokeError = 801,
        ParamsParseError = 802,
        MethodParseError = 803
    }
}
