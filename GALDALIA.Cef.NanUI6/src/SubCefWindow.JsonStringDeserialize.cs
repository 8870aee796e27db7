/*
 * Converts a V8 argument holding a JSON string or object into one CLR value per parameter, matched
 * by parameter name, with GetObject handling nested objects.
 */
using Chromium.Remote;
using System.Collections.Generic;
using System.Reflection;

namespace GALDALIA.Cef.NanUI6
{
    public partial class SubCefWindow
    {
        /// <summary>
        ///     多个参数：JSON字符串或对象按参数名拆成入参
        /// </summary>
        private List<object> JsonStringDeserialize(CfrV8Value value, ParameterInfo[] parameters)
        {
            return CefWindow.JsonArguments(value, parameters, GetObject);
        }
    }
}
