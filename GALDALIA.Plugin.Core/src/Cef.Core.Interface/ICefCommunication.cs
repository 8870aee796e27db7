namespace GALDALIA.Cef.Core.Interface
{
    /// <summary>
    /// 通用服务（UniversalServices）：调用页面方法
    /// </summary>
    public interface ICefCommunication
    {
        /// <summary>
        /// 在窗体（为空时为主窗体）中调用jsApi(函数名, 数据)，selfJsFuncation为true时直接调用该函数；数据不是文本时转为json
        /// </summary>
        void InvokeJsApiJavaScript(string jsFunction, object data, ICefWindow cefWindow, bool selfJsFuncation);
    }
}
