/*
 * Result object returned to the front end: a success flag, custom message, error code and payload,
 * with ErrorMsg deriving a readable description from ErrorCode by way of ExceptionEnum.
 */
using GALDALIA.Cef.Core;

namespace GALDALIA.Plugin.Entity.CefModel
{
    /// <summary>
    /// 返回前端的结果
    /// </summary>
    public class CefResponseMsg
    {
        public string SerialNo { get; set; }

        public bool Success { get; set; }

        public string CustomMsg { get; set; }

        public int ErrorCode { get; set; }

        /// <summary>
        /// 错误编码的说明
        /// </summary>
        public string ErrorMsg
        {
            get
            {
                // Any code other than the three listed yields an empty string, so only those codes
                // produce a description.
                switch ((ExceptionEnum)ErrorCode)
                {
                    case ExceptionEnum.MethodInvokeError:
                        return "方法执行异常";
                    case ExceptionEnum.ParamsParseError:
                        return "参数解析异常";
                    case ExceptionEnum.MethodParseError:
                        return "方法解析异常";
                    default:
                        return string.Empty;
                }
            }
        }

        public object Data { get; set; }
    }
}
