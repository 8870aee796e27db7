/*
 * Holds a resolved front-end call: the plugin instance, the reflected method to invoke on it, and
 * its arguments in order.
 */
using System.Collections.Generic;
using System.Reflection;

namespace GALDALIA.Cef.Core.Models
{
    /// <summary>
    /// 前端调用的路由：插件、方法与参数
    /// </summary>
    public class RouteModel
    {
        public dynamic Plugin { get; set; }

        public MethodInfo Method { get; set; }

        public List<object> InParams { get; set; } = new List<object>();
    }
}
