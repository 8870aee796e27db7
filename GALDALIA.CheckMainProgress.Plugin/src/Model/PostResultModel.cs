namespace GALDALIA.CheckMainProgress.Plugin.Model
{
    /// <summary>
    /// Either built locally on failure or replaced wholesale by the server's JSON reply.
    /// </summary>
    public class PostResultModel
    {
        /// <summary>
        /// 响应码
        /// </summary>
        public string Code { get; set; }
        /// <summary>
        /// 接口执行是否成功
        /// </summary>
        public bool Success { get; set; }
        /// <summary>
        /// 接口异常信息(Success为false才有该值)
        /// </summary>
        public string ErrorMessage { get; set; }
        /// <summary>
        /// 返回数据
        /// </summary>
        public string ResultData
        {
            // Always derived from Model. Returns empty when Model is null.
            get
            {
                if (Model != null)
                    return Model.ToString();
                return string.Empty;
            }
            // Assigned values are discarded, so a ResultData field in a deserialized reply never
            // survives.
            set
            {
            }
        }

        /// <summary>
        /// 返回数据
        /// </summary>
        public object Model { get; set; }
    }

    /// <summary>
    /// Serialized with these exact lowercase property names as JSON keys.
    /// </summary>
    public class RegisterModel
    {
        /// <summary>
        /// 部署的设备类型
        /// </summary>
        public string deviceType { get; set; }
        /// <summary>
        /// 需要远程触发升级程序路径，则为相应的功能动作
        /// </summary>
        public string action { get; set; }
        /// <summary>
        /// 远程检测主进程的版本号
        /// </summary>
        public string version { get; set; }
        /// <summary>
        /// 设备基本信息
        /// </summary>
        public DeviceData data { get; set; }
    }
    /// <summary>
    /// socketVersion is never set by Program, so it is serialized as null.
    /// </summary>
    public class DeviceData
    {
        /// <summary>
        /// 纳税人编号
        /// </summary>
        public string taxNo { get; set; }

        /// <summary>
        /// 终端socket版本号
        /// </summary>
        public string socketVersion { get; set; }


        /// <summary>
        /// 设备信息
        /// </summary>
        public string deviceNo { get; set; }
        /// <summary>
        /// 设备类型，仅局域此接口
        /// </summary>
        public string connectType { get; set; }
        /// <summary>
        /// mac地址
        /// </summary>
        public string mac { get; set; }
    }


}
