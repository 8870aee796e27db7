/*
 * Turns one JavaScript argument into the argument list for a plugin method with several
 * parameters, matching each parameter by name, either in a JSON string or among the properties of
 * a JavaScript object.
 */
using Chromium.Remote;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace GALDALIA.Cef.NanUI6
{
    public partial class CefWindow
    {
        /// <summary>
        ///     多个参数：JSON字符串或对象按参数名拆成入参
        /// </summary>
        private List<object> JsonStringDeserialize(CfrV8Value value, ParameterInfo[] parameters)
        {
            // GetObject converts the object-typed properties; JsonArguments holds the matching
            // rules.
            return JsonArguments(value, parameters, GetObject);
        }

        /// <summary>
        /// 按参数名拆分，其他类型的参数由getObject转换（主窗体与子窗体共用）
        /// </summary>
        internal static List<object> JsonArguments(CfrV8Value value, ParameterInfo[] parameters, Func<CfrV8Value, Type, object> getObject)
        {
            var inParams = new List<object>();
            // A string argument must be a JSON object, otherwise JObject.Parse throws and
            // ArgsHandle reports ParamsParseError. Example: for Save(string name, int count), the
            // text {"name":"a","count":2} yields "a" and 2.
            var jObject = value.IsString ? JObject.Parse(value.StringValue) : null;
            foreach (var parameter in parameters)
            {
                var type = parameter.ParameterType;
                if (jObject != null)
                {
                    // A key missing from the JSON adds null in that parameter's place; names must
                    // match exactly, because JObject keys are case-sensitive.
                    inParams.Add(jObject[parameter.Name]?.ToObject(type));
                    continue;
                }
                // For a JavaScript object each parameter name is read as a property; string, int
                // and bool are read directly and all other types go through getObject.
                var item = value.GetValue(parameter.Name);
                if (type == typeof(string))
                {
                    inParams.Add(item.StringValue);
                }
                else if (type == typeof(int))
                {
                    inParams.Add(item.IntValue);
                }
                else if (type == typeof(bool))
                {
                    inParams.Add(item.BoolValue);
                }
                else
                {
                    inParams.Add(getObject(item, type));
                }
            }
            // The list has one entry per parameter, in declaration order, ready for
            // MethodInfo.Invoke.
            return inParams;
        }
    }
}
