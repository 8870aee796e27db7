// Stand-in for the ChromiumFX remote V8 types of NanUI 0.7 (namespaces Chromium.Remote, Chromium.Remote.Event):
// a V8 value is held as a JSON token, as a page would pass it.
using Chromium.Remote;
using Newtonsoft.Json.Linq;

namespace Chromium.Remote
{
    /// <summary>A JavaScript value passed from the page.</summary>
    public class CfrV8Value
    {
        private readonly JToken token;

        public CfrV8Value(JToken token)
        {
            this.token = token;
        }

        public bool IsString { get { return token.Type == JTokenType.String; } }
        public bool IsObject { get { return token.Type == JTokenType.Object || token.Type == JTokenType.Array; } }
        public string StringValue { get { return IsString ? (string)token : null; } }
        public int IntValue { get { return token.Type == JTokenType.Integer ? (int)token : 0; } }
        public double DoubleValue { get { return token.Type == JTokenType.Integer || token.Type == JTokenType.Float ? (double)token : 0; } }
        public bool BoolValue { get { return token.Type == JTokenType.Boolean && (bool)token; } }
        public int ArrayLength { get { return token.Type == JTokenType.Array ? ((JArray)token).Count : 0; } }

        public CfrV8Value GetValue(string key)
        {
            return new CfrV8Value(token[key] ?? JValue.CreateUndefined());
        }

        public CfrV8Value GetValue(int index)
        {
            return new CfrV8Value(token[index]);
        }
    }

    public class CfrV8Context
    {
        /// <summary>
        /// Returns a new, empty context on every call in this stub, unlike ChromiumFX, where it
        /// gives the V8 context that is running at that moment.
        /// </summary>
        public static CfrV8Context GetCurrentContext()
        {
            return new CfrV8Context();
        }
    }
}

namespace Chromium.Remote.Event
{
    public delegate void CfrV8HandlerExecuteEventHandler(object sender, CfrV8HandlerExecuteEventArgs e);

    public class CfrV8HandlerExecuteEventArgs
    {
        public CfrV8HandlerExecuteEventArgs(CfrV8Value[] arguments)
        {
            Arguments = arguments;
        }

        public CfrV8Value[] Arguments { get; }
    }
}
