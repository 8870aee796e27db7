/*
 * Turns one JavaScript argument into a list of values, one per parameter of the target .NET method
 * and in parameter order, ready for MethodInfo.Invoke. A JSON string is matched to parameters by
 * name through Json.NET. A V8 object is read member by member, and non-primitive types go to the
 * caller-supplied converter.
 */
using Chromium.Remote;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace GALDALIA.Cef.NanUI7
{
    public partial class CefWindow
    {
        /// <summary>
        /// 多参数解析：从JSON字符串或JS对象中按参数名取出每个参数
        /// </summary>
        private List<object> JsonStringDeserialize(CfrV8Value value, ParameterInfo[] parameters)
        {
            return JsonArguments(value, parameters, GetObject);
        }

        /// <summary>
        /// 按参数名拆分，其他类型的参数由getObject转换（主窗体与子窗体共用）
        /// </summary>
        internal static List<object> JsonArguments(CfrV8Value value, ParameterInfo[] parameters, Func<CfrV8Value, Type, object> getObject)
        {
            List<object> inParams = new List<object>();
            // Only a string argument is parsed as JSON, and it must be a JSON object or
            // JObject.Parse throws to the caller.
            JObject json = value.IsString ? JObject.Parse(value.StringValue) : null;
            foreach (ParameterInfo parameter in parameters)
            {
                Type type = parameter.ParameterType;
                if (json != null)
                {
                    // A name missing from the JSON adds null, so {"a":1} for parameters (int a,
                    // string b) yields [1, null].
                    inParams.Add(json[parameter.Name]?.ToObject(type));
                    continue;
                }
                CfrV8Value item = value.GetValue(parameter.Name);
                if (type == typeof(string))
                    inParams.Add(item.StringValue);
                else if (type == typeof(int))
                    inParams.Add(item.IntValue);
                else if (type == typeof(bool))
                    inParams.Add(item.BoolValue);
                else
                    inParams.Add(getObject(item, type));
            }
            return inParams;
        }
    }
}
