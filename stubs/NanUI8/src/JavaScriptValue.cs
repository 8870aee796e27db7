// Stand-in for NanUI 0.8's JavaScript values (NetDimension.NanUI8.JavaScript.JavaScriptValue): strings, objects holding named values, and functions handled in .NET.
using System;
using System.Collections.Generic;

namespace NetDimension.NanUI8.JavaScript
{
    public class JavaScriptValue
    {
        private readonly string text;
        internal readonly Dictionary<string, JavaScriptValue> Values = new Dictionary<string, JavaScriptValue>();
        internal Func<JavaScriptValue[], JavaScriptValue> Function;

        internal JavaScriptValue(string text)
        {
            this.text = text;
        }

        public bool IsString
        {
            get { return text != null; }
        }

        public string GetString()
        {
            return text;
        }

        public static JavaScriptValue CreateObject()
        {
            return new JavaScriptValue(null);
        }

        public static JavaScriptValue CreateFunction(Func<JavaScriptValue[], JavaScriptValue> function)
        {
            return new JavaScriptValue(null) { Function = function };
        }

        public void SetValue(string name, JavaScriptValue value)
        {
            Values[name] = value;
        }
    }
}
