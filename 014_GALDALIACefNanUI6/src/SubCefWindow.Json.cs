using Chromium.Remote;
using Newtonsoft.Json.Linq;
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
            var inParams = new List<object>();
            var jObject = value.IsString ? JObject.Parse(value.StringValue) : null;
            foreach (var parameter in parameters)
            {
                var type = parameter.ParameterType;
                if (jObject != null)
                {
                    inParams.Add(jObject[parameter.Name]?.ToObject(type));
                    continue;
                }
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
                    inParams.Add(GetObject(item, type));
                }
            }
            return inParams;
        }
    }
}
