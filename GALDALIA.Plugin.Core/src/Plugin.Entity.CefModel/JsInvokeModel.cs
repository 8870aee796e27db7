/*
 * Describes a page function call: its name, whether it is called directly, and its parameters as a
 * string.
 */
namespace GALDALIA.Plugin.Entity.CefModel
{
    /// <summary>
    /// 调用前端方法的信息
    /// </summary>
    public class JsInvokeModel
    {
        public string FunctionName { get; set; }

        public bool SelfJsFuncation { get; set; }

        public string JsParams { get; set; }
    }
}
