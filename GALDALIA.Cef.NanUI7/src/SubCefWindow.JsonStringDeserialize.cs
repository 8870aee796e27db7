/*
 * Parses the arguments for a route method with more than one parameter. The work is passed to
 * CefWindow.JsonArguments, along with this window's GetObject, so that JS objects become typed
 * values.
 */
using Chromium.Remote;
using System.Collections.Generic;
using System.Reflection;

namespace GALDALIA.Cef.NanUI7
{
    public partial class SubCefWindow
    {
        /// <summary>
        /// 多参数解析：从JSON字符串或JS对象中按参数名取出每个参数
        /// </summary>
        private List<object> JsonStringDeserialize(CfrV8Value value, ParameterInfo[] parameters)
        {
            return CefWindow.JsonArguments(value, parameters, GetObject);
        }
    }
}
